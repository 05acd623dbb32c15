/*
 * Holds the editable state of a schema wizard: database name, engine type and tables, plus a
 * column model that counts as valid once its name and data type are both non-blank.
 */
using Garvazo.Contracts.Database;

namespace Garvazo.Components.Scaffolding;

public class SchemaWizardModel
{
    public string? DatabaseName { get; set; }
    public DatabaseType EngineType { get; set; }
    /// <summary>
    /// Starts with one empty table so the wizard has something to edit.
    /// </summary>
    public List<TableDefinitionModel> Tables { get; set; } = [new()];
}

public class ColumnDefinitionModel
{
    public string Name { get; set; } = string.Empty;
    public string DataType { get; set; } = string.Empty;
    public bool IsPrimaryKey { get; set; }
    public bool IsNullable { get; set; } = true;
    public string? DefaultValue { get; set; }

    public bool IsValid =>
        !string.IsNullOrWhiteSpace(Name) &&
        !string.IsNullOrWhiteSpace(DataType);
}
