using Bunit;
using Garvazo.Components.Connections;
using Garvazo.Components.History;
using Garvazo.Components.NativeMenu;
using Garvazo.Components.Querying;
using Garvazo.Components.Settings;
using Garvazo.Components.Settings.Domains;
using Garvazo.Components.Shared;
using Garvazo.Contracts.Connections;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Mythetech.Framework.Infrastructure.MessageBus;
using Mythetech.Framework.Infrastructure.Plugins;
using Mythetech.Framework.Infrastructure.Settings;

namespace Garvazo.Components.Tests;

public class ShellTests : IAsyncLifetime
{
    private readonly BunitContext _ctx = new();

    public ShellTests()
    {
        _ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        Services.AddGarvazoComponents<NoConnections>();
        Services.AddSingleton<IQuerySaveService, NoSavedQueries>();
        Services.AddMessageBus(typeof(RegistrationExtensions).Assembly);
        Services.AddSingleton<INativeMenuCommandDispatcher, NativeMenuCommandDispatcher>();
    }

    private BunitServiceProvider Services => _ctx.Services;

    private INativeMenuCommandDispatcher Menu => Services.GetRequiredService<INativeMenuCommandDispatcher>();

    private IRenderedComponent<T> Render<T>() where T : Microsoft.AspNetCore.Components.IComponent => _ctx.Render<T>();

    public Task InitializeAsync() => Task.CompletedTask;

    public async Task DisposeAsync() => await _ctx.DisposeAsync();

    [Fact]
    public async Task NewQueryMenuOpensUntitledTab()
    {
        await Menu.HandleMenuItemClickAsync(MenuItemIds.FileNewQuery);

        var queries = Services.GetRequiredService<QueryState>();
        Assert.Equal("Untitled", Assert.Single(queries.Queries).Name);
        Assert.Same(queries.Queries.Single(), queries.Active);
    }

    [Fact]
    public async Task ClearHistoryMenuAsksThenClears()
    {
        var history = Services.GetRequiredService<HistoryState>();
        history.AddQuery(new QueryModel { Name = "q", Query = "SELECT 1" });
        var dialogs = Render<MudDialogProvider>();
        Render<MenuCommandProvider>();

        var click = Menu.HandleMenuItemClickAsync(MenuItemIds.ToolsHistoryClear);
        dialogs.WaitForAssertion(() => Assert.Contains("Are you sure you want to clear all query history?", dialogs.Markup));
        Assert.Single(history.Queries);
        dialogs.FindAll("button").Single(b => b.TextContent.Trim() == "Clear").Click();
        await click;

        Assert.Empty(history.Queries);
    }

    [Fact]
    public async Task ViewHistoryMenuShowsHistoryPanel()
    {
        _ctx.ComponentFactories.AddStub<NativeMenuDispatcher>();
        Services.GetRequiredService<GlobalAppState>().SideBarOpen = false;
        var layout = Render<MainLayout>();

        await layout.InvokeAsync(() => Menu.HandleMenuItemClickAsync(MenuItemIds.ToolsHistoryView));

        layout.WaitForAssertion(() => Assert.Contains("No History", layout.Markup));
    }

    [Fact]
    public async Task ImportedPluginIsKeptInPluginsFolder()
    {
        var dialogs = Render<MudDialogProvider>();
        Render<MenuCommandProvider>();
        var plugins = Services.GetRequiredService<PluginState>();

        foreach (var file in new[] { typeof(MainLayout).Assembly.Location, typeof(ShellTests).Assembly.Location })
        {
            var click = dialogs.InvokeAsync(() => Menu.HandleMenuItemClickAsync(MenuItemIds.ToolsPluginsImport));
            dialogs.WaitForAssertion(() => dialogs.Find("input").Input(file));
            dialogs.FindAll("button").Single(b => b.TextContent.Trim() == "Open").Click();
            await click;
        }

        Assert.Equal([Path.GetFileName(typeof(ShellTests).Assembly.Location)], Directory.GetFiles(plugins.PluginDirectory!).Select(Path.GetFileName));
        Assert.True(Assert.Single(plugins.Plugins).IsEnabled);
    }

    [Fact]
    public async Task ShowSystemTablesSurvivesRestart()
    {
        var changes = 0;
        Services.GetRequiredService<SettingsState>().SettingsChanged += _ => changes++;
        var dialogs = Render<MudDialogProvider>();
        await dialogs.InvokeAsync(() => Services.GetRequiredService<IDialogService>().ShowAsync<SettingsDialog>("Settings"));

        dialogs.Find("input[type=checkbox]").Change(true);

        dialogs.WaitForAssertion(() => Assert.Equal(1, changes));
        Assert.True(new SettingsProvider().GetSettings<BrowserSettings>().ShowSystemTables);
    }

    [Fact]
    public void DarkModeChangeIsAnnouncedOnce()
    {
        var state = new GlobalAppState();
        var seen = new List<bool>();
        state.OnDarkModeChanged += seen.Add;

        state.IsDarkMode = true;
        state.IsDarkMode = true;

        Assert.Equal([true], seen);
    }

    [Fact]
    public async Task SystemColorModeFollowsTheBrowser()
    {
        _ctx.ComponentFactories.AddStub<NativeMenuDispatcher>();
        var state = Services.GetRequiredService<GlobalAppState>();
        var layout = Render<MainLayout>();
        await layout.InvokeAsync(() => state.IsDarkMode = true);

        await layout.InvokeAsync(() => layout.FindComponents<MudMenu>().Single(m => m.Instance.ActivationEvent == MouseEvent.MouseOver).Instance.OpenMenuAsync(EventArgs.Empty));
        await layout.InvokeAsync(() => layout.FindComponent<MudToggleGroup<string>>().Instance.ValueChanged.InvokeAsync("system"));

        Assert.False(state.IsDarkMode);
    }

    [Fact]
    public void InputButtonCancelKeepsTheBoundValue()
    {
        var value = "kept";
        IRenderedComponent<InputButton> input = null!;
        input = _ctx.Render<InputButton>(p => p.Add(b => b.Value, value).Add(b => b.ValueChanged, (string v) => input.Render(q => q.Add(b => b.Value, value = v))));
        input.Find("button").Click();

        input.Find("input").Input("typed");
        input.FindAll("button").First().Click();

        Assert.Equal("kept", value);
    }

    public class TestPlugin : PluginManifest
    {
        public TestPlugin() => Id = "tests";
    }

    private class NoConnections : IConnectionService
    {
        public Task<List<ConnectionModel>> LoadConnectionsAsync() => Task.FromResult(new List<ConnectionModel>());
        public Task SaveConnectionsAsync(IEnumerable<ConnectionModel> connections) => Task.CompletedTask;
    }

    private class NoSavedQueries : IQuerySaveService
    {
        public Task SaveQueryAsync(QueryModel query) => Task.CompletedTask;
        public Task DeleteQueryAsync(QueryModel query) => Task.CompletedTask;
        public Task<IEnumerable<QueryModel>> LoadQueriesAsync() => Task.FromResult(Enumerable.Empty<QueryModel>());
    }
}
