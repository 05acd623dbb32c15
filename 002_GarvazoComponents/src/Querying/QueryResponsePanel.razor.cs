/*
 * Renders the result area for the active query held in a shared query state. While the query
 * executes it shows a loading view; once a result exists it shows a toolbar (tab headers, search
 * box, selection chip and export buttons), the content of the selected tab, and a status bar with
 * row count and timing. The component keeps the selected tab key, the search text, the row
 * selection and one edit state per query id, and passes them to the results table and the
 * pending-changes panel. Export and apply-changes requests are published as messages on the
 * message bus. It subscribes to query-state and selection events in OnInitialized and unsubscribes
 * in Dispose.
 */
using Garvazo.Components.Querying.Commands;
using Garvazo.Components.Querying.Editing;
using Garvazo.Components.Shared;
using Garvazo.Components.Shared.Loaders;
using Garvazo.Contracts.Queries;
using Garvazo.Contracts.Queries.Editing;
using Garvazo.Components.Theme;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Mythetech.Framework.Infrastructure.MessageBus;

namespace Garvazo.Components.Querying;

public class QueryResponsePanel : ComponentBase, IDisposable
{
    /// <summary>
    /// Passed to the results table as SearchFilter; with Immediate set on the text field it updates
    /// on each keystroke rather than on blur.
    /// </summary>
    string _search = string.Empty;
    /// <summary>
    /// Holds one of the tab key constants below. It is reset to Results only by ExitEditMode, so a
    /// key for a plan, Edit or Analyze tab can outlive its tab; BuildActiveTab re-checks
    /// availability and renders nothing in that case.
    /// </summary>
    string _activeTab = Results;
    
    /// <summary>
    /// Tab keys compared with ordinary string equality in BuildActiveTab; their values only need to
    /// be distinct from each other.
    /// </summary>
    const string Results = "results";
    const string Messages = "messages";
    const string EstimatedPlan = "estimated";
    const string ActualPlan = "actual";
    const string Edit = "edit";
    const string Analyze = "analyze";

    const string EditTabIcon = Icons.Material.Filled.Edit;
    
    /// <summary>
    /// Shared with QueryResultTable, which reads and changes it. OnStateChanged clears it, and its
    /// SelectionChanged event re-renders this component so the selected-count chip stays current.
    /// </summary>
    readonly RowSelectionState _selectionState = new();

    /// <summary>
    /// Tracks edit state per-query, surviving UI switches
    /// </summary>
    readonly Dictionary<Guid, EditState> _editStates = new();

    [Inject] protected QueryState State { get; set; }
    [Inject] protected IMessageBus Bus { get; set; }
    [Inject] protected Connections.ConnectionState Connections { get; set; }
    
    [Parameter]public QueryPlan QueryPlan { get; set; }

