using Garvazo.Components.Connections.Commands;
using Garvazo.Components.Querying;
using Garvazo.Components.Querying.Events;
using Garvazo.Components.Shared.Snackbar.Commands;
using MudBlazor;
using Mythetech.Framework.Infrastructure.MessageBus;

namespace Garvazo.Components.Connections.Consumers;

/// <summary>
/// Starts, commits and rolls back the transaction a query runs in, kept open by ConnectionState on
/// the query's connection until it ends.
/// </summary>
public class TransactionConsumer(ConnectionState connections, QueryState queries, IMessageBus bus) :
    IConsumer<StartTransaction>, IConsumer<CommitTransaction>, IConsumer<RollbackTransaction>
{
    public async Task Consume(StartTransaction message)
    {
        try
        {
            var transaction = await connections.BeginTransactionAsync(message.Query);
            message.Query.Transaction = transaction;
            await bus.PublishAsync(new TransactionStarted(message.Query.ConnectionId ?? Guid.Empty, transaction));
        }
        catch (Exception ex)
        {
            await bus.PublishAsync(new AddNotification($"Could not start a transaction: {ex.Message}", Severity.Error));
        }
        queries.NotifyStateChanged();
    }

    public Task Consume(CommitTransaction message) => End(message.Query, commit: true);

    public Task Consume(RollbackTransaction message) => End(message.Query, commit: false);

    private async Task End(QueryModel query, bool commit)
    {
        try
        {
            var transaction = await connections.EndTransactionAsync(query, commit);
            query.Transaction = null;
            await bus.PublishAsync(new TransactionFinished(query.ConnectionId ?? Guid.Empty, transaction, commit));
        }
        catch (Exception ex)
        {
            await bus.PublishAsync(new AddNotification($"Could not {(commit ? "commit" : "roll back")} the transaction: {ex.Message}", Severity.Error));
        }
        queries.NotifyStateChanged();
    }
}
