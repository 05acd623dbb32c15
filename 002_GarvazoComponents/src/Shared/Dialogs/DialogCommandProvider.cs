using Garvazo.Components.Shared.Dialogs.Commands;
using Microsoft.AspNetCore.Components;
using Mythetech.Framework.Infrastructure.MessageBus;
using MudBlazor;

namespace Garvazo.Components.Shared.Dialogs;

/// <summary>
/// Shows the dialogs that classes without a dialog service ask for over the bus. Renders nothing.
/// </summary>
public class DialogCommandProvider : ComponentBase, IDisposable,
    IConsumer<ShowDialog>,
    IConsumer<ShowHelp>
{
    [Inject] private IMessageBus Bus { get; set; } = null!;
    [Inject] private IDialogService DialogService { get; set; } = null!;

    protected override void OnInitialized()
    {
        Bus.Subscribe<ShowDialog>(this);
        Bus.Subscribe<ShowHelp>(this);
    }

    /// <summary>
    /// Returns once the dialog is shown, not when it closes.
    /// </summary>
    public Task Consume(ShowDialog message) =>
        InvokeAsync(() => DialogService.ShowAsync(
            message.Dialog,
            message.Title,
            message.Parameters ?? new DialogParameters(),
            message.Options ?? GarvazoDialogs.CreateDefaultOptions()));

    public Task Consume(ShowHelp message) =>
        InvokeAsync(() => DialogService.ShowMessageBoxAsync(
            "Help",
            "Ctrl+Enter runs the active query, Ctrl+T opens a new query tab and Ctrl+N adds a connection. " +
            "Right-click a tab or a result cell for more actions.",
            yesText: "OK"));

    public void Dispose()
    {
        Bus.Unsubscribe<ShowDialog>(this);
        Bus.Unsubscribe<ShowHelp>(this);
    }
}
