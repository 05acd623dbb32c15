using Garvazo.Components.Connections;
using Garvazo.Components.Connections.Commands;
using Garvazo.Components.ForeignKeys;
using Garvazo.Components.Querying;
using Garvazo.Components.Querying.Commands;
using Garvazo.Components.Querying.Editing;
using Bunit;
using Garvazo.Components.Shared;
using Garvazo.Components.Shared.Snackbar.Commands;
using Garvazo.Contracts.Connections;
using Garvazo.Contracts.Database;
using Garvazo.Contracts.Extensions;
using Garvazo.Contracts.Queries;
using Garvazo.Contracts.Queries.Editing;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using MudBlazor.Services;
using Mythetech.Framework.Infrastructure.MessageBus;
using Npgsql;
using System.Text.Json.Nodes;

namespace Garvazo.Components.Tests;

public class EditingTests : IAsyncLifetime, IConsumer<AddNotification>
{
    private static readonly string Server = Environment.GetEnvironmentVariable("GARVAZO_TEST_PG")
        ?? "Host=127.0.0.1;Port=5432;Username=garvazo;Password=garvazo;Database=postgres";
    private readonly string _db = $"garvazo_edit_{Guid.NewGuid():N}";
    private readonly List<string> _notifications = new();
    private ServiceProvider _services = null!;
    private ConnectionModel _connection = null!;

    private ConnectionState Connections => _services.GetRequiredService<ConnectionState>();
    private QueryState Queries => _services.GetRequiredService<QueryState>();
    private IMessageBus Bus => _services.GetRequiredService<IMessageBus>();

    public async Task InitializeAsync()
    {
        await Sql(Server, $"CREATE DATABASE {_db}");
        await Sql(DbString, """
            CREATE TABLE customers (id serial PRIMARY KEY, name text);
            CREATE TABLE orders (id serial PRIMARY KEY, name text, customer_id int REFERENCES customers(id));
            INSERT INTO customers (id, name) VALUES (7, 'Ann'), (8, 'Bob');
            INSERT INTO orders (name, customer_id) VALUES ('a', 7), ('b', 7), ('c', NULL);
            """);

        _services = new ServiceCollection()
            .AddSingleton<IConnectionService, MemoryConnections>()
            .AddSingleton<IQuerySaveService, MemoryQueries>()
            .AddSingleton<ConnectionState>()
            .AddSingleton<QueryState>()
            .AddMessageBus(typeof(EditState).Assembly)
            .BuildServiceProvider();
        Bus.Subscribe<AddNotification>(this);
        _connection = new ConnectionModel { Name = "pg", Type = DatabaseType.Postgres, ConnectionString = Server, SaveCredentials = true };
        await Connections.SaveConnectionAsync(_connection);
    }

    public async Task DisposeAsync()
    {
        await _services.DisposeAsync();
        NpgsqlConnection.ClearAllPools();
        await Sql(Server, $"DROP DATABASE IF EXISTS {_db} WITH (FORCE)");
    }

    Task IConsumer<AddNotification>.Consume(AddNotification message)
    {
        _notifications.Add(message.Message);
        return Task.CompletedTask;
    }

    [Fact]
    public async Task EditDataUpdatesAndDeletesRows()
    {
        await Bus.PublishAsync(new OpenTableEditor(_connection.Id, _db, "public", "orders"));
        var query = Queries.Active!;
        Assert.True(query.EditMetadata!.IsEditMode);
        Assert.Contains(query.EditMetadata.ColumnMetadata, c => c.Name == "id" && c.IsPrimaryKey);
        Assert.Contains(query.EditMetadata.ColumnMetadata, c => c.Name == "customer_id" && c.IsForeignKey);

        var rows = query.Result!.Rows;
        var edit = new EditState { IsEditMode = true };
        edit.UpdateCell(0, "name", "O'Brien", rows[0]);
        edit.DeleteRow(2, rows[2]);
        Assert.Equal((1, 1), (edit.UpdatedRowCount, edit.DeletedRowCount));

        var editable = EditableQueryResult.FromQueryResult(query.Result, "orders", "public", _db, query.ConnectionId, query.EditMetadata.ColumnMetadata);
        await Bus.PublishAsync(new ApplyPendingChanges(edit, editable));

        Assert.Empty(_notifications);
        Assert.False(edit.HasChanges);
        Assert.Equal(["O'Brien", "b"], Queries.Active!.Result!.Rows.OrderBy(r => r["id"]).Select(r => r["name"]));
    }

