/*
 * Renders a row of ColorDot components, one for each fixed palette color, and marks as active the
 * one equal to the Query's EmphasisColor. Clicking a dot raises OnEmphasisColorPicked with that
 * color string, and the parent decides what to do with it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Garvazo.Components.Querying;

/// <summary>
/// Color picker component for selecting query emphasis colors.
/// </summary>
public class QueryColorEmphasisPicker : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Row", true);
        builder.AddComponentParameter(2, "Spacing", 1);
        builder.AddComponentParameter(3, "Class", "pa-2");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(content =>
        {
            foreach (var color in Colors)
            {
                content.OpenComponent<ColorDot>(5);
                content.AddComponentParameter(6, "Color", color);
                // A null Query or a null EmphasisColor makes the comparison false, so no dot is
                // active.
                content.AddComponentParameter(7, "Active", Query?.EmphasisColor?.Equals(color) == true);
                // Each iteration's color is captured in its own closure, so every dot reports its
                // own value.
                content.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create(this, async () => await OnEmphasisColorPicked.InvokeAsync(color)));
                content.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    [Parameter] public QueryModel? Query { get; set; }
    [Parameter] public EventCallback<string> OnEmphasisColorPicked { get; set; }

    private void SetEmphasisColor(string color)
    {
        Query!.EmphasisColor = color;
    }

    /// <summary>
    /// Eight MudBlazor default shades; their order here is the order in which the dots appear.
    /// </summary>
    private string[] Colors { get; init; } =
    [
        MudBlazor.Colors.Red.Default,
        MudBlazor.Colors.Blue.Default,
        MudBlazor.Colors.Green.Default,
        MudBlazor.Colors.Amber.Default,
        MudBlazor.Colors.Cyan.Default,
        MudBlazor.Colors.Teal.Default,
        MudBlazor.Colors.Purple.Default,
        MudBlazor.Colors.Orange.Default
    ];
}
