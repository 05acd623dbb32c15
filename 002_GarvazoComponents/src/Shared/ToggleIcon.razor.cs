using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Garvazo.Components.Shared;

/// <summary>
/// An item of a string MudToggleGroup shown as an icon with its text as a tooltip.
/// </summary>
public class ToggleIcon : ComponentBase
{
    [Parameter] public string Value { get; set; } = "";
    [Parameter] public string Icon { get; set; } = "";
    [Parameter] public string Text { get; set; } = "";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudToggleItem<string>>(0);
        builder.AddComponentParameter(1, "Value", Value);
        builder.AddAttribute(2, "ChildContent", (RenderFragment<bool>)(_ => item =>
        {
            item.OpenComponent<TooltipIcon>(3);
            item.AddComponentParameter(4, "Text", Text);
            item.AddComponentParameter(5, "Icon", Icon);
            item.AddComponentParameter(6, "Size", Size.Small);
            item.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
