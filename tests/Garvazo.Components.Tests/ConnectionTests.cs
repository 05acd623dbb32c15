using System.Collections.Concurrent;
using Bunit;
using Garvazo.App;
using Garvazo.Components.Connections;
using Garvazo.Components.Connections.Commands;
using Garvazo.Components.Connections.Consumers;
using Garvazo.Components.Connections.Events;
using Garvazo.Components.Connections.Services;
using Garvazo.Components.Querying;
using Garvazo.Components.Shared.Dialogs.Commands;
using Garvazo.Contracts.Connections;
using Garvazo.Contracts.Database;
using Garvazo.Contracts.Queries;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Mythetech.Framework.Infrastructure.MessageBus;
using Npgsql;

namespace Garvazo.Components.Tests;

public class ConnectionTests : IAsyncLifetime
{
    private static readonly string Server = Environment.GetEnvironmentVariable("GARVAZO_TEST_PG")
        ?? "Host=127.0.0.1;Port=5432;Username=garvazo;Password=garvazo;Database=postgres";
    private readonly string _db = $"garvazo_conn_{Guid.NewGuid():N}";
    private readonly string _folder = Directory.CreateTempSubdirectory("garvazo-connections").FullName;
    private readonly RecordingBus _bus = new();
    private ConnectionState _state = null!;
    private ConnectionModel _pg = null!;
    private ConnectionModel _sqlite = null!;

    public async Task InitializeAsync()
    {
        await Sql(Server, $"CREATE DATABASE {_db}");
        await Sql(new NpgsqlConnectionStringBuilder(Server) { Database = _db }.ConnectionString, """
            CREATE TABLE orders (id serial PRIMARY KEY, name varchar(50) NOT NULL);
            INSERT INTO orders (name) VALUES ('a'), ('b'), ('c');
            CREATE FUNCTION twice(n int) RETURNS int LANGUAGE sql AS 'SELECT n * 2';
            """);
        await using (var file = new SqliteConnection($"Data Source={_folder}/people.db"))
        {
            await file.OpenAsync();
            await using var command = file.CreateCommand();
            command.CommandText = """
                CREATE TABLE people (id INTEGER PRIMARY KEY, name TEXT);
                CREATE TABLE pets (id INTEGER PRIMARY KEY, owner INTEGER REFERENCES people, nick TEXT UNIQUE);
                INSERT INTO people (name) VALUES ('Ann'), ('Bob'), (NULL);
                """;
            await command.ExecuteNonQueryAsync();
        }

        _state = new ConnectionState(new ConnectionService(_folder));
        _pg = new ConnectionModel { Name = "pg", Type = DatabaseType.Postgres, ConnectionString = Server, SaveCredentials = true };
        _sqlite = new ConnectionModel { Name = "file", Type = DatabaseType.Sqlite, ConnectionString = $"Data Source={_folder}/people.db" };
        await _state.SaveConnectionAsync(_pg);
        await _state.SaveConnectionAsync(_sqlite);
    }

    public async Task DisposeAsync()
    {
        NpgsqlConnection.ClearAllPools();
        SqliteConnection.ClearAllPools();
        await Sql(Server, $"DROP DATABASE IF EXISTS {_db} WITH (FORCE)");
        await Sql(Server, $"DROP DATABASE IF EXISTS {_db}_new WITH (FORCE)");
        Directory.Delete(_folder, true);
    }

    [Fact]
    public async Task PostgresTreeShowsTablesColumnsIndexesAndFunctionsAndSelectTopRuns()
    {
        var database = _pg.Databases.Single(d => d.Name == _db);
        await _state.LoadTablesAsync(_pg, database);
        Assert.Contains(new TableInfo("public", "orders"), database.Tables);
        Assert.Contains(database.Tables, t => t.Schema == "pg_catalog");
        Assert.Contains("pg_catalog", _state.GetProvider(DatabaseType.Postgres).SystemSchemas);

        await _state.LoadColumnsAsync(_pg, database, "public", "orders");
        var columns = database.TableColumns["public.orders"];
        var id = columns[0];
        Assert.True(id is { Name: "id", DataType: "integer", IsNullable: false, IsIdentity: true, IsPrimaryKey: true });
        Assert.StartsWith("nextval(", id.DefaultValue);
        Assert.True(columns[1] is { Name: "name", DataType: "varchar", MaxLength: 50, IsNullable: false, IsPrimaryKey: false });

        await _state.LoadIndexesAsync(_pg, database);
        Assert.Contains(database.Indexes, i => i is { DisplayName: "orders_pkey", IsPrimary: true } && i.Columns.SequenceEqual(["id"]));
        await _state.LoadRoutinesAsync(_pg, database);
        Assert.Contains(new RoutineInfo("twice", "(n integer)", "integer", RoutineKind.Function), database.Routines);

        var script = await _state.GetProvider(DatabaseType.Postgres).Commands.GenerateSelectTopScript(_db, "public", "orders", 1000);
        var result = await _state.ExecuteQueryAsync(new QueryModel { ConnectionId = _pg.Id, DatabaseName = _db, Query = script });
        Assert.Equal(3, result.RowCount);
    }

