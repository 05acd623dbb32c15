/*
 * Record pairing one row of name-keyed, possibly null values with a column list and a format
 * string.
 */
namespace Garvazo.Components.Querying.Commands;

/// <summary>
/// Format defaults to "Json" when the caller omits it.
/// </summary>
public record CopyRowToClipboard(Dictionary<string, object?> Row, List<string> Columns, string Format = "Json");
