namespace Garvazo.Components.NativeMenu;

/// <summary>
/// Request to show about dialog for a plugin.
/// </summary>
public record ShowAboutPlugin(string PluginId);
