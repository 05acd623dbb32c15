using System.Collections.Concurrent;
using Garvazo.Components.Connections;
using Garvazo.Components.Querying.Commands;
using Garvazo.Components.Querying.Events;
using Garvazo.Contracts.Queries;
using Mythetech.Framework.Infrastructure.MessageBus;

namespace Garvazo.Components.Querying.Consumers;

/// <summary>
/// Runs the active query on its connection, dropping the plans of its earlier text, and publishes <see cref="QueryExecuted"/> when it ends.
/// A running query is stopped through <see cref="Cancel"/>.
/// </summary>
public class RunQueryConsumer(ConnectionState connections, QueryState queries, IMessageBus bus) : IConsumer<RunQuery>
{
    private readonly ConcurrentDictionary<Guid, CancellationTokenSource> _running = new();

    public async Task Consume(RunQuery message)
    {
        var query = queries.Active;
        if (query == null || query.IsExecuting) return;

        using var cancellation = new CancellationTokenSource();
        _running[query.Id] = cancellation;
        query.IsExecuting = true;
        query.ExecutionStartTime = DateTimeOffset.Now;
        query.ExecutionEndTime = null;
        query.EstimatedPlan = null;
        query.ActualPlan = null;
        queries.NotifyStateChanged();

        try
        {
            query.Result = query.ConnectionId == null
                ? new QueryResult { Success = false, Error = "No connection selected" }
                : await connections.ExecuteQueryAsync(query, cancellation.Token);
        }
        catch (Exception ex)
        {
            query.Result = new QueryResult { Success = false, Error = ex.Message };
        }
        finally
        {
            _running.TryRemove(query.Id, out _);
            query.ExecutionEndTime = DateTimeOffset.Now;
            query.IsExecuting = false;
            queries.NotifyStateChanged();
        }

        await bus.PublishAsync(new QueryExecuted(query));
    }

    public void Cancel(QueryModel query)
    {
        if (_running.TryGetValue(query.Id, out var cancellation)) cancellation.Cancel();
    }
}