    [Fact]
    public async Task ExpandingTheTreeLoadsTablesAndColumns()
    {
        await using var ctx = Context();
        var panel = ctx.Render<ConnectionPanel>(p => p.Add(x => x.Connection, _sqlite));

        foreach (var node in new[] { "main", "Tables", "people", "Columns" })
            panel.FindAll(".mud-treeview-item-content").First(e => e.TextContent.Trim().StartsWith(node)).Click();

        panel.WaitForAssertion(() => Assert.Contains("NOT NULL", panel.Markup));
    }

    [Fact]
    public async Task SqliteTreeShowsTablesColumnsAndIndexesAndSelectTopRuns()
    {
        var database = Assert.Single(_sqlite.Databases);
        await _state.LoadTablesAsync(_sqlite, database);
        Assert.Equal(["people", "pets"], database.Tables.Select(t => t.DisplayName));

        await _state.LoadColumnsAsync(_sqlite, database, "", "pets");
        var columns = database.TableColumns["pets"];
        Assert.True(columns[0] is { Name: "id", IsPrimaryKey: true, IsIdentity: true, IsNullable: false });
        Assert.Equal(new ForeignKeyInfo("owner", "people", "id"), columns[1].ForeignKey);
        await _state.LoadIndexesAsync(_sqlite, database);
        Assert.Contains(database.Indexes, i => i.IsUnique && i.Columns.SequenceEqual(["nick"]));

        var script = await _state.GetProvider(DatabaseType.Sqlite).Commands.GenerateSelectTopScript("main", "", "people", 1000);
        var result = await _state.ExecuteQueryAsync(new QueryModel { ConnectionId = _sqlite.Id, DatabaseName = "main", Query = script });
        Assert.Equal(3, result.RowCount);
        Assert.Null(result.Rows[2]["name"]);
    }

    [Fact]
    public async Task CreateDatabaseRefreshesTheTreeAndAnExistingNameGivesTheServerError()
    {
        var name = $"{_db}_new";
        var script = await _state.GetProvider(DatabaseType.Postgres).Commands.GenerateCreateDatabaseScript(name);
        var created = await _state.ExecuteQueryAsync(new QueryModel { ConnectionId = _pg.Id, DatabaseName = name, Query = script });
        Assert.True(created.Success, created.Error);

        await new ConnectionCommandConsumer(_state, _bus).Consume(new DatabaseCreated(_pg, name));
        Assert.Contains(_pg.Databases, d => d.Name == name);
        Assert.Contains(new ExpandDatabase(name), _bus.Published);

        var again = await _state.ExecuteQueryAsync(new QueryModel { ConnectionId = _pg.Id, DatabaseName = name, Query = script });
        Assert.False(again.Success);
        Assert.Contains($"database \"{name}\" already exists", again.Error);
    }

    [Fact]
    public async Task RefreshListsLoadedTablesAgain()
    {
        await _state.LoadTablesAsync(_sqlite, _sqlite.Databases[0]);
        await _state.ExecuteQueryAsync(new QueryModel { ConnectionId = _sqlite.Id, DatabaseName = "main", Query = "CREATE TABLE toys (id INTEGER)" });
        await _state.RefreshDatabaseAsync(_sqlite);
        Assert.Equal(["people", "pets", "toys"], Assert.Single(_sqlite.Databases).Tables.Select(t => t.DisplayName));
    }

    [Fact]
    public async Task RollbackLeavesTheRowAndCommitKeepsTheChange()
    {
        var query = new QueryModel { ConnectionId = _pg.Id, DatabaseName = _db, Query = "UPDATE orders SET name = 'x' WHERE id = 1" };
        var read = new QueryModel { ConnectionId = _pg.Id, DatabaseName = _db, Query = "SELECT name FROM orders WHERE id = 1" };

        await _state.BeginTransactionAsync(query);
        Assert.Equal(1, (await _state.ExecuteQueryAsync(query)).RowCount);
        Assert.Equal(TransactionStatus.RolledBack, (await _state.EndTransactionAsync(query, false)).Status);
        Assert.Equal("a", (await _state.ExecuteQueryAsync(read)).Rows[0]["name"]);

        await _state.BeginTransactionAsync(query);
        await _state.ExecuteQueryAsync(query);
        Assert.Equal(TransactionStatus.Committed, (await _state.EndTransactionAsync(query, true)).Status);
        Assert.Equal("x", (await _state.ExecuteQueryAsync(read)).Rows[0]["name"]);
    }

