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
            content.OpenComponent<JsonViewer>(2);
            content.AddComponentParameter(3, "Json", Json);
            content.AddComponentParameter(4, "ViewMode", ViewMode);
            content.AddComponentParameter(5, "ShowExpandButton", false);
            content.AddComponentParameter(6, "ViewModeChanged", EventCallback.Factory.Create<string>(this, mode => ViewMode = mode));
            content.CloseComponent();
        }));
        builder.AddComponentParameter(7, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(8);
            actions.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog.Close()));
            actions.AddComponentParameter(10, "ChildContent", (RenderFragment)(button => button.AddContent(11, "Close")));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
