namespace Garvazo.Components.Shared.JsonTreeView;

using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

/// <summary>
/// Shows a JSON object as a tree, one row per member, with nested objects and arrays expandable.
/// </summary>
public class JsonTreeView : ComponentBase
{
    [Parameter]
    public string Json { get; set; } = "";

    [Parameter]
    public bool Dense { get; set; }

    [Parameter]
    public bool Hover { get; set; }

    private JsonNode? _root;
    private string? _parsed;

    protected override void OnParametersSet()
    {
        if (_parsed != Json)
        {
            ReInitialize();
        }
    }

    /// <summary>
    /// Parses Json again and rebuilds the tree, collapsing any expanded rows.
    /// </summary>
    public void ReInitialize()
    {
        _parsed = Json;
        _root = JsonNode.Parse(Json);
        StateHasChanged();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTreeView<string>>(0);
        builder.AddComponentParameter(1, "Dense", Dense);
        builder.AddComponentParameter(2, "Hover", Hover);
        builder.AddComponentParameter(3, "ReadOnly", true);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(tree =>
        {
            if (_root != null)
            {
                tree.OpenComponent<JsonTreeViewNode>(5);
                tree.AddComponentParameter(6, "Node", _root);
                tree.CloseComponent();
            }
        }));
        // A new key after each parse gives a fresh tree rather than one diffed from the old JSON.
        builder.SetKey(_root);
        builder.CloseComponent();
    }
}
