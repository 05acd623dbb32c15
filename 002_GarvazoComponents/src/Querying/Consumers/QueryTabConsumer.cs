using System.Text.RegularExpressions;
using Garvazo.Components.Querying.Commands;
using Garvazo.Components.Shared.Dialogs;
using Garvazo.Components.Shared.Dialogs.Commands;
using Mythetech.Framework.Infrastructure.MessageBus;
using MudBlazor;

namespace Garvazo.Components.Querying.Consumers;

/// <summary>
/// Opens, focuses, renames, saves and formats query tabs. Commands without a query act on the
/// active one.
/// </summary>
public class QueryTabConsumer(QueryState queries, IMessageBus bus) :
    IConsumer<CreateQuery>, IConsumer<FocusQuery>,
    IConsumer<PromptRenameQuery>, IConsumer<PromptRenameActiveQuery>,
    IConsumer<RenameQuery>, IConsumer<RenameActiveQuery>,
    IConsumer<SaveQuery>, IConsumer<SaveQueryAs>, IConsumer<SaveAllQueries>,
    IConsumer<FormatQuery>
{
    private static readonly HashSet<string> Keywords = new(StringComparer.OrdinalIgnoreCase)
    {
        "SELECT", "DISTINCT", "FROM", "WHERE", "AND", "OR", "NOT", "IN", "IS", "NULL", "AS", "ON",
        "JOIN", "LEFT", "RIGHT", "INNER", "OUTER", "FULL", "CROSS", "GROUP", "ORDER", "BY", "HAVING",
        "LIMIT", "OFFSET", "UNION", "ALL", "INSERT", "INTO", "VALUES", "UPDATE", "SET", "DELETE",
        "CREATE", "ALTER", "DROP", "TABLE", "CASE", "WHEN", "THEN", "ELSE", "END", "ASC", "DESC",
        "LIKE", "BETWEEN", "EXISTS", "WITH", "RETURNING"
    };

    /// <summary>
    /// Quoted text, the white space before a main clause, or a word.
    /// </summary>
    private static readonly Regex Token = new(
        @"'(?:[^']|'')*'|""[^""]*""|(?<clause>\s+)(?<!\b(?:LEFT|RIGHT|INNER|OUTER|FULL|CROSS)\s+)(?=(?:(?:LEFT|RIGHT|INNER|FULL|CROSS)\s+(?:OUTER\s+)?)?JOIN\b|FROM\b|WHERE\b|GROUP\s+BY\b|ORDER\s+BY\b|HAVING\b|LIMIT\b|UNION\b|VALUES\b|SET\b)|\w+",
        RegexOptions.IgnoreCase);

    public Task Consume(CreateQuery message)
    {
        queries.AddQuery(message.Name);
        return Task.CompletedTask;
    }

    /// <summary>
    /// The publisher has set up the tab (connection, database, text), so it is stored as it is.
    /// </summary>
    public async Task Consume(FocusQuery message)
    {
        await queries.Save(message.Query);
        queries.SetActive(message.Query);
    }

    public Task Consume(PromptRenameQuery message) => PromptRename(message.Query);

    public Task Consume(PromptRenameActiveQuery message) => PromptRename(queries.Active);

    public Task Consume(RenameQuery message) => queries.Rename(message.Query, message.Name);

    public Task Consume(RenameActiveQuery message) =>
        queries.Active == null ? Task.CompletedTask : queries.Rename(queries.Active, message.Name);

    public Task Consume(SaveQuery message) => Save(message.Query ?? queries.Active);

    public async Task Consume(SaveQueryAs message)
    {
        await PromptRename(message.Query ?? queries.Active);
        await Save(message.Query ?? queries.Active);
    }

    public async Task Consume(SaveAllQueries message)
    {
        foreach (var query in queries.Queries.ToList())
        {
            await queries.Save(query);
        }
    }

    public Task Consume(FormatQuery message)
    {
        var query = message.Query ?? queries.Active;
        if (query == null) return Task.CompletedTask;

        query.Query = Format(query.Query);
        queries.NotifyStateChanged();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Upper-cases SQL keywords outside quotes and starts each main clause on a new line.
    /// </summary>
    public static string Format(string sql) => Token.Replace(sql, match =>
        match.Groups["clause"].Success ? "\n"
        : Keywords.Contains(match.Value) ? match.Value.ToUpperInvariant()
        : match.Value);

    private Task PromptRename(QueryModel? query) => query == null
        ? Task.CompletedTask
        : bus.PublishAsync(new ShowDialog(
            typeof(RenameQueryDialog),
            "Rename Query",
            GarvazoDialogs.CreateDefaultOptions(MaxWidth.Small),
            new DialogParameters { { nameof(RenameQueryDialog.Query), query } }));

    private Task Save(QueryModel? query) => query == null ? Task.CompletedTask : queries.Save(query);
}
