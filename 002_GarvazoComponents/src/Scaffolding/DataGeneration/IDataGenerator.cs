namespace Garvazo.Components.Scaffolding.DataGeneration;

/// <summary>
/// Interface for generating random data values for scaffolding.
/// </summary>
public interface IDataGenerator
{
    /// <summary>
    /// Gets the name of the data generator.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Gets the description of the data generator.
    /// </summary>
    string Description { get; }

    /// <summary>
    /// Determines whether this data generator supports the specified data type.
    /// </summary>
    /// <param name="dataType">The data type of the column.</param>
    /// <returns>True if the data generator can be used for the specified data type; otherwise, false.</returns>
    bool SupportsType(string dataType);

    /// <summary>
    /// Generates a random data value.
    /// </summary>
    /// <param name="rowIndex">The index of the row being generated (0-based).</param>
    /// <param name="options">The options to use for generation.</param>
    /// <returns>A generated random value.</returns>
    object Generate(int rowIndex, DataGeneratorOptions options);
}
