using Bunit;
using Garvazo.Components.Connections;
using Garvazo.Components.Querying;
using Garvazo.Components.Scaffolding;
using Garvazo.Components.Scaffolding.DataGeneration;
using Garvazo.Components.Visualization;
using Garvazo.Contracts.Connections;
using Garvazo.Contracts.Database;
using Garvazo.Contracts.Queries;
using Garvazo.Engine.Aggregation;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using MudBlazor.Services;
using Npgsql;

namespace Garvazo.Components.Tests;

public class PlansAnalyzeDataTests : IAsyncLifetime
{
    private static readonly string Server = Environment.GetEnvironmentVariable("GARVAZO_TEST_PG")
        ?? "Host=127.0.0.1;Port=5432;Username=garvazo;Password=garvazo;Database=postgres";
    private readonly string _db = $"garvazo_plans_{Guid.NewGuid():N}";
    private readonly string _sqliteFile = Path.Combine(Path.GetTempPath(), $"garvazo_sales_{Guid.NewGuid():N}.db");
    private readonly ConnectionState _connections = new(new MemoryConnections());

    private string DbString => new NpgsqlConnectionStringBuilder(Server) { Database = _db }.ConnectionString;

    public async Task InitializeAsync()
    {
        await Sql(Server, $"CREATE DATABASE {_db}");
        await Sql(DbString, """
            CREATE TABLE orders (id int PRIMARY KEY, name text);
            INSERT INTO orders VALUES (1, 'b'), (2, 'c'), (3, 'a');
            ANALYZE orders;
            CREATE TABLE people (id serial PRIMARY KEY, name varchar(50), age int, born date);
            """);
    }

    public async Task DisposeAsync()
    {
        NpgsqlConnection.ClearAllPools();
        SqliteConnection.ClearAllPools();
        await Sql(Server, $"DROP DATABASE IF EXISTS {_db} WITH (FORCE)");
        File.Delete(_sqliteFile);
    }

    [Fact]
    public async Task ActualPlanParsesToSortAboveSeqScanWithFilterAndRows()
    {
        var connection = new ConnectionModel { Name = "pg", Type = DatabaseType.Postgres, ConnectionString = Server };
        await _connections.SaveConnectionAsync(connection);
        var query = new QueryModel { ConnectionId = connection.Id, DatabaseName = _db, Query = "SELECT * FROM orders WHERE id > 1 ORDER BY name" };

        var plan = await _connections.GetQueryPlanAsync(query, analyze: true);
        var tree = ((IQueryPlanParsingProvider)_connections.GetProvider(DatabaseType.Postgres)).ParsePlan(plan)!;

        Assert.Equal("Sort", tree.Root.Operation);
        Assert.Equal("name", tree.Root.SortKey);
        Assert.Equal(tree.Root.TotalCost, tree.TotalCost);
        var scan = Assert.Single(tree.Root.Children);
        Assert.Equal(("Seq Scan", "orders", "(id > 1)"), (scan.Operation, scan.Target, scan.Filter));
        Assert.Equal((long?)2, scan.ActualRows);
        Assert.Equal(1, scan.Loops);
        Assert.NotNull(scan.ActualTime);
        Assert.Equal("1", scan.Properties["Rows Removed by Filter"]);
    }

    [Fact]
    public void RawPlanTextIsNotParsed()
    {
        var provider = (IQueryPlanParsingProvider)_connections.GetProvider(DatabaseType.Postgres);
        Assert.Null(provider.ParsePlan(new() { PlanContent = "SCAN sales" }));
    }

    [Fact]
    public async Task AggregatesMeasureByGroup()
    {
        var connection = new ConnectionModel { Name = "lite", Type = DatabaseType.Sqlite, ConnectionString = $"Data Source={_sqliteFile}" };
        await _connections.SaveConnectionAsync(connection);
        var query = new QueryModel
        {
            ConnectionId = connection.Id,
            Query = "CREATE TABLE sales(region TEXT, amount REAL); INSERT INTO sales VALUES ('East', 10), ('East', 5), ('West', 7); SELECT * FROM sales"
        };
        var result = await _connections.ExecuteQueryAsync(query);
        var engine = new AggregationEngine();

        Assert.Equal("region", engine.GetGroupableColumns(result)[0]);
        Assert.Equal(["amount"], engine.GetMeasurableColumns(result));
        var sum = engine.Aggregate(result, "region", "amount", AggregateFunction.Sum);
        Assert.Equal(["East", "West"], sum.Labels);
        Assert.Equal([15d, 7d], sum.Values);
        Assert.Equal([2d, 1d], engine.Aggregate(result, "region", "amount", AggregateFunction.Count).Values);
    }

