using Garvazo.Contracts.Database;

namespace Garvazo.Components.Querying.Consumers;

/// <summary>
/// Marks a query as reading one table, with that table's column metadata, so its results can be
/// edited and its foreign keys followed.
/// </summary>
public class QueryEditMetadata
{
    public bool IsEditMode { get; set; }

    public string? SourceTable { get; set; }

    public string? SourceSchema { get; set; }

    public string? SourceDatabase { get; set; }

    public List<ColumnInfo> ColumnMetadata { get; set; } = new();
}
