using Garvazo.Components.AppContextPanel;
using Garvazo.Components.Connections.Commands;
using Garvazo.Components.Querying;
using Garvazo.Components.Querying.Commands;
using Garvazo.Components.Settings;
using Garvazo.Components.Shared.Dialogs;
using Garvazo.Components.Shared.Dialogs.Commands;
using Mythetech.Framework.Infrastructure.MessageBus;
using MudBlazor;

namespace Garvazo.Components.NativeMenu;

/// <summary>
/// Turns a native menu item id into the bus command it names. Ids with no command are ignored.
/// </summary>
public class NativeMenuCommandDispatcher(IMessageBus bus, QueryState queryState) : INativeMenuCommandDispatcher
{
    public Task HandleMenuItemClickAsync(string itemId)
    {
        var active = queryState.Active;
        switch (itemId)
        {
            case MenuItemIds.GarvazoAbout:
                return bus.PublishAsync(new ShowDialog(typeof(AboutGarvazo), "About", GarvazoDialogs.CreateDefaultOptions(MaxWidth.Small)));
            case MenuItemIds.GarvazoSettings:
                return bus.PublishAsync(new ShowDialog(typeof(SettingsDialog), "Settings", GarvazoDialogs.CreateDefaultOptions(MaxWidth.Large)));
            case MenuItemIds.FileNewConnection:
                return bus.PublishAsync(new PromptCreateConnection());
            case MenuItemIds.FileNewQuery:
                return bus.PublishAsync(new CreateQuery("Untitled"));
            case MenuItemIds.FileSaveQuery:
                return bus.PublishAsync(new SaveQuery(active));
            case MenuItemIds.FileSaveAllQueries:
                return bus.PublishAsync(new SaveAllQueries());
            case MenuItemIds.FileSaveQueryAs:
                return bus.PublishAsync(new SaveQueryAs(active));
            case MenuItemIds.FileExportJson:
                return bus.PublishAsync(new ExportResultsToJson(active?.Result!));
            case MenuItemIds.FileExportCsv:
                return bus.PublishAsync(new ExportResultsToCsv(active?.Result!));
            case MenuItemIds.FileExportExcel:
                return bus.PublishAsync(new ExportResultsToExcel(active?.Result!));
            case MenuItemIds.EditCopyQuery:
                return bus.PublishAsync(new CopyQueryToClipboard(active));
            case MenuItemIds.EditRenameQuery:
                return bus.PublishAsync(new PromptRenameActiveQuery());
            case MenuItemIds.EditFormat:
                return bus.PublishAsync(new FormatQuery(active!));
            case MenuItemIds.EditMode when active?.EditMetadata != null:
                active.EditMetadata.IsEditMode = !active.EditMetadata.IsEditMode;
                queryState.NotifyStateChanged();
                return Task.CompletedTask;
            case MenuItemIds.ToolsHistoryView:
                return bus.PublishAsync(new ViewHistory());
            case MenuItemIds.ToolsHistoryClear:
                return bus.PublishAsync(new ClearHistory());
            case MenuItemIds.ToolsPluginsOpenDir:
                return bus.PublishAsync(new OpenPluginDirectory());
            case MenuItemIds.ToolsPluginsImport:
                return bus.PublishAsync(new ImportPlugin());
            case MenuItemIds.Help:
                return bus.PublishAsync(new ShowHelp());
        }

        // Plugin items are "tools.plugins.{pluginId}.about" and "tools.plugins.{pluginId}.toggle".
        if (itemId.StartsWith(MenuItemIds.ToolsPluginPrefix))
        {
            var rest = itemId[MenuItemIds.ToolsPluginPrefix.Length..];
            if (rest.EndsWith(".about"))
                return bus.PublishAsync(new ShowAboutPlugin(rest[..^".about".Length]));
            if (rest.EndsWith(".toggle"))
                return bus.PublishAsync(new TogglePlugin(rest[..^".toggle".Length]));
        }

        return Task.CompletedTask;
    }
}
