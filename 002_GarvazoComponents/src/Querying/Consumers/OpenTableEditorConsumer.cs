using Garvazo.Components.Connections;
using Garvazo.Components.Querying.Commands;
using Garvazo.Components.Shared.Snackbar.Commands;
using Garvazo.Contracts.Database;
using MudBlazor;
using Mythetech.Framework.Infrastructure.MessageBus;

namespace Garvazo.Components.Querying.Consumers;

/// <summary>
/// Opens a query tab over the table, runs it and puts its result grid in edit mode, with the
/// table's columns (primary and foreign keys) as metadata.
/// </summary>
public class OpenTableEditorConsumer(ConnectionState connections, QueryState queries, IMessageBus bus) : IConsumer<OpenTableEditor>
{
    public async Task Consume(OpenTableEditor message)
    {
        var connection = connections.GetConnection(message.ConnectionId);
        if (connection == null) return;

        var provider = connections.GetProvider(connection.Type);
        var query = queries.AddQuery($"Edit - {new TableInfo(message.Schema, message.TableName).DisplayName}");
        query.ConnectionId = connection.Id;
        query.DatabaseName = message.DatabaseName;

        try
        {
            query.Query = (await provider.Commands.GenerateSelectTopScript(message.DatabaseName, message.Schema, message.TableName, 1000)).Trim();
            await queries.Save(query);
            var columns = await provider.GetColumnsAsync(connections.GetConnectionString(connection, message.DatabaseName), message.Schema, message.TableName);

            query.IsExecuting = true;
            query.ExecutionStartTime = DateTimeOffset.Now;
            queries.NotifyStateChanged();
            query.Result = await connections.ExecuteQueryAsync(query);
            query.EditMetadata = new QueryEditMetadata
            {
                IsEditMode = true,
                SourceTable = message.TableName,
                SourceSchema = message.Schema,
                SourceDatabase = message.DatabaseName,
                ColumnMetadata = columns
            };
        }
        catch (Exception ex)
        {
            await bus.PublishAsync(new AddNotification($"Could not open {message.TableName} for editing: {ex.Message}", Severity.Error));
        }
        finally
        {
            query.IsExecuting = false;
            query.ExecutionEndTime = DateTimeOffset.Now;
            queries.SetActive(query);
        }
    }
}
