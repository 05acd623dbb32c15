/*
 * Renders the query tabs of a shared QueryState as a drag-and-drop bar and passes tab actions on
 * to that state. It subscribes to the state's change event when initialized and unsubscribes in
 * Dispose, so each state change refreshes the drop container and re-renders on the renderer's
 * thread. Drops are mapped from zone identifiers to a new order passed to ReorderQuery. Actions
 * that may change the active tab then raise OnTabActivated with the resulting active query, and
 * renaming is handed off as a message on the bus.
 */
using Garvazo.Components.Querying.Commands;
using Garvazo.Components.Shared;
using Garvazo.Components.Theme;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Mythetech.Framework.Infrastructure.MessageBus;

namespace Garvazo.Components.Querying.TabBar;

public partial class GarvazoTabBar : ComponentBase, IDisposable
{
    private MudDropContainer<QueryModel>? _dropContainer;
    /// <summary>
    /// Incremented after each handled drop, including drops that leave the order unchanged.
    /// </summary>
    private int _dropContainerKey;

    [Inject]
    protected QueryState State { get; set; } = null!;

    [Inject]
    protected IMessageBus Bus { get; set; } = null!;

    [Parameter]
    public EventCallback<QueryModel> OnTabActivated { get; set; }

    [Parameter]
    public EventCallback OnAddQuery { get; set; }

    /// <summary>
    /// Tabs sorted ascending by Order; OrderBy is stable, so tabs with equal Order keep the state's
    /// list order.
    /// </summary>
    private IEnumerable<QueryModel> OrderedQueries =>
        State.Queries.OrderBy(q => q.Order);

    protected override void OnInitialized()
    {
        State.StateChanged += HandleStateChanged;
    }

    private void HandleStateChanged()
    {
        // InvokeAsync runs the update on the component's dispatcher, since StateChanged may be
        // raised outside the render context; the drop container is refreshed first so its items
        // reflect the new order before rendering.
        InvokeAsync(() =>
        {
            _dropContainer?.Refresh();
            StateHasChanged();
        });
    }

    /// <summary>
    /// An item fits only the zone named "tab-" plus its own Id, so a tab with Id g is accepted only
    /// by "tab-g"; unparsable or other zone names reject it.
    /// </summary>
    private bool ItemsSelector(QueryModel item, string zone)
    {
        // End zone accepts nothing (just a visual target)
        if (zone == "end-zone")
            return false;

        // Tab zones only accept their own tab
        if (zone.StartsWith("tab-") && Guid.TryParse(zone.Replace("tab-", ""), out var zoneTabId))
        {
            return item.Id == zoneTabId;
        }

        return false;
    }

    private async Task HandleDropped(MudItemDropInfo<QueryModel> dropInfo)
    {
        var tab = dropInfo.Item;
        if (tab == null) return;

        var targetZone = dropInfo.DropzoneIdentifier;

        if (targetZone == "end-zone")
        {
            // Dropped on the end zone - move to end
            State.ReorderQuery(tab.Id, int.MaxValue);
        }
        else if (targetZone.StartsWith("tab-"))
        {
            // Dropped on a specific tab's zone - move to that tab's position
            if (Guid.TryParse(targetZone.Replace("tab-", ""), out var targetTabId))
            {
                var targetTab = State.Queries.FirstOrDefault(q => q.Id == targetTabId);
                if (targetTab != null)
                {
                    // Moves the dragged tab to the target's current Order value; if the target Id
                    // is no longer in the state, the order stays unchanged.
                    State.ReorderQuery(tab.Id, targetTab.Order);
                }
            }
        }

        // Force re-render to update dropzones
        _dropContainerKey++;
    }

    private async Task HandleTabClick(QueryModel query)
    {
        State.SetActive(query);
        if (OnTabActivated.HasDelegate)
        {
            await OnTabActivated.InvokeAsync(query);
        }
    }

    private async Task HandleTabClose(QueryModel query)
    {
        // Captured before Remove, because Remove may change which query is Active.
        var wasActive = State.Active?.Id == query.Id;
        await State.Remove(query);
        // If we closed the active tab, activate the new active tab
        if (wasActive)
        {
            if (OnTabActivated.HasDelegate && State.Active != null)
            {
                await OnTabActivated.InvokeAsync(State.Active);
            }
        }
    }

    private async Task HandleCloseOthers(QueryModel query)
    {
        await State.CloseOthers(query);
        if (OnTabActivated.HasDelegate)
        {
            await OnTabActivated.InvokeAsync(query);
        }
    }

    private async Task HandleCloseRight(QueryModel query)
    {
        await State.CloseToRight(query);
    }

    private async Task HandleCloseAll()
    {
        await State.CloseAllTabs();
        // Active may be null after every tab is closed, and then no callback fires.
        if (OnTabActivated.HasDelegate && State.Active != null)
        {
            await OnTabActivated.InvokeAsync(State.Active);
        }
    }

    private void HandleClone(QueryModel query)
    {
        State.Clone(query);
    }

    private async Task HandleRename(QueryModel query)
    {
        await Bus.PublishAsync(new PromptRenameQuery(query));
    }

    private void HandleEmphasisColor((QueryModel Query, string Color) args)
    {
        // Only the query itself is changed and no state event is raised, so the bar re-renders
        // itself.
        args.Query.UpdateEmphasisColor(args.Color);
        StateHasChanged();
    }

    private async Task HandleAdd()
    {
        if (OnAddQuery.HasDelegate)
        {
            await OnAddQuery.InvokeAsync();
        }
    }

    public void Dispose()
    {
        State.StateChanged -= HandleStateChanged;
    }
}
