/*
 * One button that doubles as run and cancel: while IsExecuting is true it shows the stop icon, the
 * cancel CSS class and the label "Cancel"; otherwise it shows the run icon, the run class and
 * Text.
 */
using Garvazo.Components.Theme;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Garvazo.Components.Querying;

public class RunQueryButton : ComponentBase
{
    [Parameter] public EventCallback OnClick { get; set; }
    
    [Parameter] public string Text { get; set; } = "";

    [Parameter] public Size Size { get; set; }
    
    /// <summary>
    /// Applies in both states, so it also blocks cancelling a running query.
    /// </summary>
    [Parameter] public bool Disabled { get; set; }
    
    [Parameter] public bool IsExecuting { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Class", GetButtonClass());
        // The same OnClick fires in both states, so the parent decides from its own state whether
        // a click runs or cancels.
        builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
        builder.AddComponentParameter(3, "StartIcon", GetIcon());
        builder.AddComponentParameter(4, "Disabled", Disabled);
        builder.AddComponentParameter(5, "Size", Size);
        builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(content => content.AddContent(7, GetButtonText())));
        builder.CloseComponent();
    }
    
    private string GetButtonClass()
    {
        return IsExecuting 
            ? "cancel-query-button rounded-xl py-2"
            : "run-query-button rounded-xl py-2";
    }
    
    private string GetIcon()
    {
        return IsExecuting 
            ? GarvazoIcons.Stop 
            : GarvazoIcons.Run;
    }
    
    private string GetButtonText()
    {
        // Text is shown only while no query is executing.
        return IsExecuting ? "Cancel" : Text;
    }
}
