using Microsoft.AspNetCore.Components;
using Mythetech.Framework.Infrastructure.MessageBus;
using MudBlazor;

namespace Garvazo.Components.Infrastructure;

/// <summary>
/// Handles JS API operation commands sent via the message bus.
/// </summary>
public partial class JsApiCommandProvider : ComponentConsumer<Commands.CopyToClipboard>
{
    [Inject] private IJsApiService JsApiService { get; set; } = null!;

    /// <summary>
    /// The cancellation token is not passed on, so a copy already started runs to completion.
    /// </summary>
    protected override async Task Consume(
        Commands.CopyToClipboard message,
        CancellationToken cancellationToken)
    {
        // The text goes to the clipboard exactly as carried by the message.
        await JsApiService.CopyToClipboardAsync(message.Text);
    }
}
