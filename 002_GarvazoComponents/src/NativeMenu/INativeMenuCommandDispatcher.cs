namespace Garvazo.Components.NativeMenu;

/// <summary>
/// Interface for dispatching menu commands.
/// </summary>
public interface INativeMenuCommandDispatcher
{
    /// <summary>
    /// Called when a menu item is clicked by the user.
    /// </summary>
    /// <param name="itemId">The menu item identifier.</param>
    Task HandleMenuItemClickAsync(string itemId);
}
