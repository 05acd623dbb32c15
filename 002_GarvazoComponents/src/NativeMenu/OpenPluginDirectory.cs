namespace Garvazo.Components.NativeMenu;

/// <summary>
/// Request to open the plugins directory.
/// </summary>
public record OpenPluginDirectory;
