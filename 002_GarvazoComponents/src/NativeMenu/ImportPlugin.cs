namespace Garvazo.Components.NativeMenu;

/// <summary>
/// Request to import a plugin.
/// </summary>
public record ImportPlugin;
