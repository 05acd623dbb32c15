using Garvazo.Contracts.Database;

namespace Garvazo.Components.Scaffolding.DataGeneration;

/// <summary>
/// What to generate for one table: the row count and a generator per column.
/// </summary>
public class DataGenerationModel
{
    public string TableName { get; set; } = string.Empty;

    public string Schema { get; set; } = string.Empty;

    public string Database { get; set; } = string.Empty;

    public int RowCount { get; set; } = 100;

    public List<ColumnGeneratorBinding> ColumnGenerators { get; set; } = new();
}

/// <summary>
/// A column with its chosen generator (none leaves the column out of the inserts) and options.
/// </summary>
public class ColumnGeneratorBinding
{
    public ColumnInfo Column { get; set; } = new();

    public IDataGenerator? Generator { get; set; }

    public DataGeneratorOptions Options { get; set; } = new();
}

/// <summary>
/// Settings read by the generators; null values fall back to each generator's defaults.
/// </summary>
public class DataGeneratorOptions
{
    public int? StartValue { get; set; }

    public int? MinValue { get; set; }

    public int? MaxValue { get; set; }

    public DateTime? MinDate { get; set; }

    public DateTime? MaxDate { get; set; }

    /// <summary>
    /// Comma-separated values for the custom list generator.
    /// </summary>
    public string? CustomValues { get; set; }
}
