using System.Threading.Channels;

namespace Garvazo.Components.NativeMenu;

/// <summary>
/// Interface for native OS menu bar management.
/// </summary>
public interface INativeMenuService
{
    /// <summary>
    /// Whether the native menu service is initialized and active.
    /// </summary>
    bool IsActive { get; }

    /// <summary>
    /// Initializes the native menu service with the menu bar instance.
    /// </summary>
    /// <param name="menuBar">The native menu bar instance.</param>
    void Initialize(object menuBar);

    /// <summary>
    /// Enables or disables a menu item.
    /// </summary>
    /// <param name="itemId">The menu item identifier.</param>
    /// <param name="enabled">Whether the item should be enabled.</param>
    void SetItemEnabled(string itemId, bool enabled);

    /// <summary>
    /// Updates the label of a menu item.
    /// </summary>
    /// <param name="itemId">The menu item identifier.</param>
    /// <param name="label">The new label text.</param>
    void SetItemLabel(string itemId, string label);

    /// <summary>
    /// Channel for receiving menu item click events.
    /// </summary>
    ChannelReader<string> MenuItemClicks { get; }

    /// <summary>
    /// Rebuilds the plugin menu tree from the current plugin state.
    /// </summary>
    /// <param name="plugins">The plugin menu data.</param>
    void RebuildPluginMenus(IReadOnlyList<NativePluginMenuData> plugins);
}
