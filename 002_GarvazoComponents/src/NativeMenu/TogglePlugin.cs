namespace Garvazo.Components.NativeMenu;

/// <summary>
/// Request to toggle a plugin's enabled state.
/// </summary>
public record TogglePlugin(string PluginId);
