using Bunit;
using Garvazo.Components.Connections;
using Garvazo.Components.Connections.Commands;
using Garvazo.Components.History;
using Garvazo.Components.Infrastructure.Commands;
using Garvazo.Components.Querying;
using Garvazo.Components.Querying.Commands;
using Garvazo.Components.Querying.Consumers;
using Garvazo.Components.Querying.Editing;
using Garvazo.Components.Search;
using Garvazo.Components.Shared.Snackbar.Commands;
using Garvazo.Contracts.Connections;
using Garvazo.Contracts.Database;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor.Services;
using Mythetech.Framework.Infrastructure.MessageBus;

namespace Garvazo.Components.Tests;

public class QueryingTests : IAsyncLifetime, IConsumer<CopyToClipboard>, IConsumer<AddNotification>, IConsumer<ExpandTable>
{
    private readonly string _file = Path.Combine(Path.GetTempPath(), $"garvazo-people-{Guid.NewGuid():N}.db");
    private readonly List<object> _published = new();
    private ServiceProvider _services = null!;
    private ConnectionModel _connection = null!;

    private QueryState Queries => _services.GetRequiredService<QueryState>();
    private IMessageBus Bus => _services.GetRequiredService<IMessageBus>();

    public async Task InitializeAsync()
    {
        await using (var db = new SqliteConnection($"Data Source={_file}"))
        {
            await db.OpenAsync();
            var command = db.CreateCommand();
            command.CommandText = "CREATE TABLE people (id INTEGER, name TEXT); INSERT INTO people VALUES (1, 'Ann'), (2, 'Bob'), (3, NULL);";
            await command.ExecuteNonQueryAsync();
        }

        _services = new ServiceCollection()
            .AddGarvazoComponents<MemoryConnections>()
            .AddMessageBus(typeof(QueryState).Assembly)
            .BuildServiceProvider();
        Bus.Subscribe<CopyToClipboard>(this);
        Bus.Subscribe<AddNotification>(this);
        Bus.Subscribe<ExpandTable>(this);
        _connection = new ConnectionModel { Name = "local", Type = DatabaseType.Sqlite, ConnectionString = $"Data Source={_file}" };
        await _services.GetRequiredService<ConnectionState>().SaveConnectionAsync(_connection);
    }

    public async Task DisposeAsync()
    {
        await _services.DisposeAsync();
        SqliteConnection.ClearAllPools();
        File.Delete(_file);
    }

    public Task Consume(CopyToClipboard message) => Record(message);
    public Task Consume(AddNotification message) => Record(message);
    public Task Consume(ExpandTable message) => Record(message);

    private Task Record(object message)
    {
        _published.Add(message);
        return Task.CompletedTask;
    }

    private async Task<QueryModel> Run(string sql, Guid? connectionId)
    {
        await Bus.PublishAsync(new CreateQuery("Untitled"));
        var query = Queries.Active!;
        query.ConnectionId = connectionId;
        query.Query = sql;
        await Bus.PublishAsync(new RunQuery());
        return query;
    }

    [Fact]
    public async Task RunQueryFillsResultAndHistoryKeepsEachRun()
    {
        var query = await Run("SELECT * FROM people", _connection.Id);
        Assert.False(query.IsExecuting);
        Assert.Equal(3, query.Result!.Rows.Count);
        Assert.Equal(["id", "name"], query.Result.Columns);

        query.Query = "SELECT * FROM nope";
        query.ActualPlan = new() { PlanContent = "SCAN people" };
        await Bus.PublishAsync(new RunQuery());
        Assert.Contains("no such table: nope", query.Result!.Error);
        Assert.Null(query.ActualPlan);

        var history = _services.GetRequiredService<HistoryState>().Queries;
        Assert.Equal(2, history.Count);
        Assert.True(history[0].Data.Result!.Success);
        Assert.Equal("SELECT * FROM people", history[0].Data.Query);
        Assert.False(history[1].Data.Result!.Success);

        var unbound = await Run("SELECT 1", null);
        Assert.Equal("No connection selected", unbound.Result!.Error);
    }

