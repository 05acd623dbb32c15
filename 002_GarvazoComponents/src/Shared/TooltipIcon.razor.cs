using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Garvazo.Components.Shared;

/// <summary>
/// An icon that shows its text as a tooltip.
/// </summary>
public class TooltipIcon : ComponentBase
{
    [Parameter] public string Text { get; set; } = "";
    [Parameter] public string Icon { get; set; } = "";
    [Parameter] public Color Color { get; set; } = Color.Default;
    [Parameter] public Size Size { get; set; } = Size.Medium;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTooltip>(0);
        builder.AddComponentParameter(1, "Text", Text);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(tooltip =>
        {
            tooltip.OpenComponent<MudIcon>(3);
            tooltip.AddComponentParameter(4, "Icon", Icon);
            tooltip.AddComponentParameter(5, "Color", Color);
            tooltip.AddComponentParameter(6, "Size", Size);
            tooltip.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
