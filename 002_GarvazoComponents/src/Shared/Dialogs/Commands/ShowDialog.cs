using MudBlazor;

namespace Garvazo.Components.Shared.Dialogs.Commands;

/// <summary>
/// Command to show a non-modal dialog.
/// </summary>
/// <param name="Dialog">The type of dialog component to show.</param>
/// <param name="Title">The dialog title.</param>
/// <param name="Options">Optional dialog configuration.</param>
/// <param name="Parameters">Optional parameters to pass to the dialog.</param>
public record ShowDialog(
    Type Dialog,
    string Title,
    DialogOptions? Options = null,
    DialogParameters? Parameters = null);
