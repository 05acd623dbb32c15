/*
 * Renders the query history as a component built directly in code, with one row per recorded
 * query, newest first. It subscribes to the HistoryState change event on initialization and
 * unsubscribes on dispose, so each state change triggers a re-render. Each row shows a timestamp
 * icon, the query name with its full text as a tooltip, and a status icon chosen from the query's
 * result. When the history is empty, a placeholder message is shown instead.
 */
using Garvazo.Components.Querying;
using Garvazo.Components.Shared;
using Garvazo.Components.Theme;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using MudBlazor;

namespace Garvazo.Components.History;

public class HistoryPanel : ComponentBase, IDisposable
{
    [Inject] protected HistoryState State { get; set; }
    
    protected override void OnInitialized()
    {
        // The same StateHasChanged method group must be removed in Dispose; otherwise the state
        // keeps a reference to this component after disposal and keeps invoking it.
        State.HistoryStateChanged += StateHasChanged;
    }

    public void Dispose()
    {
        State.HistoryStateChanged -= StateHasChanged;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sorting happens on every render, so a later timestamp always appears above an earlier
        // one whatever order State.Queries holds them in.
        foreach (var query in State.Queries.OrderByDescending(x => x.Timestamp))
        {
            // Sequence numbers are fixed constants rather than counters, so the renderer's diff
            // matches the same element across loop iterations and renders.
            builder.OpenComponent<MudStack>(0);
            builder.AddComponentParameter(1, "Row", true);
            builder.AddComponentParameter(2, "Class", "w-100");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(rowBuilder =>
            {
                rowBuilder.OpenComponent<TooltipIcon>(4);
                rowBuilder.AddComponentParameter(5, "Text", query.Timestamp.ToString("G"));
                rowBuilder.AddComponentParameter(6, "Icon", GarvazoIcons.Round("schedule"));
                rowBuilder.CloseComponent();
                rowBuilder.AddMarkupContent(7, "\r\n        ");
                rowBuilder.OpenComponent<MudTooltip>(8);
                // The full query text goes into the tooltip while only the name is shown, keeping
                // each row short.
                rowBuilder.AddComponentParameter(9, "Text", query.Data.Query);
                rowBuilder.AddComponentParameter(10, "RootClass", "flex-grow-1");
                rowBuilder.AddAttribute(11, "ChildContent", (RenderFragment)(tooltipBuilder =>
                {
                    tooltipBuilder.OpenComponent<MudText>(12);
                    tooltipBuilder.AddComponentParameter(13, "Class", "flex-grow-1");
                    tooltipBuilder.AddAttribute(14, "ChildContent", (RenderFragment)(textBuilder =>
                    {
                        textBuilder.AddContent(15, query.Data.Name);
                    }));
                    tooltipBuilder.CloseComponent();
                }));
                rowBuilder.CloseComponent();

                // With no result recorded, a neutral Unknown icon is shown; the return leaves only
                // this row's ChildContent lambda, so the loop continues with the next query.
                if (query.Data.Result is null)
                {
                    rowBuilder.OpenComponent<TooltipIcon>(16);
                    rowBuilder.AddComponentParameter(17, "Text", "Unknown");
                    rowBuilder.AddComponentParameter(18, "Icon", GarvazoIcons.Round("circle"));
                    rowBuilder.CloseComponent();
                    return;
                }

                // Cancellation is checked before Success, so a cancelled query shows the cancelled
                // icon whatever its Success flag holds.
                if (query.Data.Result.Cancelled)
                {
                    rowBuilder.OpenComponent<TooltipIcon>(19);
                    rowBuilder.AddComponentParameter(20, "Text", "Cancelled");
                    rowBuilder.AddComponentParameter(21, "Icon", GarvazoIcons.Round("hide_source"));
                    rowBuilder.CloseComponent();
                    return;
                }

                // Only non-null, uncancelled results reach here: Success picks
                // GarvazoIcons.Success in success color, otherwise GarvazoIcons.Close in error
                // color, and unlike the other branches no tooltip text is set.
                rowBuilder.OpenComponent<TooltipIcon>(22);
                rowBuilder.AddComponentParameter(23, "Color", query.Data.Result.Success ? Color.Success : Color.Error);
                rowBuilder.AddComponentParameter(24, "Icon", query.Data.Result.Success ? GarvazoIcons.Success : GarvazoIcons.Close);
                rowBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }
        
        // The loop renders nothing for an empty list, so in that case this placeholder is the only
        // output.
        if (State.Queries.Count < 1)
        {
            builder.OpenComponent<MudContainer>(25);
            builder.AddAttribute(26, "ChildContent", (RenderFragment)(containerBuilder =>
            {
                containerBuilder.OpenComponent<MudStack>(27);
                containerBuilder.AddAttribute(28, "ChildContent", (RenderFragment)(stackBuilder =>
                {
                    stackBuilder.OpenComponent<MudText>(29);
                    stackBuilder.AddAttribute(30, "ChildContent", (RenderFragment)(textBuilder =>
                    {
                        textBuilder.AddContent(31, "No History");
                    }));
                    stackBuilder.CloseComponent();
                    stackBuilder.AddMarkupContent(32, "\r\n            ");
                    stackBuilder.OpenComponent<MudText>(33);
                    stackBuilder.AddComponentParameter(34, "Typo", Typo.body2);
                    stackBuilder.AddComponentParameter(35, "Class", "mud-text-secondary");
                    stackBuilder.AddAttribute(36, "ChildContent", (RenderFragment)(textBuilder =>
                    {
                        textBuilder.AddContent(37, "Queries will automatically be saved to history");
                    }));
                    stackBuilder.CloseComponent();
                }));
                containerBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
