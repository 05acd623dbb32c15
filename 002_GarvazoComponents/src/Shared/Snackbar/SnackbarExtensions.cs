using MudBlazor;

namespace Garvazo.Components.Shared.Snackbar;

public static class SnackbarExtensions
{
    public static void AddGarvazoNotification(this ISnackbar snackbar, string message, Severity severity)
    {
        snackbar.Add(message, severity);
    }
}