    [Fact]
    public async Task AnalyzeFollowsTheColumnsOfANewResult()
    {
        await using var context = new BunitContext();
        context.Services.AddMudServices();
        context.JSInterop.Mode = JSRuntimeMode.Loose;
        context.Render<MudPopoverProvider>();
        QueryResult Result(string group, string measure) => new()
        {
            Columns = [group, measure],
            Rows = [new() { [group] = "East", [measure] = 10d }, new() { [group] = "West", [measure] = 7d }],
            RowCount = 2,
            Success = true
        };
        var panel = context.Render<AnalyzePanel>(p => p.Add(a => a.Result, Result("region", "amount")));

        panel.Render(p => p.Add(a => a.Result, Result("city", "total")));
        panel.FindAll("button").Single(b => b.TextContent.Trim() == "Analyze").Click();

        Assert.Equal(["East", "West"], panel.FindComponent<ResultChart>().Instance.Result!.Labels);
    }

    [Fact]
    public async Task GeneratesRowsIntoTable()
    {
        var provider = _connections.GetProvider(DatabaseType.Postgres);
        var model = new DataGenerationModel { TableName = "people", Schema = "public", Database = _db, RowCount = 50 };
        foreach (var column in await provider.GetColumnsAsync(DbString, "public", "people"))
        {
            model.ColumnGenerators.Add(new ColumnGeneratorBinding
            {
                Column = column,
                Generator = DataGenerators.SuggestGenerator(column.Name, column.DataType, column.IsIdentity)
            });
        }
        var age = model.ColumnGenerators.Single(b => b.Column.Name == "age");
        Assert.IsType<RandomIntGenerator>(age.Generator);
        age.Options = new DataGeneratorOptions { MinValue = 18, MaxValue = 65 };
        var progress = new LastProgress();

        await new DataGenerationService().GenerateAsync(model, provider, DbString, _db, progress, CancellationToken.None);

        Assert.Equal(50, progress.Last);
        await using var db = new NpgsqlConnection(DbString);
        await db.OpenAsync();
        await using var command = new NpgsqlCommand("SELECT count(*), min(age), max(age), count(DISTINCT id), count(name), count(born) FROM people", db);
        await using var reader = await command.ExecuteReaderAsync();
        await reader.ReadAsync();
        Assert.Equal(50L, reader.GetInt64(0));
        Assert.InRange(reader.GetInt32(1), 18, 65);
        Assert.InRange(reader.GetInt32(2), 18, 65);
        Assert.Equal([50L, 50L, 50L], new[] { reader.GetInt64(3), reader.GetInt64(4), reader.GetInt64(5) });
    }

    [Fact]
    public async Task WizardFinishNeedsDatabaseName()
    {
        await using var context = new BunitContext();
        context.Services.AddMudServices();
        context.JSInterop.Mode = JSRuntimeMode.Loose;
        context.Render<MudPopoverProvider>();
        var dialogs = context.Render<MudDialogProvider>();
        var parameters = new DialogParameters<SchemaWizard> { { w => w.TypeProviders, [(ISupportedTypeProvider)_connections.GetProvider(DatabaseType.Sqlite)] } };
        var reference = await dialogs.InvokeAsync(() => context.Services.GetRequiredService<IDialogService>().ShowAsync<SchemaWizard>("New Database", parameters));

        IRenderedComponent<MudButton> Button(string text) => dialogs.FindComponents<MudButton>().Single(b => b.Markup.Contains(text));
        Task Set(string label, string value) => dialogs.InvokeAsync(() =>
            dialogs.FindComponents<MudBaseInput<string>>().First(c => c.Instance.Label == label).Instance.ValueChanged.InvokeAsync(value));

        await dialogs.InvokeAsync(() => Button("Next").Find("button").Click());
        await Set("Table Name", "sales");
        await Set("Column Name", "id");
        await Set("Data Type", "INTEGER");
        Assert.True(Button("Finish").Instance.Disabled);

        await dialogs.InvokeAsync(() => Button("Back").Find("button").Click());
        await Set("Database Name", "demo");
        await dialogs.InvokeAsync(() => Button("Next").Find("button").Click());
        Assert.False(Button("Finish").Instance.Disabled);
        await dialogs.InvokeAsync(() => Button("Finish").Find("button").Click());

        var model = Assert.IsType<SchemaWizardModel>((await reference.Result)!.Data);
        Assert.Equal(("demo", "sales", "INTEGER"), (model.DatabaseName, model.Tables[0].Name, model.Tables[0].Columns[0].DataType));
    }

    private static async Task Sql(string connectionString, string sql)
    {
        await using var db = new NpgsqlConnection(connectionString);
        await db.OpenAsync();
        await using var command = new NpgsqlCommand(sql, db);
        await command.ExecuteNonQueryAsync();
    }

    private class LastProgress : IProgress<int>
    {
        public int Last { get; private set; }
        public void Report(int value) => Last = value;
    }

    private class MemoryConnections : IConnectionService
    {
        public Task<List<ConnectionModel>> LoadConnectionsAsync() => Task.FromResult(new List<ConnectionModel>());
        public Task SaveConnectionsAsync(IEnumerable<ConnectionModel> connections) => Task.CompletedTask;
    }
}
