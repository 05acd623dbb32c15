using Garvazo.Components.Querying;

namespace Garvazo.Components.History;

/// <summary>
/// The queries run in this session, each kept as it was when it ran.
/// </summary>
public class HistoryState
{
    public List<HistoryRecord<QueryModel>> Queries { get; } = new();

    public event Action? HistoryStateChanged;

    /// <summary>
    /// Stores a copy of the query with its result, so running the tab again leaves this entry as it is.
    /// </summary>
    public void AddQuery(QueryModel query)
    {
        Queries.Add(new HistoryRecord<QueryModel>(new QueryModel
        {
            Name = query.Name,
            Query = query.Query,
            ConnectionId = query.ConnectionId,
            DatabaseName = query.DatabaseName,
            Result = query.Result,
            ExecutionStartTime = query.ExecutionStartTime,
            ExecutionEndTime = query.ExecutionEndTime
        }));
        HistoryStateChanged?.Invoke();
    }

    public void ClearHistory()
    {
        Queries.Clear();
        HistoryStateChanged?.Invoke();
    }
}
