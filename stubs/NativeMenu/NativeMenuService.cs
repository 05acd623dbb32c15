// Stand-in for the desktop host's OS menu bar: a browser has none, so the start program's /menu/{id} endpoint clicks its items.
using System.Threading.Channels;
using Garvazo.Components.NativeMenu;

namespace Garvazo.App;

/// <summary>
/// Queues clicked item ids for the menu dispatcher and records what the program sets on the menu.
/// </summary>
public class NativeMenuService : INativeMenuService
{
    private readonly Channel<string> _clicks = Channel.CreateUnbounded<string>();

    public bool IsActive { get; private set; }

    public object? MenuBar { get; private set; }

    public Dictionary<string, bool> EnabledItems { get; } = new();

    public Dictionary<string, string> Labels { get; } = new();

    public IReadOnlyList<NativePluginMenuData> PluginMenus { get; private set; } = [];

    public ChannelReader<string> MenuItemClicks => _clicks.Reader;

    public void Initialize(object menuBar)
    {
        MenuBar = menuBar;
        IsActive = true;
    }

    public void SetItemEnabled(string itemId, bool enabled) => EnabledItems[itemId] = enabled;

    public void SetItemLabel(string itemId, string label) => Labels[itemId] = label;

    public void RebuildPluginMenus(IReadOnlyList<NativePluginMenuData> plugins) => PluginMenus = plugins;

    /// <summary>
    /// Delivers a click on the item, as the OS menu bar would.
    /// </summary>
    public void Click(string itemId) => _clicks.Writer.TryWrite(itemId);
}
