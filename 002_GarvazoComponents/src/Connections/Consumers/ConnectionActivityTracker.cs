/*
 * Consumes QueryExecuted messages from the message bus and, when the executed query carries a real
 * connection id, reports activity for that connection to the health monitor.
 */
using Garvazo.Components.Connections.Services;
using Garvazo.Components.Querying.Events;
using Mythetech.Framework.Infrastructure.MessageBus;

namespace Garvazo.Components.Connections.Consumers;

/// <summary>
/// Tracks query execution non-blockingly to update connection health.
/// </summary>
public class ConnectionActivityTracker : IConsumer<QueryExecuted>
{
    private readonly IConnectionHealthMonitor _healthMonitor;
    
    public ConnectionActivityTracker(IConnectionHealthMonitor healthMonitor)
    {
        _healthMonitor = healthMonitor;
    }
    
    public Task Consume(QueryExecuted message)
    {
        // A null or empty Guid means the query has no connection to credit, so nothing is
        // recorded.
        if (message.Query.ConnectionId.HasValue && message.Query.ConnectionId.Value != Guid.Empty)
        {
            _healthMonitor.RecordActivity(message.Query.ConnectionId.Value);
        }
        
        // Returns an already completed task because recording is a synchronous call here.
        return Task.CompletedTask;
    }
}
