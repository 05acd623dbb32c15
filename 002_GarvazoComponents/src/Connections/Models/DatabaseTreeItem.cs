using MudBlazor;

namespace Garvazo.Components.Connections.Models;

/// <summary>
/// Extended MudTreeItemData to track Schema information for Schema-aware tree items
/// </summary>
public class DatabaseTreeItem : TreeItemData<string>
{
    /// <summary>
    /// Category type for display/styling
    /// </summary>
    public string? ItemType { get; set; }
    
    /// <summary>
    /// The schema/scope/owner - primary database object name
    /// e.g., PostgreSQL schema, Oracle schema owner, MySQL database name
    /// </summary>
    public string Schema { get; set; } = "public";
    
    /// <summary>
    /// Column data type (when this is a column item)
    /// </summary>
    public string? DataType { get; set; }
    
    /// <summary>
    /// Whether the column allows NULL values
    /// </summary>
    public bool IsNullable { get; set; }
    
    /// <summary>
    /// Default value for the column
    /// </summary>
    public string? DefaultValue { get; set; }
    
    /// <summary>
    /// Whether this column is part of the primary key
    /// </summary>
    public bool IsPrimaryKey { get; set; }
    
    /// <summary>
    /// The connection ID this schema item belongs to
    /// </summary>
    public string? ConnectionId { get; set; }
    
    /// <summary>
    /// The database name this schema item belongs to
    /// </summary>
    public string? DatabaseName { get; set; }
    
    /// <summary>
    /// Parent table name (for columns)
    /// </summary>
    public string? TableName { get; set; }
}
