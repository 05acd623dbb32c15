/*
 * Code-behind for a side panel that shows either indented JSON from a query result column or
 * foreign key details, each in its own tab. The public open methods store the content, record the
 * tab in _pendingTab and ask for a render. OnAfterRender then selects that tab and reinitialises
 * its viewer, because component references are only set after rendering. The panel re-renders
 * whenever QueryState raises StateChanged; it subscribes in OnInitialized and unsubscribes in
 * Dispose.
 */
using Garvazo.Components.Connections.Commands;
using Garvazo.Components.Querying;
using Garvazo.Components.Shared;
using Garvazo.Components.Shared.Dialogs;
using Garvazo.Contracts.Database;
using Microsoft.AspNetCore.Components;
using Mythetech.Framework.Components.SimpleTabs;
using Mythetech.Framework.Infrastructure.MessageBus;
using MudBlazor;
using System.Text.Json;

namespace Garvazo.Components.RequestContextPanel;

public partial class RequestContextPanel : IDisposable
{
    private string _queryName = string.Empty;
    private string _code = string.Empty;
    private string _columnName = string.Empty;
    private string _jsonViewerSelection = "pretty";
    private List<ForeignKeyInfo> _availableForeignKeys = [];
    private ForeignKeyDetail? _foreignKeyDetail;
    private MudToggleGroup<string> _toggle = null!;
    private SimpleTabs _simpleTabs = null!;
    private JsonViewer _jsonViewer = null!;
    private ForeignKeyViewer _fkViewer = null!;
    
    /// <summary>
    /// Tab asked for by an open method; OnAfterRender acts on it once and then resets it to null.
    /// </summary>
    private string? _pendingTab;
    /// <summary>
    /// True when the foreign key just opened has the same source column as the one already shown.
    /// </summary>
    private bool _refreshForeignKey;
    
    [Inject]
    private GlobalAppState AppState { get; set; } = null!;

    [Inject]
    protected IDialogService DialogService { get; set; } = null!;
    
    [Inject]
    protected QueryState QueryState { get; set; } = null!;
    
    [Inject]
    protected IMessageBus MessageBus { get; set; } = null!;

    [Parameter]
    public EventCallback PanelClosed { get; set; }
    
    [Parameter]
    public bool IsOpen { get; set; }
    
    private string JsonView => "JsonView";
    
    private string ForeignKeyView => "ForeignKey";

    protected override void OnInitialized()
    {
        QueryState.StateChanged += StateHasChanged;
    }

    protected override void OnAfterRender(bool firstRender)
    {
        if (_pendingTab != null)
        {
            var tab = _pendingTab;
            // Cleared before the tab calls below, so a render they trigger does not switch tabs or
            // reinitialise again.
            _pendingTab = null;
            
            _simpleTabs?.SelectTab(tab);
            
            if (tab == JsonView)
            {
                _jsonViewer?.ReInitializeTree();
            }
            else if (tab == ForeignKeyView)
            {
                _fkViewer?.ReInitialize();
                // A new value on the column already shown is fetched only on request.
                if (_refreshForeignKey) _ = _fkViewer?.RefreshData();
                _refreshForeignKey = false;
            }
        }
    }

    public void Open(string tab, string? args = null)
    {
        if (tab.Equals(JsonView) && !String.IsNullOrWhiteSpace(args))
        {
           // Parsing into an object and serialising with WriteIndented reformats the text, e.g.
           // {"a":1} becomes indented over several lines. Invalid JSON throws JsonException, and
           // null or blank args keep the previous _code.
           _code = JsonSerializer.Serialize(JsonSerializer.Deserialize<object>(args), new JsonSerializerOptions { WriteIndented = true }); 
        }
        
        _pendingTab = tab;
        StateHasChanged();
    }
    
    public void OpenJsonDetailView(QueryResponseJsonDetail columnDetail)
    {
        // Unlike Open, this also records which query and column the JSON came from.
        _queryName = columnDetail.QueryName;
        _columnName = columnDetail.Column;
        _code = JsonSerializer.Serialize(
            JsonSerializer.Deserialize<object>(columnDetail.Json),
            new JsonSerializerOptions { WriteIndented = true });

        _pendingTab = JsonView;
        StateHasChanged();
    }

    
    protected async Task OpenJsonViewerDialog()
    {
        var options = GarvazoDialogs.CreateDefaultOptions();

        var parameters = new DialogParameters
        {
            { "ViewMode", _jsonViewerSelection },
            { "Json", _code }
        };

        // The dialog receives the current view mode and the already formatted JSON.
        await DialogService.ShowAsync<JsonDetailDialog>("Json Viewer", parameters, options);
    }
    
    public void OpenForeignKeyDetailView(ForeignKeyDetail foreignKeyDetail, List<ForeignKeyInfo>? availableForeignKeys = null)
    {
        _queryName = foreignKeyDetail.QueryName;
        // This is compared before _foreignKeyDetail is overwritten. On the first open the old
        // detail is null, so the flag is false unless the new SourceColumn is also null.
        _refreshForeignKey = _foreignKeyDetail?.SourceColumn == foreignKeyDetail.SourceColumn;
        _foreignKeyDetail = foreignKeyDetail;
        // A missing list becomes empty, so the viewer never gets null.
        _availableForeignKeys = availableForeignKeys ?? [];
        _pendingTab = ForeignKeyView;
        StateHasChanged();
    }

    private async Task OnForeignKeyChanged(ForeignKeyDetail newDetail)
    {
        _foreignKeyDetail = newDetail;
        // Refreshes right away instead of going through _pendingTab, so no tab switch or
        // ReInitialize happens.
        await _fkViewer?.RefreshData();
        StateHasChanged();
    }

    protected async Task OpenFkViewerDialog()
    {
    }
    
    public void Dispose()
    {
        // Unsubscribing stops QueryState from re-rendering this component after it is disposed.
        QueryState.StateChanged -= StateHasChanged;
        _queryName = "";
        _columnName = "";
        _code = "";
        _foreignKeyDetail = null;
        _availableForeignKeys = [];
    }
}
