using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Garvazo.Components.Shared.Loaders;

/// <summary>
/// The caption under a loader, e.g. "Running Query…".
/// </summary>
public class LoadingText : ComponentBase
{
    [Parameter] public string Text { get; set; } = "";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.body2);
        builder.AddComponentParameter(2, "Class", "mud-text-secondary");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(4, Text + "…")));
        builder.CloseComponent();
    }
}
