using MudBlazor;

namespace Garvazo.Components.Theme;

/// <summary>
/// Garvazo's light and dark palettes.
/// </summary>
public class GarvazoTheme : MudTheme
{
    public GarvazoTheme()
    {
        PaletteLight = new PaletteLight
        {
            Primary = "#3b5bdb",
            Secondary = "#0ca678",
            AppbarBackground = "#3b5bdb"
        };
        PaletteDark = new PaletteDark
        {
            Primary = "#748ffc",
            Secondary = "#38d9a9",
            Background = "#1a1b1e",
            Surface = "#25262b",
            DrawerBackground = "#1f2024"
        };
    }
}
