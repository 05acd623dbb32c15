using System.Text.RegularExpressions;

namespace Garvazo.Components.Scaffolding.DataGeneration;

/// <summary>
/// The generators offered for columns, and the one suggested for a column.
/// </summary>
public static partial class DataGenerators
{
    public static IEnumerable<IDataGenerator> All { get; } =
    [
        new AutoIncrementGenerator(), new RandomIntGenerator(), new RandomDecimalGenerator(), new DateRangeGenerator(),
        new RandomTextGenerator(), new CustomListGenerator(), new RandomBooleanGenerator(), new GuidGenerator()
    ];

    /// <summary>
    /// Null for identity columns and for types no generator supports; an integer column named
    /// "id" counts up, other columns get the first random generator of their type.
    /// </summary>
    public static IDataGenerator? SuggestGenerator(string columnName, string dataType, bool isIdentity)
    {
        if (isIdentity)
            return null;
        if (IsInteger(dataType) && columnName.Equals("id", StringComparison.OrdinalIgnoreCase))
            return All.OfType<AutoIncrementGenerator>().First();
        return All.FirstOrDefault(g => g is not (AutoIncrementGenerator or CustomListGenerator) && g.SupportsType(dataType));
    }

    internal static bool IsInteger(string dataType) => IntegerType().IsMatch(dataType);

    internal static bool IsDecimal(string dataType) => DecimalType().IsMatch(dataType);

    internal static bool IsDate(string dataType) => DateType().IsMatch(dataType);

    internal static bool IsBoolean(string dataType) => dataType.Contains("bool", StringComparison.OrdinalIgnoreCase) || dataType.Equals("bit", StringComparison.OrdinalIgnoreCase);

    internal static bool IsGuid(string dataType) => dataType.Equals("uuid", StringComparison.OrdinalIgnoreCase) || dataType.Equals("uniqueidentifier", StringComparison.OrdinalIgnoreCase);

    internal static bool IsText(string dataType) => dataType.Length == 0 || TextType().IsMatch(dataType);

    [GeneratedRegex(@"\b((tiny|small|medium|big)?int(eger|[248])?|(small|big)?serial[248]?)\b", RegexOptions.IgnoreCase)]
    private static partial Regex IntegerType();

    [GeneratedRegex(@"numeric|decimal|real|double|float|money", RegexOptions.IgnoreCase)]
    private static partial Regex DecimalType();

    [GeneratedRegex(@"date|timestamp|^time\b", RegexOptions.IgnoreCase)]
    private static partial Regex DateType();

    [GeneratedRegex(@"char|text|clob|string", RegexOptions.IgnoreCase)]
    private static partial Regex TextType();
}

/// <summary>
/// Counts up from the start value (default 1), one per row.
/// </summary>
public class AutoIncrementGenerator : IDataGenerator
{
    public string Name => "Auto Increment";
    public string Description => "Sequential integers from a start value";
    public bool SupportsType(string dataType) => DataGenerators.IsInteger(dataType);
    public object Generate(int rowIndex, DataGeneratorOptions options) => (options.StartValue ?? 1) + rowIndex;
}

/// <summary>
/// A random integer between Min and Max inclusive (default 1 to 1000).
/// </summary>
public class RandomIntGenerator : IDataGenerator
{
    public string Name => "Random Integer";
    public string Description => "Random integers between a minimum and a maximum";
    public bool SupportsType(string dataType) => DataGenerators.IsInteger(dataType);

    public object Generate(int rowIndex, DataGeneratorOptions options)
    {
        int min = options.MinValue ?? 1, max = options.MaxValue ?? 1000;
        return (int)Random.Shared.NextInt64(Math.Min(min, max), (long)Math.Max(min, max) + 1);
    }
}

/// <summary>
/// A random decimal with two places between Min and Max (default 0 to 1000).
/// </summary>
public class RandomDecimalGenerator : IDataGenerator
{
    public string Name => "Random Decimal";
    public string Description => "Random numbers with two decimal places";
    public bool SupportsType(string dataType) => DataGenerators.IsDecimal(dataType);

    public object Generate(int rowIndex, DataGeneratorOptions options)
    {
        decimal min = options.MinValue ?? 0, max = options.MaxValue ?? 1000;
        return Math.Round(min + (max - min) * (decimal)Random.Shared.NextDouble(), 2);
    }
}

/// <summary>
/// A random day between From and To (default the last ten years).
/// </summary>
public class DateRangeGenerator : IDataGenerator
{
    public string Name => "Date Range";
    public string Description => "Random dates between two dates";
    public bool SupportsType(string dataType) => DataGenerators.IsDate(dataType);

    public object Generate(int rowIndex, DataGeneratorOptions options)
    {
        var from = (options.MinDate ?? DateTime.Today.AddYears(-10)).Date;
        var to = (options.MaxDate ?? DateTime.Today).Date;
        if (to < from)
            (from, to) = (to, from);
        var day = from.AddDays(Random.Shared.Next((to - from).Days + 1));
        return new DateTime(day.Ticks, DateTimeKind.Unspecified);
    }
}

/// <summary>
/// A random pick from the comma-separated custom values.
/// </summary>
public class CustomListGenerator : IDataGenerator
{
    public string Name => "Custom List";
    public string Description => "Random picks from a comma-separated list";
    public bool SupportsType(string dataType) => DataGenerators.IsText(dataType);

    public object Generate(int rowIndex, DataGeneratorOptions options)
    {
        var values = (options.CustomValues ?? string.Empty).Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
        return values.Length == 0 ? string.Empty : values[Random.Shared.Next(values.Length)];
    }
}

/// <summary>
/// Two random words and a number, e.g. "Amber Falcon 42".
/// </summary>
public class RandomTextGenerator : IDataGenerator
{
    private static readonly string[] Adjectives = ["Amber", "Brisk", "Calm", "Daring", "Eager", "Gentle", "Lucky", "Quiet", "Rapid", "Silver"];
    private static readonly string[] Nouns = ["Falcon", "River", "Maple", "Comet", "Harbor", "Meadow", "Otter", "Summit", "Willow", "Ember"];

    public string Name => "Random Text";
    public string Description => "Short random words";
    public bool SupportsType(string dataType) => DataGenerators.IsText(dataType);

    public object Generate(int rowIndex, DataGeneratorOptions options) =>
        $"{Adjectives[Random.Shared.Next(Adjectives.Length)]} {Nouns[Random.Shared.Next(Nouns.Length)]} {rowIndex + 1}";
}

/// <summary>
/// True or false at random.
/// </summary>
public class RandomBooleanGenerator : IDataGenerator
{
    public string Name => "Random Boolean";
    public string Description => "True or false at random";
    public bool SupportsType(string dataType) => DataGenerators.IsBoolean(dataType);
    public object Generate(int rowIndex, DataGeneratorOptions options) => Random.Shared.Next(2) == 1;
}

/// <summary>
/// A new GUID per row.
/// </summary>
public class GuidGenerator : IDataGenerator
{
    public string Name => "GUID";
    public string Description => "A new unique identifier per row";
    public bool SupportsType(string dataType) => DataGenerators.IsGuid(dataType);
    public object Generate(int rowIndex, DataGeneratorOptions options) => Guid.NewGuid();
}
