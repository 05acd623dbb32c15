/*
 * Consumes QueryExecuted messages from the message bus, handing each message's query to the
 * injected HistoryState and returning an already completed task.
 */
using Garvazo.Components.Querying.Events;

using Mythetech.Framework.Infrastructure.MessageBus;

namespace Garvazo.Components.History.Consumers;

public class QueryHistoryRecorder(HistoryState state) : IConsumer<QueryExecuted>
{
    public Task Consume(QueryExecuted message)
    {
        state.AddQuery(message.Query);
        
        return Task.CompletedTask;
    }
}
