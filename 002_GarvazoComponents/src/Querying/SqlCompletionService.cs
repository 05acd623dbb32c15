using System.Text.RegularExpressions;
using BlazorMonaco;
using BlazorMonaco.Languages;
using Garvazo.Components.Connections;
using Garvazo.Contracts.Database;

namespace Garvazo.Components.Querying;

/// <summary>
/// Monaco completion for the active query: table names, and the columns of a table after
/// <c>alias.</c> / <c>table.</c> or where a column is expected.
/// </summary>
public class SqlCompletionService(ConnectionState connections, QueryState queries)
{
    private static readonly Regex TableReference = new(@"\b(?:FROM|JOIN|UPDATE|INTO)\s+([\w.""]+)(?:\s+(?:AS\s+)?(\w+))?", RegexOptions.IgnoreCase);
    private static readonly Regex Keyword = new(@"\b(SELECT|FROM|JOIN|INTO|UPDATE|TABLE|WHERE|ON|AND|OR|BY|SET|HAVING)\b", RegexOptions.IgnoreCase);

    /// <summary>
    /// The items for the cursor at <paramref name="position"/> in <paramref name="text"/>, the
    /// editor's current text.
    /// </summary>
    public async Task<CompletionList> ProvideCompletionItems(string text, Position position)
    {
        var list = new CompletionList { Suggestions = new() };
        var query = queries.Active;
        var connection = query?.ConnectionId is Guid id ? connections.GetConnection(id) : null;
        var database = connection?.Databases.FirstOrDefault(d => d.Name == query!.DatabaseName) ?? connection?.Databases.FirstOrDefault();
        if (connection == null || database == null) return list;
        if (!database.TablesLoaded) await connections.LoadTablesAsync(connection, database);

        var before = TextBefore(text, position);
        var word = Regex.Match(before, @"\w*$").Value;
        var (sqlContext, qualifier) = Classify(before[..^word.Length]);

        var columnTables = sqlContext switch
        {
            SqlContext.DotQualified => ReferencedTables(text, database, qualifier),
            SqlContext.ColumnPosition => ReferencedTables(text, database, null),
            _ => new List<TableInfo>()
        };

        var range = new BlazorMonaco.Range(position.LineNumber, position.Column - word.Length, position.LineNumber, position.Column);
        foreach (var table in columnTables)
        {
            if (!database.LoadedColumnTables.Contains(table.DisplayName))
                await connections.LoadColumnsAsync(connection, database, table.Schema, table.Name);
            foreach (var column in database.TableColumns.GetValueOrDefault(table.DisplayName) ?? new())
                list.Suggestions.Add(Item(column.Name, CompletionItemKind.Field, $"{table.DisplayName} {column.DataType}", range));
        }

        if (list.Suggestions.Count == 0 && sqlContext != SqlContext.DotQualified)
        {
            foreach (var table in database.Tables)
                list.Suggestions.Add(Item(table.DisplayName, CompletionItemKind.Class, "table", range));
        }
        return list;
    }

    private static CompletionItem Item(string name, CompletionItemKind kind, string detail, BlazorMonaco.Range range) => new()
    {
        LabelAsString = name,
        Kind = kind,
        Detail = detail,
        InsertText = name,
        RangeAsObject = range
    };

    private static (SqlContext, string?) Classify(string before)
    {
        var dot = Regex.Match(before, @"([\w""]+)\.$");
        if (dot.Success) return (SqlContext.DotQualified, dot.Groups[1].Value.Trim('"'));

        var keyword = Keyword.Matches(before).LastOrDefault()?.Value.ToUpperInvariant();
        return keyword switch
        {
            null => (SqlContext.Unknown, null),
            "FROM" or "JOIN" or "INTO" or "UPDATE" or "TABLE" => (SqlContext.TablePosition, null),
            _ => (SqlContext.ColumnPosition, null)
        };
    }

    /// <summary>
    /// The tables the text names after FROM/JOIN/UPDATE/INTO; with a qualifier, only the one it
    /// names directly or through an alias.
    /// </summary>
    private static List<TableInfo> ReferencedTables(string text, DatabaseModel database, string? qualifier)
    {
        var names = TableReference.Matches(text)
            .Where(m => qualifier == null
                || string.Equals(m.Groups[2].Value, qualifier, StringComparison.OrdinalIgnoreCase)
                || string.Equals(m.Groups[1].Value.Replace("\"", "").Split('.').Last(), qualifier, StringComparison.OrdinalIgnoreCase))
            .Select(m => m.Groups[1].Value.Replace("\"", ""))
            .Append(qualifier ?? "")
            .ToList();

        return database.Tables
            .Where(t => names.Any(n => string.Equals(n, t.Name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(n, t.DisplayName, StringComparison.OrdinalIgnoreCase)))
            .ToList();
    }

    private static string TextBefore(string text, Position position)
    {
        var lines = text.Replace("\r\n", "\n").Split('\n');
        var line = Math.Min(position.LineNumber, lines.Length) - 1;
        var column = Math.Min(position.Column - 1, lines[line].Length);
        return string.Join("\n", lines.Take(line).Append(lines[line][..column]));
    }
}