    /// <summary>
    /// Picks one of three views. With a result and no execution running it draws the full panel;
    /// while executing it draws the loading view even if an older result is still present; with no
    /// state, no active query, or no result yet it renders nothing.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (State?.Active?.Result != null && !State.Active.IsExecuting)
        {
            // Captured once per render and handed to the toolbar, tabs and tab content, so the
            // export callbacks built in this render publish this exact result object.
            var queryResult = State.Active.Result;

            // Sequence numbers are fixed literals per call site so the renderer can match frames
            // between renders; each nested RenderFragment starts its own numbering.
            builder.OpenComponent<MudStack>(0);
            builder.AddComponentParameter(1, "Class", "pa-4 h-100 w-100");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
            {
                // The stack lays these out top to bottom: toolbar, selected tab content, then
                // status bar.
                BuildToolbar(content, queryResult);
                BuildActiveTab(content, queryResult);
                BuildStatusBar(content);
            }));
            builder.CloseComponent();
        }
        else if (State?.Active?.IsExecuting == true)
        {
            BuildExecutingView(builder);
        }
    }

    /// <summary>
    /// Tabs, search box, selection count and export buttons
    /// </summary>
    void BuildToolbar(RenderTreeBuilder builder, QueryResult queryResult)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Row", true);
        builder.AddComponentParameter(2, "Class", "w-100");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(toolbar =>
        {
            toolbar.OpenComponent<MudTabs>(4);
            toolbar.AddComponentParameter(5, "Class", "py-2 px-1");
            toolbar.AddComponentParameter(6, "MinimumTabWidth", "140px");
            // The tab panels carry only headers and click handlers, no content; the visible
            // content comes from BuildActiveTab reading _activeTab, which the OnClick handlers
            // set.
            toolbar.AddAttribute(7, "ChildContent", (RenderFragment)(tabs => BuildTabs(tabs, queryResult)));
            toolbar.CloseComponent();

            toolbar.OpenComponent<MudSpacer>(8);
            toolbar.CloseComponent();

            toolbar.OpenComponent<MudTextField<string>>(9);
            toolbar.AddComponentParameter(10, "Class", "rounded-xl");
            toolbar.AddComponentParameter(11, "Variant", Variant.Text);
            toolbar.AddComponentParameter(12, "Margin", Margin.Dense);
            toolbar.AddComponentParameter(13, "Clearable", true);
            toolbar.AddComponentParameter(14, "Immediate", true);
            toolbar.AddComponentParameter(15, "AdornmentIcon", GarvazoIcons.Filter);
            toolbar.AddComponentParameter(16, "Adornment", Adornment.End);
            toolbar.AddComponentParameter(17, "Placeholder", "Find in results...");
            toolbar.AddComponentParameter(18, "Value", _search);
            // A callback created with this component as receiver re-renders the component after
            // assigning, which pushes the new filter into the results table.
            toolbar.AddComponentParameter(19, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _search = value));
            toolbar.CloseComponent();

            toolbar.OpenComponent<MudSpacer>(20);
            toolbar.CloseComponent();

            // The chip is omitted entirely when nothing is selected, rather than showing a zero
            // count.
            if (_selectionState.HasSelection)
            {
                toolbar.OpenComponent<MudChip<string>>(21);
                toolbar.AddComponentParameter(22, "Size", Size.Small);
                toolbar.AddComponentParameter(23, "Color", Color.Primary);
                toolbar.AddComponentParameter(24, "Variant", Variant.Outlined);
                toolbar.AddAttribute(25, "ChildContent", (RenderFragment)(chip =>
                {
                    chip.AddContent(26, _selectionState.SelectedCount);
                    chip.AddContent(27, " selected");
                }));
                toolbar.CloseComponent();
            }

            toolbar.OpenComponent<GarvazoIconButton>(28);
            toolbar.AddComponentParameter(29, "Icon", GarvazoIcons.Json);
            toolbar.AddComponentParameter(30, "Tooltip", "Export to Json");
            // Each export button only publishes a message carrying the captured result; the actual
            // file export is done by whatever handles the message on the bus.
            toolbar.AddComponentParameter(31, "OnClick", EventCallback.Factory.Create(this, async () =>
                await Bus.PublishAsync(new ExportResultsToJson(queryResult))));
            toolbar.CloseComponent();

            toolbar.OpenComponent<GarvazoIconButton>(32);
            toolbar.AddComponentParameter(33, "Icon", GarvazoIcons.Csv);
            toolbar.AddComponentParameter(34, "Tooltip", "Export to Csv");
            toolbar.AddComponentParameter(35, "OnClick", EventCallback.Factory.Create(this, async () =>
                await Bus.PublishAsync(new ExportResultsToCsv(queryResult))));
            toolbar.CloseComponent();

            toolbar.OpenComponent<GarvazoIconButton>(36);
            toolbar.AddComponentParameter(37, "Icon", GarvazoIcons.Spreadsheet);
            toolbar.AddComponentParameter(38, "Tooltip", "Export to Excel");
            toolbar.AddComponentParameter(39, "OnClick", EventCallback.Factory.Create(this, async () =>
                await Bus.PublishAsync(new ExportResultsToExcel(queryResult))));
            toolbar.CloseComponent();
        }));
        builder.CloseComponent();
    }

    void BuildTabs(RenderTreeBuilder builder, QueryResult queryResult)
    {
        builder.OpenComponent<MudTabPanel>(0);
        builder.AddComponentParameter(1, "Text", "Results");
        // Clicking sets the key and the callback's receiver re-renders, so BuildActiveTab then
        // draws the Results table.
        builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _activeTab = Results));
        builder.CloseComponent();

        builder.OpenComponent<MudTabPanel>(3);
        builder.AddComponentParameter(4, "Text", "Messages");
        builder.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _activeTab = Messages));
        builder.CloseComponent();

        // Plan tabs appear only when the active query carries that plan, and BuildActiveTab
        // checks the same, so a stale EstimatedPlan or ActualPlan key renders no tab content.
        if (State.Active.EstimatedPlan != null)
        {
            builder.OpenComponent<MudTabPanel>(6);
            builder.AddComponentParameter(7, "Text", "Estimated Plan");
            builder.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _activeTab = EstimatedPlan));
            builder.CloseComponent();
        }

        if (State.Active.ActualPlan != null)
        {
            builder.OpenComponent<MudTabPanel>(9);
            builder.AddComponentParameter(10, "Text", "Actual Plan");
            builder.AddComponentParameter(11, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _activeTab = ActualPlan));
            builder.CloseComponent();
        }

        // A null EditMetadata counts as not in edit mode, so no Edit tab is shown.
        if (State.Active.EditMetadata?.IsEditMode ?? false)
        {
            builder.OpenComponent<MudTabPanel>(12);
            builder.AddComponentParameter(13, "Text", "Edit");
            builder.AddComponentParameter(14, "Icon", EditTabIcon);
            builder.AddComponentParameter(15, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _activeTab = Edit));
            builder.CloseComponent();
        }

        // Analyze needs a successful result with at least one row; a successful query returning
        // zero rows, or a failed one, gets no Analyze tab.
        if (queryResult.Success && queryResult.Rows.Count > 0)
        {
            builder.OpenComponent<MudTabPanel>(16);
            builder.AddComponentParameter(17, "Text", "Analyze");
            builder.AddComponentParameter(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _activeTab = Analyze));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Content of the currently selected tab
    /// </summary>
    void BuildActiveTab(RenderTreeBuilder builder, QueryResult queryResult)
    {
        // Results and Messages render without further checks; each other branch repeats the
        // condition BuildTabs uses to show its tab, so a key whose tab has disappeared falls
        // through and renders nothing.
        if (_activeTab == Results)
        {
            builder.OpenComponent<MudStack>(0);
            builder.AddComponentParameter(1, "Class", "h-100 w-100 overflow-auto flex-shrink-1");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(table =>
            {
                table.OpenComponent<QueryResultTable>(3);
                table.AddComponentParameter(4, "Result", State.Active.Result);
                table.AddComponentParameter(5, "QueryName", State.Active.Name);
                table.AddComponentParameter(6, "SearchFilter", _search);
                table.AddComponentParameter(7, "SelectionState", _selectionState);
                // Null when the active query is not in edit mode; otherwise the same instance is
                // returned on every render for that query id, so pending edits survive re-renders
                // and tab switches.
                table.AddComponentParameter(8, "EditState", GetOrCreateEditState());
                table.AddComponentParameter(9, "EditMetadata", State.Active.EditMetadata);
                table.AddComponentParameter(10, "ConnectionId", State.Active.ConnectionId);
                table.AddComponentParameter(11, "DatabaseName", State.Active.DatabaseName);
                table.CloseComponent();
            }));
            builder.CloseComponent();
        }
        else if (_activeTab == Messages)
        {
            builder.OpenComponent<MudText>(12);
            // The Messages tab shows only the result's Error text.
            builder.AddAttribute(13, "ChildContent", (RenderFragment)(text => text.AddContent(14, State.Active.Result.Error)));
            builder.CloseComponent();
        }
        else if (_activeTab == EstimatedPlan && State.Active.EstimatedPlan != null)
        {
            builder.OpenComponent<QueryPlanVisualizer>(15);
            builder.AddComponentParameter(16, "Plan", State.Active.EstimatedPlan);
            builder.AddComponentParameter(17, "DatabaseType", GetActiveDatabaseType());
            builder.CloseComponent();
        }
        else if (_activeTab == ActualPlan && State.Active.ActualPlan != null)
        {
            builder.OpenComponent<QueryPlanVisualizer>(18);
            builder.AddComponentParameter(19, "Plan", State.Active.ActualPlan);
            builder.AddComponentParameter(20, "DatabaseType", GetActiveDatabaseType());
            builder.CloseComponent();
        }
        else if (_activeTab == Edit && (State.Active.EditMetadata?.IsEditMode ?? false) && GetOrCreateEditState() is { } editState)
        {
            builder.OpenComponent<PendingChangesPanel>(21);
            builder.AddComponentParameter(22, "EditState", editState);
            // GetEditableResult builds a fresh EditableQueryResult from the active query on each
            // render.
            builder.AddComponentParameter(23, "EditableResult", GetEditableResult());
            // The apply, discard and exit handlers all act on the active query, looked up again
            // when they run.
            builder.AddComponentParameter(24, "OnApplyChanges", EventCallback.Factory.Create(this, ApplyChanges));
            builder.AddComponentParameter(25, "OnDiscardChanges", EventCallback.Factory.Create(this, DiscardChanges));
            builder.AddComponentParameter(26, "OnExitEditMode", EventCallback.Factory.Create(this, ExitEditMode));
            builder.CloseComponent();
        }
        else if (_activeTab == Analyze && queryResult.Success && queryResult.Rows.Count > 0)
        {
            builder.OpenComponent<Visualization.AnalyzePanel>(27);
            builder.AddComponentParameter(28, "Result", queryResult);
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Row count and execution time below the results
    /// </summary>
    void BuildStatusBar(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Row", true);
        builder.AddComponentParameter(2, "AlignItems", AlignItems.Center);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(status =>
        {
            status.OpenComponent<MudText>(4);
            status.AddComponentParameter(5, "Typo", Typo.button);
            status.AddComponentParameter(6, "Class", "mud-text-secondary ml-4");
            status.AddAttribute(7, "ChildContent", (RenderFragment)(text =>
            {
                // Falls back to 0 when any link in the chain is null.
                text.AddContent(8, State?.Active?.Result?.RowCount ?? 0);
                text.AddContent(9, " Results");
            }));
            status.CloseComponent();

            status.OpenComponent<MudDivider>(10);
            status.AddComponentParameter(11, "Vertical", true);
            status.CloseComponent();

            status.OpenComponent<QueryTimer>(12);
            // The status bar and the loading view both hand QueryTimer the same start and end
            // times from the active query.
            status.AddComponentParameter(13, "StartTime", State.Active.ExecutionStartTime);
            status.AddComponentParameter(14, "EndTime", State.Active.ExecutionEndTime);
            status.AddComponentParameter(15, "Typo", Typo.button);
            status.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Loading view while the query runs
    /// </summary>
    void BuildExecutingView(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "AlignItems", AlignItems.Center);
        builder.AddComponentParameter(2, "Justify", Justify.Center);
        builder.AddComponentParameter(3, "Spacing", 3);
        builder.AddComponentParameter(4, "Class", "h-100");
        builder.AddComponentParameter(5, "Style", "position:relative;overflow:hidden;");
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(loading =>
        {
            loading.OpenComponent<MudSkeleton>(7);
            loading.AddComponentParameter(8, "Width", "100%");
            loading.AddComponentParameter(9, "Height", "97%");
            loading.AddComponentParameter(10, "SkeletonType", SkeletonType.Rectangle);
            // Absolutely positioned so the skeleton sits behind the loader, text and timer instead
            // of pushing them down; the parent's relative positioning and hidden overflow contain
            // it.
            loading.AddComponentParameter(11, "Style", "position:absolute;");
            loading.AddComponentParameter(12, "Class", "ml-8");
            loading.AddComponentParameter(13, "Animation", Animation.Wave);
            loading.CloseComponent();

            loading.OpenComponent<WaveLoader>(14);
            loading.CloseComponent();

            loading.OpenComponent<LoadingText>(15);
            loading.AddComponentParameter(16, "Text", "Running Query");
            loading.CloseComponent();

            loading.OpenComponent<QueryTimer>(17);
            loading.AddComponentParameter(18, "StartTime", State.Active.ExecutionStartTime);
            loading.AddComponentParameter(19, "EndTime", State.Active.ExecutionEndTime);
            loading.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        // Paired with the unsubscribe in Dispose; without it the shared state would keep calling
        // into a disposed component.
        State.StateChanged += OnStateChanged;
        // StateHasChanged is the handler itself, so every selection change triggers a re-render.
        _selectionState.SelectionChanged += StateHasChanged;
        base.OnInitialized();
    }

    void OnStateChanged()
    {
        // Any change to the query state drops the row selection, so selected rows never carry over
        // to a different active query or a new result.
        _selectionState.ClearSelection();
        StateHasChanged();
    }

    /// <summary>
    /// Get the database type for the active query's connection
    /// </summary>
    private Garvazo.Contracts.Database.DatabaseType GetActiveDatabaseType()
    {
        // Returns Unknown when there is no active query, no connection id, or no matching
        // connection in the connection list.
        var connectionId = State.Active?.ConnectionId;
        if (connectionId == null) return Garvazo.Contracts.Database.DatabaseType.Unknown;

        // Linear search over the known connections by id.
        var connection = Connections.Connections.FirstOrDefault(c => c.Id == connectionId);
        return connection?.Type ?? Garvazo.Contracts.Database.DatabaseType.Unknown;
    }

    /// <summary>
    /// Get or create an edit state for the active query.
    /// </summary>
    private EditState? GetOrCreateEditState()
    {
        // The comparison with true treats a null active query, null metadata and false alike,
        // returning null in each case.
        if (State.Active?.EditMetadata?.IsEditMode != true)
            return null;

        var queryId = State.Active.Id;

        if (!_editStates.TryGetValue(queryId, out var editState))
        {
            // A new state starts in edit mode; later calls for the same query id return this
            // stored instance.
            editState = new EditState { IsEditMode = true };
            _editStates[queryId] = editState;
        }

        return editState;
    }

    /// <summary>
    /// Get the editable query result for the active query.
    /// </summary>
    private EditableQueryResult? GetEditableResult()
    {
        // Null when there is no result yet or no edit metadata, which ApplyChanges and the Edit
        // tab depend on.
        if (State.Active?.Result == null || State.Active.EditMetadata == null)
            return null;

        // Combines the active result with the source table, schema, database, connection id and
        // column metadata from the edit metadata into a new object on every call.
        return EditableQueryResult.FromQueryResult(
            State.Active.Result,
            State.Active.EditMetadata.SourceTable,
            State.Active.EditMetadata.SourceSchema,
            State.Active.EditMetadata.SourceDatabase,
            State.Active.ConnectionId,
            State.Active.EditMetadata.ColumnMetadata);
    }

    /// <summary>
    /// Apply pending changes to the database.
    /// </summary>
    private async Task ApplyChanges()
    {
        // Both values come from the active query at click time; if either is null nothing is
        // published.
        var editState = GetOrCreateEditState();
        var editableResult = GetEditableResult();

        if (editState == null || editableResult == null)
            return;

        // Publish the apply command - handler will execute and handle results
        await Bus.PublishAsync(new ApplyPendingChanges(editState, editableResult));

        // Whether changes remain depends on what the message handler did to this edit state. If
        // none remain, for example after all were applied, edit mode is left; otherwise the panel
        // stays so the remaining changes can be seen. With no changes at all, the message is still
        // published and edit mode is then left.
        if (!editState.HasChanges)
        {
            ExitEditMode();
        }
    }

    /// <summary>
    /// Discard all pending changes.
    /// </summary>
    private void DiscardChanges()
    {
        // In edit mode this may create an empty state just to discard it; outside edit mode the
        // null-conditional call makes it a no-op.
        var editState = GetOrCreateEditState();
        editState?.DiscardAllChanges();
    }

    /// <summary>
    /// Exit edit mode for the active query.
    /// </summary>
    private void ExitEditMode()
    {
        // Leaves edit mode for the active query: drops its stored edit state and pending changes,
        // and clears its edit metadata.
        if (State.Active == null)
            return;

        // Remove edit state
        _editStates.Remove(State.Active.Id);

        // Clear edit metadata from query
        State.Active.EditMetadata = null;

        // Switch back to Results tab
        _activeTab = Results;

        // Called explicitly because ExitEditMode also runs from ApplyChanges, not only from an
        // event callback.
        StateHasChanged();
    }

    public void Dispose()
    {
        // Removes both handlers added in OnInitialized so neither the query state nor the
        // selection state keeps calling into this component after disposal.
        State.StateChanged -= OnStateChanged;
        _selectionState.SelectionChanged -= StateHasChanged;
    }
}
