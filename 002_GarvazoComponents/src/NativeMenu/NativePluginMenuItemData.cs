namespace Garvazo.Components.NativeMenu;

/// <summary>
/// Data for a single menu item in a plugin's top-level native menu.
/// </summary>
public record NativePluginMenuItemData(string ItemId, string Text, bool Disabled);
