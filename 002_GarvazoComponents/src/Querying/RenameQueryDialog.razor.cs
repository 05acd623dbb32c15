/*
 * Dialog for renaming a query: it opens with the query's current name, requires a non-empty name,
 * and on Rename publishes a RenameQuery message on the bus before closing with an OK result. The
 * query itself is not modified here; the rename is carried only by the published message. Cancel
 * closes with a canceled result and publishes nothing.
 */
using Garvazo.Components.Querying.Commands;
using Garvazo.Components.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Mythetech.Framework.Infrastructure.MessageBus;
using MudBlazor;

namespace Garvazo.Components.Querying;

public class RenameQueryDialog : ComponentBase
{
    /// <summary>
    /// Supplied by the dialog host; Close and Cancel report the result back to whoever opened the
    /// dialog.
    /// </summary>
    [CascadingParameter] IMudDialogInstance MudDialog { get; set; } = null!;
    
    [Parameter] public QueryModel Query { get; set; } = null!;
    
    [Inject] private IMessageBus Bus { get; set; } = null!;
    
    /// <summary>
    /// Both references are set by the reference captures during render, so they are unset until the
    /// first render.
    /// </summary>
    private MudForm _form = null!;
    private MudTextField<string> _input = null!;
    
    private RenameQueryModel Model { get; set; } = new();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddComponentParameter(1, "Class", "garvazo-transparent-dialog");
        builder.AddComponentParameter(2, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudForm>(3);
            content.AddComponentParameter(4, "Model", Model);
            content.AddComponentParameter(5, "ChildContent", (RenderFragment)(form =>
            {
                form.OpenComponent<MudTextField<string>>(6);
                form.AddComponentParameter(7, "Label", "Query Name");
                form.AddComponentParameter(8, "Required", true);
                form.AddComponentParameter(9, "RequiredError", "Name is required");
                // Immediate pushes every keystroke into Model.Name, so Submit sees the current
                // text even if the field never lost focus.
                form.AddComponentParameter(10, "Immediate", true);
                form.AddComponentParameter(11, "AutoFocus", true);
                form.AddComponentParameter(12, "Value", Model.Name);
                form.AddComponentParameter(13, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, value => Model.Name = value));
                form.AddComponentReferenceCapture(14, reference => _input = (MudTextField<string>)reference);
                form.CloseComponent();
            }));
            content.AddComponentReferenceCapture(15, reference => _form = (MudForm)reference);
            content.CloseComponent();
        }));
        builder.AddComponentParameter(16, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(17);
            actions.AddComponentParameter(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            actions.AddComponentParameter(19, "ChildContent", (RenderFragment)(button => button.AddContent(20, "Cancel")));
            actions.CloseComponent();
            actions.OpenComponent<PrimaryActionButton>(22);
            actions.AddComponentParameter(23, "OnClick", EventCallback.Factory.Create(this, Submit));
            actions.AddComponentParameter(24, "Text", "Rename");
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Copies the name once at initialization; later changes to Query.Name don't reach the field.
    /// </summary>
    protected override void OnInitialized()
    {
        Model.Name = Query.Name;
        base.OnInitialized();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Waits 25 ms after the first render and then focuses the field, in addition to
            // AutoFocus; focus is skipped if no field reference was captured.
            await Task.Delay(25);
            
            if (_input != null)
            {
                await _input.FocusAsync();
            }
        }
    }

    /// <summary>
    /// Validation runs first; an empty name leaves the dialog open showing "Name is required". The
    /// dialog closes only after PublishAsync completes, so an exception from publishing leaves it
    /// open.
    /// </summary>
    private async Task Submit()
    {
        if (_form != null)
        {
            await _form.Validate();

            if (_form.IsValid)
            {
                await Bus.PublishAsync(new RenameQuery(Query, Model.Name));
                MudDialog.Close(DialogResult.Ok(true));
            }
        }
    }

    private void Cancel() => MudDialog.Cancel();

    private class RenameQueryModel
    {
        /// <summary>
        /// Starts empty but is overwritten with the query's name in OnInitialized.
        /// </summary>
        public string Name { get; set; } = "";
    }
}
