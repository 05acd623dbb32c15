/*
 * A component that subscribes itself to five menu commands on the message bus when initialized and
 * removes those subscriptions in Dispose, so commands are handled only while it is alive. Each
 * Consume overload handles one command: clearing query history after confirmation, revealing the
 * plugin folder, loading plugin DLLs picked in a file dialog, showing a plugin's about dialog, or
 * flipping a plugin's enabled state. The about and toggle commands find their plugin by manifest
 * id in the loaded plugin list.
 */
using Garvazo.Components.History;
using Microsoft.AspNetCore.Components;
using Mythetech.Framework.Infrastructure.Files;
using Mythetech.Framework.Infrastructure.MessageBus;
using Mythetech.Framework.Infrastructure.Plugins;
using Mythetech.Framework.Infrastructure.Plugins.Components;
using MudBlazor;

namespace Garvazo.Components.NativeMenu;

public partial class MenuCommandProvider : ComponentBase, IDisposable,
    IConsumer<ClearHistory>,
    IConsumer<OpenPluginDirectory>,
    IConsumer<ImportPlugin>,
    IConsumer<ShowAboutPlugin>,
    IConsumer<TogglePlugin>
{
    [Inject] private IMessageBus Bus { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IDialogService DialogService { get; set; } = null!;
    [Inject] private HistoryState HistoryState { get; set; } = null!;
    [Inject] private PluginState Plugins { get; set; } = null!;
    [Inject] private PluginLoader PluginLoader { get; set; } = null!;
    [Inject] private IShowFileService ShowFileService { get; set; } = null!;
    [Inject] private IFileOpenService FileOpenService { get; set; } = null!;

    /// <summary>
    /// Dispose must remove these same five subscriptions, so adding a command means adding an
    /// IConsumer entry, a Subscribe here and an Unsubscribe there.
    /// </summary>
    protected override void OnInitialized()
    {
        Bus.Subscribe<ClearHistory>(this);
        Bus.Subscribe<OpenPluginDirectory>(this);
        Bus.Subscribe<ImportPlugin>(this);
        Bus.Subscribe<ShowAboutPlugin>(this);
        Bus.Subscribe<TogglePlugin>(this);
    }

    public async Task Consume(ClearHistory message)
    {
        // Dialog and snackbar work goes through InvokeAsync so it runs on the component's render
        // context, since a bus message may arrive from another thread.
        await InvokeAsync(async () =>
        {
            var confirmed = await DialogService.ShowMessageBoxAsync(
                "Clear History",
                "Are you sure you want to clear all query history?",
                yesText: "Clear",
                cancelText: "Cancel");

            // The result is a nullable bool, so only an explicit true clears; Cancel or dismissing
            // the box leaves history unchanged.
            if (confirmed == true)
            {
                HistoryState.ClearHistory();
                Snackbar.Add("History cleared", Severity.Success);
            }
        });
    }

    public async Task Consume(OpenPluginDirectory message)
    {
        // With no plugin directory set, the command does nothing and shows no message.
        if (!string.IsNullOrEmpty(Plugins.PluginDirectory))
        {
            await ShowFileService.ShowFolderAsync(Plugins.PluginDirectory);
        }
    }

    public async Task Consume(ImportPlugin message)
    {
        var fileFilters = new[]
        {
            new FileFilter("Plugin DLLs", new[] { "*.dll" })
        };

        var paths = await FileOpenService.OpenFileAsync(
            "Select Plugin DLL",
            null,
            false,
            fileFilters);

        // A cancelled file dialog yields no paths and ends the command here.
        if (paths.Length == 0)
            return;

        foreach (var path in paths)
        {
            // A path that LoadPlugin returns null for is skipped without feedback, and the
            // remaining paths are still tried.
            var plugin = PluginLoader.LoadPlugin(path);
            if (plugin != null)
            {
                await Plugins.RegisterPluginAsync(plugin);
            }
        }
    }

    public async Task Consume(ShowAboutPlugin message)
    {
        // If no plugin's manifest id matches, the command is ignored.
        var plugin = Plugins.Plugins.FirstOrDefault(p => p.Manifest?.Id == message.PluginId);
        if (plugin == null)
            return;

        await InvokeAsync(async () =>
        {
            var options = new DialogOptions
            {
                MaxWidth = MaxWidth.Medium,
                FullWidth = true,
                CloseOnEscapeKey = true,
                BackgroundClass = "garvazo-dialog"
            };
            var parameters = new DialogParameters
            {
                { "Plugin", plugin }
            };
            await DialogService.ShowAsync<AboutPluginDialog>(
                $"About {plugin.Manifest?.Name}", parameters, options);
        });
    }

    public async Task Consume(TogglePlugin message)
    {
        var plugin = Plugins.Plugins.FirstOrDefault(p => p.Manifest?.Id == message.PluginId);
        if (plugin == null)
            return;

        // For example, an enabled plugin is disabled, and a disabled one is enabled.
        if (plugin.IsEnabled)
        {
            await Plugins.DisablePluginAsync(message.PluginId);
        }
        else
        {
            await Plugins.EnablePluginAsync(message.PluginId);
        }
    }

    public void Dispose()
    {
        Bus.Unsubscribe<ClearHistory>(this);
        Bus.Unsubscribe<OpenPluginDirectory>(this);
        Bus.Unsubscribe<ImportPlugin>(this);
        Bus.Unsubscribe<ShowAboutPlugin>(this);
        Bus.Unsubscribe<TogglePlugin>(this);
    }
}
