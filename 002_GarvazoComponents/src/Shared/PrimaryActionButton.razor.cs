using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Garvazo.Components.Shared;

/// <summary>
/// The filled primary button that confirms a dialog.
/// </summary>
public class PrimaryActionButton : ComponentBase
{
    [Parameter] public EventCallback OnClick { get; set; }
    [Parameter] public string Text { get; set; } = "";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Filled);
        builder.AddComponentParameter(2, "Color", Color.Primary);
        builder.AddComponentParameter(3, "Class", "rounded-xl");
        builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnClick.InvokeAsync()));
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(text => text.AddContent(6, Text)));
        builder.CloseComponent();
    }
}