    [Fact]
    public async Task CopyRowAsJsonAndExportCsv()
    {
        var result = (await Run("SELECT * FROM people", _connection.Id)).Result!;

        await Bus.PublishAsync(new CopyRowToClipboard(result.Rows[0]!, result.Columns, "Json"));
        Assert.Equal("""{"id":1,"name":"Ann"}""", Assert.IsType<CopyToClipboard>(_published.Last()).Text);

        await Bus.PublishAsync(new ExportResultsToCsv(result));
        var notice = Assert.IsType<AddNotification>(_published.Last()).Message;
        var path = notice[(notice.IndexOf(ResultExportConsumer.ExportFolder, StringComparison.Ordinal))..];
        Assert.Equal(["id,name", "1,Ann", "2,Bob", "3,"], File.ReadAllLines(path));
    }

    [Fact]
    public async Task TabsSurviveRestart()
    {
        // As the connection panel opens a Select Top 1000 tab.
        var query = Queries.AddQuery("Orders report");
        query.ConnectionId = _connection.Id;
        query.Query = "SELECT * FROM people";
        await Bus.PublishAsync(new FocusQuery(query));

        var restarted = new QueryState(new QuerySaveService());
        await restarted.InitializeAsync();
        var loaded = Assert.Single(restarted.Queries, q => q.Id == query.Id);
        Assert.Equal(("Orders report", _connection.Id, "SELECT * FROM people"), (loaded.Name, loaded.ConnectionId, loaded.Query));
    }

    [Fact]
    public async Task SearchListsTableAndItsActionExpandsIt()
    {
        var results = await _services.GetRequiredService<SearchService>().SearchAsync("PEO", default).ToListAsync();
        var table = Assert.Single(results, r => r.Kind == ResultKind.Table);
        Assert.Equal("people", table.ToString());

        await table.SearchAction!();
        Assert.Equal("people", Assert.IsType<ExpandTable>(_published.Last()).TableDisplayName);
    }

    [Fact]
    public async Task CompletionOffersColumnsOfAnAlias()
    {
        var query = Queries.AddQuery("Untitled");
        query.ConnectionId = _connection.Id;
        query.Query = "SELECT p. FROM people p";
        var list = await _services.GetRequiredService<SqlCompletionService>()
            .ProvideCompletionItems(query.Query, new BlazorMonaco.Position { LineNumber = 1, Column = 10 });
        Assert.Equal(["id", "name"], list.Suggestions.Select(s => s.LabelAsString));
    }

    [Fact]
    public async Task TimerTicksOnceTheQueryStarts()
    {
        await using var context = new BunitContext();
        context.Services.AddMudServices();
        var timer = context.Render<QueryTimer>();

        timer.Render(p => p.Add(t => t.StartTime, DateTimeOffset.Now));

        timer.WaitForAssertion(() => Assert.Matches(@"^\d+\.\ds$", timer.Find("span").TextContent), TimeSpan.FromSeconds(5));
    }

    [Fact]
    public void ShiftClickSelectsRangeFromLastClick()
    {
        var selection = new RowSelectionState();
        selection.ToggleSelection(1, false, false, 5);
        selection.ToggleSelection(3, false, true, 5);
        Assert.Equal([1, 2, 3], selection.SelectedIndices.Order());

        selection.ToggleSelection(0, false, false, 5);
        Assert.Equal([0], selection.SelectedIndices);
    }

    [Fact]
    public void FormatUpperCasesKeywordsAndBreaksClausesOutsideQuotes()
    {
        Assert.Equal("SELECT id\nFROM people p\nLEFT JOIN x ON x.id = p.id\nWHERE name = 'from where'",
            QueryTabConsumer.Format("select id from people p left join x on x.id = p.id where name = 'from where'"));
    }

    private class MemoryConnections : IConnectionService
    {
        public Task<List<ConnectionModel>> LoadConnectionsAsync() => Task.FromResult(new List<ConnectionModel>());

        public Task SaveConnectionsAsync(IEnumerable<ConnectionModel> connections) => Task.CompletedTask;
    }
}
