namespace Garvazo.Components.Settings;

/// <summary>
/// App-wide settings state; SettingsChanged tells the layout to re-render after a setting is saved.
/// </summary>
public class SettingsState
{
    public event Action<SettingsState>? SettingsChanged;

    /// <summary>
    /// Whether plugins are active; the layout copies it into the plugin state on start.
    /// </summary>
    public bool PluginsActive { get; set; } = true;

    public void NotifySettingsChanged() => SettingsChanged?.Invoke(this);
}
