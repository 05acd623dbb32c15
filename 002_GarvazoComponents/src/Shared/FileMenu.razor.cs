/*
 * Renders a "File" dropdown that opens on hover and only forwards clicks to callbacks the parent
 * supplies: new database, load sample, clear one connection's database, and clear all data. The
 * component keeps no state of its own. The per-connection "Clear Database" submenu is built from
 * Connections on each render, and each of its items sends its own connection's Id to
 * OnClearDatabase.
 */
using Garvazo.Components.Theme;
using Garvazo.Contracts.Connections;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Garvazo.Components.Shared;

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
    /// Wraps OnClearAllData in a method so that it can be bound to the menu item's click below like
    /// the other items.
    /// </summary>
    private async Task OnClearAllClicked()
    {
        await OnClearAllData.InvokeAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudMenu>(0);
        builder.AddComponentParameter(1, "Label", "File");
        builder.AddComponentParameter(2, "Dense", true);
        // MouseOver makes the menu open when the pointer rests on the label, with no click needed.
        builder.AddComponentParameter(3, "ActivationEvent", MouseEvent.MouseOver);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(menu => {
            menu.OpenComponent<MudMenuItem>(5);
            menu.AddComponentParameter(6, "Icon", GarvazoIcons.Add);
            // Adapts the parent's parameterless callback to the MouseEventArgs callback that the
            // menu item's OnClick takes, so the click arguments are dropped and the parent's
            // handler runs.
            menu.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnNewDatabase));
            menu.AddAttribute(8, "ChildContent", (RenderFragment)(label => {
                label.AddMarkupContent(9, "\r\n        New Database...\r\n    ");
            }
            ));
            menu.CloseComponent();
            menu.AddMarkupContent(10, "\r\n    ");
            menu.OpenComponent<MudMenuItem>(11);
            menu.AddComponentParameter(12, "Icon", GarvazoIcons.Sample);
            menu.AddComponentParameter(13, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnLoadSample));
            menu.AddAttribute(14, "ChildContent", (RenderFragment)(label => {
                label.AddMarkupContent(15, "\r\n        Load Sample Database\r\n    ");
            }
            ));
            menu.CloseComponent();
            menu.AddMarkupContent(16, "\r\n    ");
            menu.OpenComponent<MudDivider>(17);
            menu.CloseComponent();
            // With an empty Connections list the whole "Clear Database" submenu is left out, while
            // the divider above and "Clear All Data" below still render. Connections starts as an
            // empty list, so nothing is shown until the parent passes connections.
            if (Connections.Any())
            {
                menu.OpenComponent<MudMenu>(18);
                menu.AddComponentParameter(19, "Label", "Clear Database");
                menu.AddComponentParameter(20, "StartIcon", GarvazoIcons.Delete);
                menu.AddComponentParameter(21, "Dense", true);
                menu.AddAttribute(22, "ChildContent", (RenderFragment)(submenu => {
                    // Every iteration reuses sequence number 23 and sets no key, so the renderer
                    // matches submenu items by their position in the list.
                    foreach (var connection in Connections)
                    {
                        submenu.OpenComponent<MudMenuItem>(23);
                        // The lambda captures this iteration's connection, so each item sends its
                        // own Id. With connections A and B listed, clicking B's item invokes
                        // OnClearDatabase with B.Id.
                        submenu.AddComponentParameter(24, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClearDatabase.InvokeAsync(connection.Id)));
                        submenu.AddAttribute(25, "ChildContent", (RenderFragment)(label => {
                            label.AddContent(26, connection.Name);
                        }
                        ));
                        submenu.CloseComponent();
                    }
                }
                ));
                menu.CloseComponent();
            }
            menu.OpenComponent<MudMenuItem>(27);
            menu.AddComponentParameter(28, "Icon", GarvazoIcons.ClearAll);
            // Only this item has the Error icon color, which sets the clear-all action apart from
            // the others.
            menu.AddComponentParameter(29, "IconColor", Color.Error);
            menu.AddComponentParameter(30, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClearAllClicked));
            menu.AddAttribute(31, "ChildContent", (RenderFragment)(label => {
                label.AddMarkupContent(32, "\r\n        Clear All Data\r\n    ");
            }
            ));
            menu.CloseComponent();
        }
        ));
        builder.CloseComponent();
    }
}
