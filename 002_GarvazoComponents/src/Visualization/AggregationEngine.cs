using Garvazo.Components.Visualization;
using Garvazo.Contracts.Queries;

namespace Garvazo.Engine.Aggregation;

/// <summary>
/// Groups the rows of a query result by one column and combines a measure column per group.
/// </summary>
public class AggregationEngine
{
    private const int MaxNumericGroups = 20;

    /// <summary>
    /// Columns with text-like values, or numeric ones with few distinct values.
    /// </summary>
    public IReadOnlyList<string> GetGroupableColumns(QueryResult result) =>
        result.Columns.Where(c =>
        {
            var values = NonNullValues(result, c).ToList();
            return values.Count > 0 && (!values.All(IsNumber) || values.Distinct().Count() <= MaxNumericGroups);
        }).ToList();

    /// <summary>
    /// Columns whose non-null values are all numbers.
    /// </summary>
    public IReadOnlyList<string> GetMeasurableColumns(QueryResult result) =>
        result.Columns.Where(c =>
        {
            var values = NonNullValues(result, c).ToList();
            return values.Count > 0 && values.All(IsNumber);
        }).ToList();

    /// <summary>
    /// One value per distinct group-by value, in the order the groups first appear.
    /// </summary>
    public AggregationResult Aggregate(QueryResult result, string groupByColumn, string measureColumn, AggregateFunction function)
    {
        var groups = new Dictionary<string, List<Dictionary<string, object>>>();
        foreach (var row in result.Rows)
        {
            var label = Cell(row, groupByColumn)?.ToString() ?? "(null)";
            if (!groups.TryGetValue(label, out var rows))
                groups[label] = rows = new();
            rows.Add(row);
        }

        var values = groups.Values.Select(rows =>
        {
            var numbers = rows.Select(r => Cell(r, measureColumn)).Where(IsNumber).Select(v => Convert.ToDouble(v)).ToList();
            return function switch
            {
                AggregateFunction.Count => rows.Count,
                _ when numbers.Count == 0 => 0,
                AggregateFunction.Sum => numbers.Sum(),
                AggregateFunction.Avg => numbers.Average(),
                AggregateFunction.Min => numbers.Min(),
                _ => numbers.Max()
            };
        }).ToArray();

        var dateGroups = NonNullValues(result, groupByColumn).Any(v => v is DateTime or DateTimeOffset or DateOnly);
        return new AggregationResult
        {
            Labels = groups.Keys.ToArray(),
            Values = values,
            GroupByColumn = groupByColumn,
            MeasureColumn = measureColumn,
            Function = function,
            RecommendedChartType = dateGroups ? ChartTypeRecommendation.Line
                : function is AggregateFunction.Count or AggregateFunction.Sum && values.Length is >= 3 and <= 6 && values.All(v => v >= 0)
                    ? ChartTypeRecommendation.Pie
                    : ChartTypeRecommendation.Bar
        };
    }

    private static object? Cell(Dictionary<string, object> row, string column) =>
        row.TryGetValue(column, out var value) && value is not DBNull ? value : null;

    private static IEnumerable<object> NonNullValues(QueryResult result, string column) =>
        result.Rows.Select(r => Cell(r, column)).OfType<object>();

    private static bool IsNumber(object? value) =>
        value is byte or sbyte or short or ushort or int or uint or long or ulong or float or double or decimal;
}

/// <summary>
/// Labels and values of one aggregation, with the chart type suited to them.
/// </summary>
public class AggregationResult
{
    public string[] Labels { get; set; } = [];

    public double[] Values { get; set; } = [];

    public string GroupByColumn { get; set; } = string.Empty;

    public string MeasureColumn { get; set; } = string.Empty;

    public AggregateFunction Function { get; set; }

    public ChartTypeRecommendation RecommendedChartType { get; set; }
}
