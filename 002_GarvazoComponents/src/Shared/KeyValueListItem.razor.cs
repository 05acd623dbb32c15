using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Garvazo.Components.Shared;

/// <summary>
/// One labelled value on a row: the key on the left, the value on the right.
/// </summary>
public class KeyValueListItem : ComponentBase
{
    [Parameter] public string Key { get; set; } = "";
    [Parameter] public string Value { get; set; } = "";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Row", true);
        builder.AddComponentParameter(2, "Justify", Justify.SpaceBetween);
        builder.AddComponentParameter(3, "Class", "w-100");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenComponent<MudText>(5);
            row.AddComponentParameter(6, "Typo", Typo.body2);
            row.AddComponentParameter(7, "Class", "mud-text-secondary");
            row.AddAttribute(8, "ChildContent", (RenderFragment)(text => text.AddContent(9, Key)));
            row.CloseComponent();
            row.OpenComponent<MudText>(10);
            row.AddComponentParameter(11, "Typo", Typo.body2);
            row.AddAttribute(12, "ChildContent", (RenderFragment)(text => text.AddContent(13, Value)));
            row.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