    [Fact]
    public async Task MonitorPublishesWhenAConnectionGoesDown()
    {
        _sqlite.ConnectionString = $"Data Source={_folder}/missing/people.db";
        using var monitor = new ConnectionHealthMonitor(_state, _bus, TimeSpan.FromMilliseconds(100));
        await monitor.StartAsync();

        for (var i = 0; i < 50 && !_bus.Published.OfType<ConnectionHealthChanged>().Any(); i++)
            await Task.Delay(100);

        var change = Assert.Single(_bus.Published.OfType<ConnectionHealthChanged>());
        Assert.Equal((_sqlite.Id, ConnectionHealthStatus.ConnectionFailed, ConnectionHealthStatus.Healthy),
            (change.ConnectionId, change.NewStatus, change.OldStatus));
        Assert.False(_sqlite.Active);
    }

    [Fact]
    public async Task AnUnreadableDatabaseIsReportedOnItsOwnAndOnlyAnUnreachableServerMarksTheConnectionDown()
    {
        await Sql(Server, $"ALTER DATABASE {_db} ALLOW_CONNECTIONS false");
        NpgsqlConnection.ClearAllPools();
        var database = _pg.Databases.Single(d => d.Name == _db);
        await _state.LoadTablesAsync(_pg, database);
        Assert.Contains("not currently accepting connections", database.Error);
        Assert.True(_pg.Active);

        _sqlite.ConnectionString = $"Data Source={_folder}/missing/people.db";
        await _state.LoadTablesAsync(_sqlite, _sqlite.Databases[0]);
        Assert.False(_sqlite.Active);
    }

    [Fact]
    public async Task DialogsCreateAConnectionStoredWithoutItsPasswordAndDeleteIt()
    {
        await using var ctx = Context();
        var dialogs = ctx.Render<MudDialogProvider>();
        var consumer = new ConnectionCommandConsumer(_state, _bus);
        await consumer.Consume(new PromptCreateConnection());
        await Show(ctx, dialogs);
        string[] values = ["nosave", "", "127.0.0.1", "", "garvazo", "garvazo"];
        for (var i = 0; i < values.Length; i++)
            if (values[i] != "")
                dialogs.FindAll("input.mud-input-root")[i].Change(values[i]);
        dialogs.FindAll("button").Single(b => b.TextContent.Trim() == "Save").Click();
        dialogs.WaitForAssertion(() => Assert.True(_state.Connections.SingleOrDefault(c => c.Name == "nosave")?.Active));

        var stored = await new ConnectionService(_folder).LoadConnectionsAsync();
        Assert.Contains("Password=garvazo", stored.Single(c => c.Name == "pg").ConnectionString);
        Assert.DoesNotContain("Password", stored.Single(c => c.Name == "nosave").ConnectionString);

        await consumer.Consume(new DeleteConnection(stored.Single(c => c.Name == "nosave").Id));
        await Show(ctx, dialogs);
        dialogs.WaitForAssertion(() => Assert.Contains("Are you sure you want to delete \"nosave\"?", dialogs.Markup));
        dialogs.FindAll("button").Single(b => b.TextContent.Trim() == "Delete").Click();
        dialogs.WaitForAssertion(() => Assert.DoesNotContain(_state.Connections, c => c.Name == "nosave"));
    }

    private BunitContext Context()
    {
        var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.AddGarvazoComponents<ConnectionService>().AddMessageBus().AddSingleton(_state);
        return ctx;
    }

    private async Task Show(BunitContext ctx, IRenderedComponent<MudDialogProvider> dialogs)
    {
        var show = _bus.Published.OfType<ShowDialog>().Last();
        await dialogs.InvokeAsync(() => ctx.Services.GetRequiredService<IDialogService>().ShowAsync(show.Dialog, show.Title, show.Parameters!, show.Options!));
    }

    private static async Task Sql(string connectionString, string sql)
    {
        await using var connection = new NpgsqlConnection(connectionString);
        await connection.OpenAsync();
        await using var command = new NpgsqlCommand(sql, connection);
        await command.ExecuteNonQueryAsync();
    }

    private class RecordingBus : IMessageBus
    {
        public ConcurrentQueue<object> Published { get; } = new();

        public Task PublishAsync<TMessage>(TMessage message)
        {
            Published.Enqueue(message!);
            return Task.CompletedTask;
        }

        public void Subscribe<TMessage>(IConsumer<TMessage> consumer) { }

        public void Unsubscribe<TMessage>(IConsumer<TMessage> consumer) { }
    }
}
