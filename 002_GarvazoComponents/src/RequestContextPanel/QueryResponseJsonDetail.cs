namespace Garvazo.Components.RequestContextPanel;

/// <summary>
/// A JSON value from one column of a query's results.
/// </summary>
public record QueryResponseJsonDetail(string QueryName, string Column, string Json);
