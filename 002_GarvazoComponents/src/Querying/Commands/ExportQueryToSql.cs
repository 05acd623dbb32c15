/*
 * Positional records carrying data for query commands: export, focus, format, rename, run and
 * save; parameters defaulting to null let those records be built with no arguments.
 */
namespace Garvazo.Components.Querying.Commands;

public record ExportQueryToSql(QueryModel Query = null);

public record ExportResultsToCsv(Garvazo.Contracts.Queries.QueryResult Result = null);

public record ExportResultsToJson(Garvazo.Contracts.Queries.QueryResult Result = null);

public record ExportResultsToExcel(Garvazo.Contracts.Queries.QueryResult Result = null);

/// <summary>
/// Each row maps a column name to a value that may be null, alongside a separate column list and a
/// format string.
/// </summary>
public record ExportSelectedRows(
	List<Dictionary<string, object?>> Rows,
	List<string> Columns,
	string Format);

public record FocusQuery(QueryModel Query);

public record FormatQuery(QueryModel Query = null);

public record RenameQuery(QueryModel Query, string Name);

public record RenameActiveQuery(string Name);

public record PromptRenameQuery(QueryModel Query);

public record PromptRenameActiveQuery();

public record RunQuery();

public record SaveAllQueries();
