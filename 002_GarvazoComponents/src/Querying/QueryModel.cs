using System.Text.Json.Serialization;
using Garvazo.Components.Querying.Consumers;
using Garvazo.Contracts.Queries;

namespace Garvazo.Components.Querying;

/// <summary>
/// One query tab: its text, the connection it runs on and the state of its last run.
/// </summary>
public class QueryModel
{
    private string _query = string.Empty;

    public Guid Id { get; set; } = Guid.NewGuid();

    public string Name { get; set; } = "Untitled";

    /// <summary>
    /// Changing the text marks the query dirty until it is saved.
    /// </summary>
    public string Query
    {
        get => _query;
        set
        {
            if (_query == value) return;
            _query = value;
            IsDirty = true;
        }
    }

    public Guid? ConnectionId { get; set; }

    public string? DatabaseName { get; set; }

    public int Order { get; set; }

    public string? EmphasisColor { get; set; }

    [JsonIgnore]
    public bool IsDirty { get; set; }

    [JsonIgnore]
    public QueryResult? Result { get; set; }

    [JsonIgnore]
    public bool IsExecuting { get; set; }

    [JsonIgnore]
    public QueryPlan? EstimatedPlan { get; set; }

    [JsonIgnore]
    public QueryPlan? ActualPlan { get; set; }

    [JsonIgnore]
    public TransactionInfo? Transaction { get; set; }

    [JsonIgnore]
    public DateTimeOffset? ExecutionStartTime { get; set; }

    [JsonIgnore]
    public DateTimeOffset? ExecutionEndTime { get; set; }

    [JsonIgnore]
    public TimeSpan? ExecutionDuration => ExecutionEndTime - ExecutionStartTime;

    [JsonIgnore]
    public QueryEditMetadata? EditMetadata { get; set; }

    public void UpdateEmphasisColor(string color)
    {
        EmphasisColor = color;
    }
}
