using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Garvazo.Components.Shared.Dialogs;

/// <summary>
/// The JSON viewer in a dialog, starting in the view mode the panel had.
/// </summary>
public class JsonDetailDialog : ComponentBase
{
    [CascadingParameter] IMudDialogInstance MudDialog { get; set; } = null!;

    [Parameter] public string ViewMode { get; set; } = "pretty";

    [Parameter] public string Json { get; set; } = "";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddComponentParameter(1, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenElement(2, "div");
            content.AddAttribute(3, "class", "json-detail-dialog");
            content.OpenComponent<JsonViewer>(4);
            content.AddComponentParameter(5, "Json", Json);
            content.AddComponentParameter(6, "ViewMode", ViewMode);
            content.AddComponentParameter(7, "ShowExpandButton", false);
            content.AddComponentParameter(8, "ViewModeChanged", EventCallback.Factory.Create<string>(this, mode => ViewMode = mode));
            content.CloseComponent();
            content.CloseElement();
        }));
        builder.AddComponentParameter(9, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(10);
            actions.AddComponentParameter(11, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog.Close()));
            actions.AddComponentParameter(12, "ChildContent", (RenderFragment)(button => button.AddContent(13, "Close")));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
