using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;
using ClosedXML.Excel;
using Garvazo.Components.Infrastructure.Commands;
using Garvazo.Components.Querying.Commands;
using Garvazo.Components.Shared.Snackbar.Commands;
using Garvazo.Contracts.Queries;
using Mythetech.Framework.Infrastructure.MessageBus;
using MudBlazor;

namespace Garvazo.Components.Querying.Consumers;

/// <summary>
/// Copies query text, cells and rows to the clipboard, and exports results and query text to files
/// in the "exports" folder of the application data. Rows keep the column order they are given.
/// </summary>
public class ResultExportConsumer(QueryState queries, IMessageBus bus) :
    IConsumer<CopyQueryToClipboard>, IConsumer<CopyCellToClipboard>, IConsumer<CopyRowToClipboard>,
    IConsumer<CopySelectedRowsToClipboard>, IConsumer<ExportQueryToSql>, IConsumer<ExportResultsToCsv>,
    IConsumer<ExportResultsToJson>, IConsumer<ExportResultsToExcel>, IConsumer<ExportSelectedRows>
{
    private static readonly JsonSerializerOptions JsonOptions = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public static string ExportFolder =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), "Garvazo", "exports");

    public Task Consume(CopyQueryToClipboard message) =>
        (message.Query ?? queries.Active) is { } query ? bus.PublishAsync(new CopyToClipboard(query.Query)) : Task.CompletedTask;

    public Task Consume(CopyCellToClipboard message) => bus.PublishAsync(new CopyToClipboard(message.Value));

    public Task Consume(CopyRowToClipboard message) => bus.PublishAsync(new CopyToClipboard(message.Format == "Csv"
        ? CsvLine(message.Columns.Select(c => message.Row.GetValueOrDefault(c)))
        : JsonSerializer.Serialize(Ordered(message.Row, message.Columns), JsonOptions)));

    public Task Consume(CopySelectedRowsToClipboard message) =>
        bus.PublishAsync(new CopyToClipboard(Format(message.Rows, message.Columns, message.Format)));

    public Task Consume(ExportQueryToSql message) =>
        (message.Query ?? queries.Active) is { } query
            ? Export(query.Name, "sql", path => File.WriteAllTextAsync(path, query.Query))
            : Task.CompletedTask;

    public Task Consume(ExportResultsToCsv message) => ExportResult(message.Result, "Csv");

    public Task Consume(ExportResultsToJson message) => ExportResult(message.Result, "Json");

    public Task Consume(ExportResultsToExcel message) => ExportResult(message.Result, "Excel");

    public Task Consume(ExportSelectedRows message) =>
        ExportRows(queries.Active?.Name ?? "selection", message.Rows, message.Columns, message.Format);

    private Task ExportResult(QueryResult? result, string format) => result == null
        ? Task.CompletedTask
        : ExportRows(queries.Queries.FirstOrDefault(q => q.Result == result)?.Name ?? "results", result.Rows!, result.Columns, format);

    private Task ExportRows(string name, List<Dictionary<string, object?>> rows, List<string> columns, string format) => format switch
    {
        "Excel" => Export(name, "xlsx", path =>
        {
            using var workbook = new XLWorkbook();
            var sheet = workbook.Worksheets.Add("Results");
            for (var c = 0; c < columns.Count; c++)
            {
                sheet.Cell(1, c + 1).Value = columns[c];
                for (var r = 0; r < rows.Count; r++)
                {
                    sheet.Cell(r + 2, c + 1).Value = XLCellValue.FromObject(rows[r].GetValueOrDefault(columns[c]), CultureInfo.InvariantCulture);
                }
            }
            workbook.SaveAs(path);
            return Task.CompletedTask;
        }),
        _ => Export(name, format.ToLowerInvariant(), path => File.WriteAllTextAsync(path, Format(rows, columns, format)))
    };

    /// <summary>
    /// Csv: a header line and one line a row. Json: an array of objects.
    /// </summary>
    private static string Format(List<Dictionary<string, object?>> rows, List<string> columns, string format) => format == "Json"
        ? JsonSerializer.Serialize(rows.Select(row => Ordered(row, columns)), new JsonSerializerOptions(JsonOptions) { WriteIndented = true })
        : string.Join(Environment.NewLine, rows.Select(row => CsvLine(columns.Select(c => row.GetValueOrDefault(c)))).Prepend(CsvLine(columns)));

    private static OrderedDictionary<string, object?> Ordered(Dictionary<string, object?> row, List<string> columns) =>
        new(columns.Select(c => KeyValuePair.Create(c, row.GetValueOrDefault(c))));

    /// <summary>
    /// NULL is an empty field; a field with a comma, quote or line break is quoted.
    /// </summary>
    private static string CsvLine(IEnumerable<object?> values) => string.Join(",", values.Select(value =>
    {
        var text = Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
        return text.IndexOfAny([',', '"', '\n', '\r']) >= 0 ? $"\"{text.Replace("\"", "\"\"")}\"" : text;
    }));

    private async Task Export(string name, string extension, Func<string, Task> write)
    {
        try
        {
            Directory.CreateDirectory(ExportFolder);
            var safeName = string.Concat(name.Select(ch => Path.GetInvalidFileNameChars().Contains(ch) ? '_' : ch));
            var path = Path.Combine(ExportFolder, $"{safeName}-{DateTime.Now:yyyyMMdd-HHmmss}.{extension}");
            await write(path);
            await bus.PublishAsync(new AddNotification($"Exported to {path}", Severity.Success));
        }
        catch (Exception ex)
        {
            await bus.PublishAsync(new AddNotification($"Export failed: {ex.Message}", Severity.Error));
        }
    }
}
