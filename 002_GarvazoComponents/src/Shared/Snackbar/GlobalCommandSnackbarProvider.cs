using Garvazo.Components.Shared.Snackbar.Commands;
using Microsoft.AspNetCore.Components;
using Mythetech.Framework.Infrastructure.MessageBus;
using MudBlazor;

namespace Garvazo.Components.Shared.Snackbar;

/// <summary>
/// Shows the notifications published on the bus as snackbars. Renders nothing.
/// </summary>
public class GlobalCommandSnackbarProvider : ComponentConsumer<AddNotification>
{
    [Inject] private ISnackbar Snackbar { get; set; } = null!;

    protected override Task Consume(AddNotification message, CancellationToken cancellationToken)
    {
        Snackbar.AddGarvazoNotification(message.Message, message.Severity);
        return Task.CompletedTask;
    }
}
