namespace Garvazo.Contracts.Queries;

public class QueryResult
{
    public List<string> Columns { get; set; } = new();

    public List<Dictionary<string, object>> Rows { get; set; } = new();

    public int RowCount { get; set; }

    public bool Success { get; set; }

    public string? Error { get; set; }

    public bool Cancelled { get; set; }

    public DateTimeOffset ExecutedAt { get; set; } = DateTimeOffset.Now;
}

public class QueryPlan
{
    public string PlanContent { get; set; } = string.Empty;
}

public class QueryPlanTree
{
    public QueryPlanNode Root { get; set; } = new();

    public double TotalCost { get; set; }
}

public class QueryPlanNode
{
    public string Operation { get; set; } = string.Empty;

    public string? Target { get; set; }

    public double StartupCost { get; set; }

    public double TotalCost { get; set; }

    public long EstimatedRows { get; set; }

    public long? ActualRows { get; set; }

    public double? ActualTime { get; set; }

    public int? Loops { get; set; }

    public string? Filter { get; set; }

    public string? JoinCondition { get; set; }

    public string? SortKey { get; set; }

    public Dictionary<string, string> Properties { get; set; } = new();

    public List<QueryPlanNode> Children { get; set; } = new();
}

public enum TransactionStatus
{
    Active,
    Committed,
    RolledBack
}

public readonly record struct TransactionInfo(string Id, TransactionStatus Status, DateTimeOffset StartTime);
