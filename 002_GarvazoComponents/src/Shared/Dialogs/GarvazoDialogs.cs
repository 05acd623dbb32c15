using MudBlazor;

namespace Garvazo.Components.Shared.Dialogs;

public static class GarvazoDialogs
{
    /// <summary>
    /// The options Garvazo's dialogs share: full width up to <paramref name="maxWidth"/>, closed by
    /// Escape.
    /// </summary>
    public static DialogOptions CreateDefaultOptions(MaxWidth maxWidth = MaxWidth.Medium) => new()
    {
        MaxWidth = maxWidth,
        FullWidth = true,
        CloseOnEscapeKey = true,
        BackgroundClass = "garvazo-dialog"
    };
}
