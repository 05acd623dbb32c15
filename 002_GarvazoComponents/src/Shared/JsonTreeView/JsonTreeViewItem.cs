namespace Garvazo.Components.Shared.JsonTreeView;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

/// <summary>
/// One row of a JSON tree, "key: value" after an icon; a nested row expands to its ChildContent.
/// </summary>
public class JsonTreeViewItem : ComponentBase
{
    [Parameter]
    public string Key { get; set; } = "";

    [Parameter]
    public string Value { get; set; } = "";

    [Parameter]
    public string Icon { get; set; } = "";

    [Parameter]
    public bool Nested { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTreeViewItem<string>>(0);
        builder.AddComponentParameter(1, "Text", $"{Key}: {Value}");
        builder.AddComponentParameter(2, "Icon", Icon);
        builder.AddComponentParameter(3, "CanExpand", Nested);
        if (Nested)
        {
            builder.AddAttribute(4, "ChildContent", ChildContent);
        }
        builder.CloseComponent();
    }
}
