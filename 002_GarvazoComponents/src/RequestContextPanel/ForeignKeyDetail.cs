namespace Garvazo.Components.RequestContextPanel;

/// <summary>
/// A foreign-key cell of a query's results and the row it points to.
/// </summary>
public record ForeignKeyDetail(
    string QueryName,
    string SourceColumn,
    string ReferencedTable,
    string ReferencedColumn,
    object ForeignKeyValue,
    Guid ConnectionId,
    string DatabaseName);
