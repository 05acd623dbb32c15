using MudBlazor;

namespace Garvazo.Components;

/// <summary>
/// App-wide UI state: the colour mode, the side bar and the theme provider that knows the browser's
/// colour preference.
/// </summary>
public class GlobalAppState
{
    private bool _isDarkMode;
    private MudThemeProvider? _themeProvider;

    /// <summary>
    /// Raises OnDarkModeChanged only when the value actually changes.
    /// </summary>
    public bool IsDarkMode
    {
        get => _isDarkMode;
        set
        {
            if (_isDarkMode == value) return;
            _isDarkMode = value;
            OnDarkModeChanged?.Invoke(value);
        }
    }

    public bool SideBarOpen { get; set; } = true;

    public event Action<bool>? OnDarkModeChanged;

    public void ToggleSideBar() => SideBarOpen = !SideBarOpen;

    public void SetThemeProvider(MudThemeProvider? provider) => _themeProvider = provider;

    /// <summary>
    /// Follows the browser's colour preference; does nothing before a theme provider is set.
    /// </summary>
    public async Task SetSystemColorMode()
    {
        if (_themeProvider != null)
        {
            IsDarkMode = await _themeProvider.GetSystemDarkModeAsync();
        }
    }
}
