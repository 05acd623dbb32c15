using Garvazo.Components.Connections;
using Garvazo.Components.Querying.Commands;
using Garvazo.Components.Shared.Snackbar.Commands;
using Garvazo.Contracts.Queries.Editing;
using MudBlazor;
using Mythetech.Framework.Infrastructure.MessageBus;

namespace Garvazo.Components.Querying.Consumers;

/// <summary>
/// Runs each pending change as its own parameterised statement and drops it from the edit state
/// once written. When every change went through, the active query is run again so the grid shows
/// the table as it is now.
/// </summary>
public class ApplyPendingChangesConsumer(ConnectionState connections, QueryState queries, IMessageBus bus) : IConsumer<ApplyPendingChanges>
{
    public async Task Consume(ApplyPendingChanges message)
    {
        var result = message.EditableResult;
        var errors = new List<string>();

        try
        {
            var connection = connections.GetConnection(result.ConnectionId)
                ?? throw new InvalidOperationException("The connection no longer exists.");
            var provider = connections.GetProvider(connection.Type);
            var generator = new SqlChangeGenerator();

            await using var db = await connections.OpenConnectionAsync(result.ConnectionId, result.SourceDatabase);
            foreach (var change in message.EditState.PendingChanges)
            {
                try
                {
                    var sql = generator.Generate(change, result, provider.QuoteIdentifier);
                    await using var command = db.CreateCommand();
                    command.CommandText = sql.Sql;
                    foreach (var (name, value) in sql.Parameters)
                    {
                        var parameter = command.CreateParameter();
                        parameter.ParameterName = name;
                        parameter.Value = value ?? DBNull.Value;
                        command.Parameters.Add(parameter);
                    }

                    await command.ExecuteNonQueryAsync();
                    message.EditState.RemoveChange(change);
                }
                catch (Exception ex)
                {
                    errors.Add(ex.Message);
                }
            }
        }
        catch (Exception ex)
        {
            errors.Add(ex.Message);
        }

        if (errors.Count > 0)
        {
            await bus.PublishAsync(new AddNotification($"Failed to apply changes: {string.Join("; ", errors)}", Severity.Error));
            return;
        }

        if (queries.Active is { } query && query.ConnectionId == result.ConnectionId)
        {
            query.Result = await connections.ExecuteQueryAsync(query);
            queries.NotifyStateChanged();
        }
    }
}
