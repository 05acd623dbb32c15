/*
 * Code-behind for a dialog that asks for a database name and, once the form validates and the name
 * is not blank, closes with that name as its Ok result; Cancel closes it with no result.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Garvazo.Components.Connections;

public partial class CreateDatabaseDialog
{
    private MudForm? _form;

    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

    private DatabaseModel Model { get; set; } = new();
    private string? ValidationError { get; set; }

    private void Cancel()
    {
        MudDialog.Cancel();
    }

    private async Task Submit()
    {
        // If the form reference is not bound yet, submitting does nothing.
        if (_form != null)
        {
            await _form.Validate();

            if (_form.IsValid)
            {
                // A whitespace-only name can still pass form validation, so it is rejected here
                // and the dialog stays open showing the error.
                if (string.IsNullOrWhiteSpace(Model.Name))
                {
                    ValidationError = "Database name is required";
                    return;
                }

                MudDialog.Close(DialogResult.Ok(Model.Name));
            }
        }
    }

    private class DatabaseModel
    {
        public string Name { get; set; } = string.Empty;
    }
}
