/*
 * Code-behind for a confirmation dialog that removes the connection given by ConnectionId from
 * ConnectionState, then closes with an Ok result of true.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Garvazo.Components.Connections;

public partial class DeleteConnectionDialog
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
    
    [Inject] private ConnectionState ConnectionState { get; set; } = null!;

    [Parameter] public Guid ConnectionId { get; set; }
    [Parameter] public string ConnectionName { get; set; } = "";

    private async Task Delete()
    {
        // Removal is awaited first, so the dialog closes only after it finishes; if it throws,
        // Close is never reached.
        await ConnectionState.RemoveConnection(ConnectionId);
        MudDialog.Close(DialogResult.Ok(true));
    }

    private void Cancel()
    {
        MudDialog.Cancel();
    }
}