    [Fact]
    public async Task ChangeWithoutPrimaryKeyIsReportedAndKept()
    {
        await Bus.PublishAsync(new OpenTableEditor(_connection.Id, _db, "public", "orders"));
        var query = Queries.Active!;
        var edit = new EditState { IsEditMode = true };
        edit.DeleteRow(0, query.Result!.Rows[0]);

        await Bus.PublishAsync(new ApplyPendingChanges(edit, EditableQueryResult.FromQueryResult(query.Result, "orders", "public", _db, query.ConnectionId, [])));

        Assert.Single(_notifications);
        Assert.True(edit.IsRowDeleted(0));
        Assert.Equal(3, (await Connections.ExecuteQueryAsync(query)).RowCount);
    }

    [Fact]
    public void EditStateDropsEditsThatReturnToTheLoadedValue()
    {
        var row = new Dictionary<string, object> { ["id"] = 1, ["qty"] = 5, ["name"] = "a" };
        var edit = new EditState();

        edit.UpdateCell(0, "qty", "6", row);
        edit.UpdateCell(0, "name", "b", row);
        edit.UpdateCell(0, "qty", "5", row);
        Assert.False(edit.IsCellModified(0, "qty"));
        Assert.True(edit.IsCellModified(0, "name"));

        edit.DeleteRow(0, row);
        edit.UndeleteRow(0);
        Assert.Equal("b", edit.GetEffectiveValue(0, "name", row));
        Assert.Equal(1, edit.UpdatedRowCount);

        edit.UpdateCell(0, "name", "a", row);
        Assert.False(edit.HasChanges);

        edit.DeleteRow(1, row);
        edit.UndeleteRow(1);
        Assert.False(edit.HasChanges);
    }

    [Fact]
    public async Task ForeignKeyFetchFindsTheReferencedRow()
    {
        var service = new ForeignKeyService(Connections);

        var row = await service.FetchReferencedRowAsync(_connection.Id, _db, "public.customers", "id", 7);
        Assert.Equal("Ann", row!["name"]);
        Assert.NotNull(await service.FetchReferencedRowAsync(_connection.Id, _db, "public.customers", "id", "7"));
        Assert.Null(await service.FetchReferencedRowAsync(_connection.Id, _db, "public.customers", "id", 99));
    }

