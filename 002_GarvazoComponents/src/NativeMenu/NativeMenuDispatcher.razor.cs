/*
 * Forwards native menu clicks to the command dispatcher by reading click ids from the menu service
 * until disposal cancels the token. Each dispatch is awaited before the next read, so clicks are
 * handled one at a time, in order.
 */
using Microsoft.AspNetCore.Components;

namespace Garvazo.Components.NativeMenu;

public partial class NativeMenuDispatcher : ComponentBase, IAsyncDisposable
{
    [Inject] private INativeMenuCommandDispatcher Dispatcher { get; set; } = null!;
    [Inject] private INativeMenuService MenuService { get; set; } = null!;

    private readonly CancellationTokenSource _cts = new();

    protected override async Task OnInitializedAsync()
    {
        try
        {
            await foreach (var id in MenuService.MenuItemClicks.ReadAllAsync(_cts.Token))
            {
                await Dispatcher.HandleMenuItemClickAsync(id);
            }
        }
        catch (OperationCanceledException)
        {
            // Expected on dispose
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Cancelling ends the read loop, which then exits quietly.
        await _cts.CancelAsync();
        _cts.Dispose();
    }
}
