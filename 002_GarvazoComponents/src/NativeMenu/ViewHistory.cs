namespace Garvazo.Components.NativeMenu;

/// <summary>
/// Request to show the drawer's History panel.
/// </summary>
public record ViewHistory;
