namespace Garvazo.Components.NativeMenu;

/// <summary>
/// Data for a plugin's top-level native menu.
/// </summary>
public record NativePluginMenuData(
    string PluginId,
    string PluginName,
    bool IsEnabled,
    IReadOnlyList<NativePluginMenuItemData> Items);
