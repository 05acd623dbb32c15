/*
 * Record carrying several rows, a shared column list and a format string.
 */
namespace Garvazo.Components.Querying.Commands;

public record CopySelectedRowsToClipboard(
    List<Dictionary<string, object?>> Rows,
    List<string> Columns,
    string Format = "Csv");
