namespace Garvazo.Contracts.Database;

public enum DatabaseType
{
    Unknown,
    Sqlite,
    Postgres
}

/// <summary>
/// One database of a connection, with the parts of its schema loaded so far.
/// </summary>
public class DatabaseModel
{
    public string Name { get; set; } = string.Empty;

    public List<TableInfo> Tables { get; set; } = new();

    public bool TablesLoaded { get; set; }

    public Dictionary<string, List<ColumnInfo>> TableColumns { get; } = new();

    public HashSet<string> LoadedColumnTables { get; } = new();

    public List<IndexInfo> Indexes { get; set; } = new();

    public bool IndexesLoaded { get; set; }

    public List<RoutineInfo> Routines { get; set; } = new();

    public bool RoutinesLoaded { get; set; }

    /// <summary>
    /// Why the last schema load of this database failed; null once one succeeds.
    /// </summary>
    public string? Error { get; set; }
}

public record TableInfo(string Schema, string Name)
{
    public string DisplayName => string.IsNullOrEmpty(Schema) ? Name : $"{Schema}.{Name}";
}

public class ColumnInfo
{
    public string Name { get; set; } = string.Empty;

    public string DataType { get; set; } = string.Empty;

    public int? MaxLength { get; set; }

    public bool IsNullable { get; set; }

    public bool IsIdentity { get; set; }

    public string? DefaultValue { get; set; }

    public bool IsPrimaryKey { get; set; }

    public bool IsForeignKey => ForeignKey != null;

    public ForeignKeyInfo? ForeignKey { get; set; }
}

public record ForeignKeyInfo(string ColumnName, string ReferencedTable, string ReferencedColumn);

public record IndexInfo(string DisplayName, List<string> Columns, bool IsPrimary, bool IsUnique);

public enum RoutineKind
{
    Function,
    Procedure
}

public record RoutineInfo(string DisplayName, string? ArgumentSignature, string? ReturnType, RoutineKind Kind);

public record ColumnDefinition(string Name, string DataType, bool IsNullable, string? DefaultValue, bool IsPrimaryKey);
