using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Garvazo.Components.Shared.Loaders;

/// <summary>
/// An indeterminate progress bar shown while work runs.
/// </summary>
public class WaveLoader : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudProgressLinear>(0);
        builder.AddComponentParameter(1, "Color", Color.Primary);
        builder.AddComponentParameter(2, "Indeterminate", true);
        builder.AddComponentParameter(3, "Class", "my-2");
        builder.AddComponentParameter(4, "Style", "max-width:200px;");
        builder.CloseComponent();
    }
}