    [Fact]
    public async Task ForeignKeyPanelShowsTheRowOfEachValueClicked()
    {
        await using var context = new BunitContext();
        context.Services.AddMudServices().AddGarvazoComponents<MemoryConnections>().AddSingleton(Connections).AddSingleton(Bus);
        context.JSInterop.Mode = JSRuntimeMode.Loose;
        context.Render<MudPopoverProvider>();
        var panel = context.Render<RequestContextPanel.RequestContextPanel>();

        foreach (var (value, shown) in new (object, string)[] { (7, "name: Ann"), (8, "name: Bob"), (99, "No row found") })
        {
            var detail = new RequestContextPanel.ForeignKeyDetail("q", "customer_id", "public.customers", "id", value, _connection.Id, _db);
            await panel.InvokeAsync(() => panel.Instance.OpenForeignKeyDetailView(detail));
            panel.WaitForAssertion(() => Assert.Contains(shown, panel.Markup));
        }

        List<ForeignKeyInfo> keys = [new("customer_id", "public.customers", "id"), new("order_id", "public.orders", "id")];
        await panel.InvokeAsync(() => panel.Instance.OpenForeignKeyDetailView(new RequestContextPanel.ForeignKeyDetail("q", "customer_id", "public.customers", "id", 1, _connection.Id, _db), keys));
        panel.WaitForAssertion(() => Assert.Contains("No row found in public.customers where id = 1", panel.Markup));
        await panel.InvokeAsync(() => panel.FindComponent<MudSelect<string>>().Instance.ValueChanged.InvokeAsync("order_id"));
        panel.WaitForAssertion(() => Assert.Contains("name: a", panel.Markup), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task RollbackUndoesAndCommitKeepsAnUpdate()
    {
        var query = Queries.AddQuery("tx");
        query.ConnectionId = _connection.Id;
        query.DatabaseName = _db;

        foreach (var commit in new[] { false, true })
        {
            await Bus.PublishAsync(new StartTransaction(query));
            Assert.NotNull(query.Transaction);
            query.Query = $"UPDATE orders SET name = '{commit}' WHERE id = 1";
            Assert.True((await Connections.ExecuteQueryAsync(query)).Success);
            if (commit)
                await Bus.PublishAsync(new CommitTransaction(query));
            else
                await Bus.PublishAsync(new RollbackTransaction(query));
            Assert.Null(query.Transaction);

            query.Query = "SELECT name FROM orders WHERE id = 1";
            Assert.Equal(commit ? "True" : "a", (await Connections.ExecuteQueryAsync(query)).Rows[0]["name"]);
        }
        Assert.Empty(_notifications);
    }

    [Fact]
    public void ParseNestedJsonExpandsJsonHeldInStrings()
    {
        var parsed = JsonNode.Parse("""{"meta":"{\"tags\":[\"a\",\"b\"]}","name":"{not json"}""".ParseNestedJson())!;

        Assert.Equal("b", (string?)parsed["meta"]!["tags"]![1]);
        Assert.Equal("{not json", (string?)parsed["name"]);
    }

    [Fact]
    public async Task JsonViewerShowsACellAsATree()
    {
        await using var context = new BunitContext();
        context.Services.AddMudServices();
        context.JSInterop.Mode = JSRuntimeMode.Loose;
        context.Render<MudPopoverProvider>();

        var viewer = context.Render<JsonViewer>(p => p.Add(v => v.Json, """{"name":"Ann","meta":{},"tags":["a","b"],"at":1700000000123}"""));

        Assert.Contains("name: Ann", viewer.Markup);
        Assert.Contains("at: 1700000000123", viewer.Markup);
        Assert.Contains("meta: Object Empty", viewer.Markup);
        Assert.Equal(2, viewer.FindAll(".mud-treeview-item-content").Count(e => e.TextContent.Contains("tags: Array 2")));
    }

    [Fact]
    public async Task JsonViewerFormattedModeSurvivesModeSwitchesAndInvalidJson()
    {
        await using var context = new BunitContext();
        context.Services.AddMudServices();
        context.JSInterop.Mode = JSRuntimeMode.Loose;
        context.JSInterop.Setup<bool>("eval", _ => true).SetResult(true);
        context.JSInterop.Setup<string>("blazorMonaco.editor.getValue", _ => true).SetResult("stale");
        context.Render<MudPopoverProvider>();
        var viewer = context.Render<JsonViewer>(p => p.Add(v => v.Json, "{not json").Add(v => v.ViewMode, "formatted"));
        var modes = viewer.FindComponent<MudToggleGroup<string>>();

        viewer.WaitForAssertion(() => Assert.Contains(SetValues(context), a => Equals(a[1], "{not json")));
        var first = SetValues(context).Single()[0];
        await viewer.InvokeAsync(() => modes.Instance.ValueChanged.InvokeAsync("raw"));
        viewer.Find("button").Click();
        Assert.Contains(context.JSInterop.Invocations, i => i.Identifier.Contains("copyToClipboard") && Equals(i.Arguments[0], "{not json"));
        await viewer.InvokeAsync(() => modes.Instance.ValueChanged.InvokeAsync("formatted"));

        viewer.WaitForAssertion(() => Assert.Equal(2, SetValues(context).Count));
        Assert.NotEqual(first, SetValues(context)[1][0]);
    }

    private static List<IReadOnlyList<object?>> SetValues(BunitContext context) =>
        context.JSInterop.Invocations.Where(i => i.Identifier == "blazorMonaco.editor.setValue").Select(i => i.Arguments).ToList();

    [Fact]
    public async Task ResultTableFollowsAnEditStateSuppliedLater()
    {
        await using var context = new BunitContext();
        context.Services.AddMudServices().AddSingleton(Bus);
        context.JSInterop.Mode = JSRuntimeMode.Loose;
        context.Render<MudPopoverProvider>();
        var row = new Dictionary<string, object> { ["name"] = "before" };
        var result = new QueryResult { Columns = ["name"], Rows = [row], RowCount = 1, Success = true };
        var table = context.Render<QueryResultTable>(p => p.Add(t => t.Result, result).Add(t => t.QueryName, "q"));
        var edit = new EditState();

        table.Render(p => p.Add(t => t.EditState, edit));
        await table.InvokeAsync(() => edit.UpdateCell(0, "name", "after", row));

        table.WaitForAssertion(() => Assert.Contains("after", table.Markup));
    }

    private string DbString => new NpgsqlConnectionStringBuilder(Server) { Database = _db }.ConnectionString;

    private static async Task Sql(string connectionString, string sql)
    {
        await using var connection = new NpgsqlConnection(connectionString);
        await connection.OpenAsync();
        await using var command = new NpgsqlCommand(sql, connection);
        await command.ExecuteNonQueryAsync();
    }

    private class MemoryConnections : IConnectionService
    {
        public Task<List<ConnectionModel>> LoadConnectionsAsync() => Task.FromResult(new List<ConnectionModel>());
        public Task SaveConnectionsAsync(IEnumerable<ConnectionModel> connections) => Task.CompletedTask;
    }

    private class MemoryQueries : IQuerySaveService
    {
        public Task SaveQueryAsync(QueryModel query) => Task.CompletedTask;
        public Task DeleteQueryAsync(QueryModel query) => Task.CompletedTask;
        public Task<IEnumerable<QueryModel>> LoadQueriesAsync() => Task.FromResult(Enumerable.Empty<QueryModel>());
    }
}
