using Garvazo.Components.Theme;
using Garvazo.Contracts.Connections;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Garvazo.Components.Shared;

/// <summary>
/// Menu component that raises callbacks for each File action and performs none of them itself; the
/// parent decides what creating, sampling or clearing means.
/// </summary>
public class FileMenu : ComponentBase
{
    [Parameter]
    public EventCallback OnNewDatabase { get; set; }
    [Parameter]
    public EventCallback OnLoadSample { get; set; }
    [Parameter]
    public EventCallback<Guid> OnClearDatabase { get; set; }
    [Parameter]
    public EventCallback OnClearAllData { get; set; }
    [Parameter]
    public List<ConnectionModel> Connections { get; set; } = [];

    /// <summary>
    /// Forwards the "Clear All Data" click to the parent with no confirmation step here, so any
    /// prompt must come from the handler.
    /// </summary>
    private async Task OnClearAllClicked()
    {
        await OnClearAllData.InvokeAsync();
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<global::MudBlazor.MudMenu>(0);
        __builder.AddComponentParameter(1, "Label", (object)"File");
        __builder.AddComponentParameter(2, "Dense", (object)true);
        // The menu opens on hover rather than on click.
        __builder.AddComponentParameter(3, "ActivationEvent", (object)MouseEvent.MouseOver);
        __builder.AddAttribute(4, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.OpenComponent<global::MudBlazor.MudMenuItem>(5);
            __builder2.AddComponentParameter(6, "Icon", (object)GarvazoIcons.Add);
            __builder2.AddComponentParameter(7, "OnClick", (object)EventCallback.Factory.Create<MouseEventArgs>(this, OnNewDatabase));
            __builder2.AddAttribute(8, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                __builder3.AddMarkupContent(9, "\r\n        New Database...\r\n    ");
            }
            ));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(10, "\r\n    ");
            __builder2.OpenComponent<global::MudBlazor.MudMenuItem>(11);
            __builder2.AddComponentParameter(12, "Icon", (object)GarvazoIcons.Sample);
            __builder2.AddComponentParameter(13, "OnClick", (object)EventCallback.Factory.Create<MouseEventArgs>(this, OnLoadSample));
            __builder2.AddAttribute(14, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                __builder3.AddMarkupContent(15, "\r\n        Load Sample Database\r\n    ");
            }
            ));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(16, "\r\n    ");
            __builder2.OpenComponent<global::MudBlazor.MudDivider>(17);
            __builder2.CloseComponent();
            // The "Clear Database" submenu is omitted entirely when there are no connections, not
            // rendered empty.
            if (Connections.Any())
            {
                __builder2.OpenComponent<global::MudBlazor.MudMenu>(18);
                __builder2.AddComponentParameter(19, "Label", "Clear Database");
                __builder2.AddComponentParameter(20, "StartIcon", (object)GarvazoIcons.Delete);
                __builder2.AddComponentParameter(21, "Dense", (object)true);
                __builder2.AddAttribute(22, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    // Each item's lambda captures its own loop variable, so clicking an entry
                    // passes that connection's Id.
                    foreach (var connection in Connections)
                    {
                        __builder3.OpenComponent<global::MudBlazor.MudMenuItem>(23);
                        // The Guid sent to OnClearDatabase is the connection's Id; its Name is
                        // only the visible label, so duplicate names still map to distinct ids.
                        __builder3.AddComponentParameter(24, "OnClick", (object)EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClearDatabase.InvokeAsync(connection.Id)));
                        __builder3.AddAttribute(25, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                            __builder4.AddContent(26, connection.Name);
                        }
                        ));
                        __builder3.CloseComponent();
                    }
                }
                ));
                __builder2.CloseComponent();
            }
            // "Clear All Data" renders whether or not any connections exist.
            __builder2.OpenComponent<global::MudBlazor.MudMenuItem>(27);
            __builder2.AddComponentParameter(28, "Icon", (object)GarvazoIcons.ClearAll);
            __builder2.AddComponentParameter(29, "IconColor", (object)Color.Error);
            __builder2.AddComponentParameter(30, "OnClick", (object)EventCallback.Factory.Create<MouseEventArgs>(this, OnClearAllClicked));
            __builder2.AddAttribute(31, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                __builder3.AddMarkupContent(32, "\r\n        Clear All Data\r\n    ");
            }
            ));
            __builder2.CloseComponent();
        }
        ));
        __builder.CloseComponent();
    }
}
