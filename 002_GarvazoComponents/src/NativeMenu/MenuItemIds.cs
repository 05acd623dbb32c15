/*
 * Holds constant string ids for native menu items, mostly written as dotted lowercase paths that
 * begin with the menu's section, plus a shared prefix for plugin entries.
 */
namespace Garvazo.Components.NativeMenu;

/// <summary>
/// Well-known menu item IDs for native menu actions.
/// </summary>
public static class MenuItemIds
{
    // Garvazo native menu items
    public const string GarvazoAbout = "garvazo.about";
    public const string GarvazoSettings = "garvazo.settings";

    // File menu items
    public const string FileNewConnection = "file.new.connection";
    public const string FileNewQuery = "file.new.query";
    public const string FileSaveQuery = "file.save.query";
    public const string FileSaveAllQueries = "file.save.allqueries";
    public const string FileSaveQueryAs = "file.save.queryas";
    public const string FileExportJson = "file.export.json";
    public const string FileExportCsv = "file.export.csv";
    public const string FileExportExcel = "file.export.excel";
    /// <summary>
    /// These three ids begin with "edit." even though they sit under the file menu group.
    /// </summary>
    public const string EditCopyQuery = "edit.copy";
    public const string EditRenameQuery = "edit.rename";
    public const string EditFormat = "edit.format";
    /// <summary>Toggle edit mode for query results.</summary>
    public const string EditMode = "edit.mode";

    // Tools menu items
    public const string ToolsHistoryView = "tools.history.view";
    /// <summary>
    /// Ids in this group share the "tools." start, and the plugin ones share "tools.plugins.".
    /// </summary>
    public const string ToolsHistoryClear = "tools.history.clear";
    public const string ToolsSecrets = "tools.secrets";
    public const string ToolsPluginsView = "tools.plugins.view";
    public const string ToolsPluginsOpenDir = "tools.plugins.opendir";
    public const string ToolsPluginsImport = "tools.plugins.import";
    /// <summary>
    /// The four fixed plugin ids above also begin with ToolsPluginPrefix, so a prefix match alone
    /// does not single out plugin entries.
    /// </summary>
    public const string ToolsPluginsImportUrl = "tools.plugins.importurl";

    /// <summary>
    /// Unlike the other ids, this value has no dotted section.
    /// </summary>
    public const string Help = "help";

    // Plugin menu prefix
    public const string ToolsPluginPrefix = "tools.plugins.";
}
