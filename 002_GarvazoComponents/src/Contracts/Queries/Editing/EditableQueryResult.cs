using Garvazo.Contracts.Database;

namespace Garvazo.Contracts.Queries.Editing;

/// <summary>
/// A query result read from one table, with what is needed to write changes back to it.
/// </summary>
public class EditableQueryResult
{
    public string SourceTable { get; set; } = string.Empty;

    public string? SourceSchema { get; set; }

    public string? SourceDatabase { get; set; }

    public Guid ConnectionId { get; set; }

    public List<string> Columns { get; set; } = new();

    public List<Dictionary<string, object>> Rows { get; set; } = new();

    /// <summary>
    /// The columns that identify a row in UPDATE and DELETE statements.
    /// </summary>
    public List<string> PrimaryKeyColumns { get; set; } = new();

    public static EditableQueryResult FromQueryResult(QueryResult result, string? sourceTable, string? sourceSchema,
        string? sourceDatabase, Guid? connectionId, List<ColumnInfo> columnMetadata) => new()
    {
        SourceTable = sourceTable ?? string.Empty,
        SourceSchema = sourceSchema,
        SourceDatabase = sourceDatabase,
        ConnectionId = connectionId ?? Guid.Empty,
        Columns = result.Columns,
        Rows = result.Rows,
        PrimaryKeyColumns = columnMetadata.Where(c => c.IsPrimaryKey).Select(c => c.Name).ToList()
    };
}
