namespace Garvazo.Components.NativeMenu;

/// <summary>
/// Request to clear query history.
/// </summary>
public record ClearHistory;
