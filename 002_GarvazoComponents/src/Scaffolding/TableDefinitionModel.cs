namespace Garvazo.Components.Scaffolding;

/// <summary>
/// One table of the schema wizard; it starts with a single empty column.
/// </summary>
public class TableDefinitionModel
{
    public string Name { get; set; } = string.Empty;

    public List<ColumnDefinitionModel> Columns { get; set; } = [new()];

    public bool IsValid => ValidationError == null;

    /// <summary>
    /// The first problem found, or null when the table can be created.
    /// </summary>
    public string? ValidationError =>
        string.IsNullOrWhiteSpace(Name) ? "Every table needs a name"
        : Columns.Count == 0 ? $"Table {Name} needs at least one column"
        : Columns.Any(c => !c.IsValid) ? $"Every column of {Name} needs a name and a data type"
        : null;
}
