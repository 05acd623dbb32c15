using System.Text.Json;
using Garvazo.Contracts.Database;
using Garvazo.Contracts.Queries;

namespace Garvazo.Components.Connections.Providers;

public partial class PostgresProvider : IQueryPlanParsingProvider, ISupportedTypeProvider
{
    private static readonly string[] JoinConditionKeys = ["Hash Cond", "Merge Cond", "Join Filter", "Index Cond"];

    public DatabaseType DatabaseType => DatabaseType.Postgres;

    public IReadOnlyList<string> SupportedTypes { get; } =
        ["integer", "bigint", "serial", "text", "varchar(255)", "boolean", "date", "timestamp", "numeric", "jsonb", "uuid"];

    /// <summary>
    /// Reads the output of EXPLAIN (FORMAT JSON); text that is not such a plan gives null.
    /// </summary>
    public QueryPlanTree? ParsePlan(QueryPlan plan)
    {
        try
        {
            using var doc = JsonDocument.Parse(plan.PlanContent);
            var element = doc.RootElement;
            if (element.ValueKind == JsonValueKind.Array && element.GetArrayLength() > 0)
                element = element[0];
            if (element.ValueKind == JsonValueKind.Object && element.TryGetProperty("Plan", out var inner))
                element = inner;
            if (element.ValueKind != JsonValueKind.Object || !element.TryGetProperty("Node Type", out _))
                return null;

            var root = ParseNode(element);
            return new QueryPlanTree { Root = root, TotalCost = root.TotalCost };
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private static QueryPlanNode ParseNode(JsonElement element)
    {
        var scalars = new Dictionary<string, JsonElement>();
        var node = new QueryPlanNode();
        foreach (var property in element.EnumerateObject())
        {
            if (property.Name == "Plans" && property.Value.ValueKind == JsonValueKind.Array)
                node.Children.AddRange(property.Value.EnumerateArray().Select(ParseNode));
            else if (property.Name == "Sort Key" && property.Value.ValueKind == JsonValueKind.Array)
                node.SortKey = string.Join(", ", property.Value.EnumerateArray().Select(k => k.ToString()));
            else if (property.Value.ValueKind is not (JsonValueKind.Object or JsonValueKind.Array))
                scalars[property.Name] = property.Value;
        }

        string? Text(string key) => scalars.Remove(key, out var value) ? value.ToString() : null;
        double? Number(string key) => scalars.Remove(key, out var value) && value.ValueKind == JsonValueKind.Number
            ? value.GetDouble()
            : null;

        node.Operation = Text("Node Type") ?? string.Empty;
        var relation = Text("Relation Name");
        var alias = Text("Alias");
        node.Target = relation != null && alias != null && alias != relation ? $"{relation} {alias}" : relation ?? alias;
        node.StartupCost = Number("Startup Cost") ?? 0;
        node.TotalCost = Number("Total Cost") ?? 0;
        node.EstimatedRows = (long)Math.Round(Number("Plan Rows") ?? 0);
        node.ActualRows = Number("Actual Rows") is { } rows ? (long)Math.Round(rows) : null;
        node.ActualTime = Number("Actual Total Time");
        node.Loops = Number("Actual Loops") is { } loops ? (int)loops : null;
        node.Filter = Text("Filter");
        node.JoinCondition = JoinConditionKeys.Select(Text).FirstOrDefault(c => c != null);

        foreach (var (key, value) in scalars)
            node.Properties[key] = value.ToString();

        return node;
    }
}
