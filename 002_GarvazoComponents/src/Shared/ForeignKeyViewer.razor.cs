/*
 * Shows the database row that a foreign key value points to. When the parent supplies a Detail
 * whose SourceColumn differs from the one last fetched, OnParametersSetAsync fetches the row
 * through the injected IForeignKeyService and serializes it to indented JSON. The body then shows
 * a spinner, an error, a JsonViewer or a placeholder. When more than one foreign key is available,
 * a picker sends a changed copy of Detail back through OnForeignKeyChanged. The parent then hands
 * that copy back as the new Detail, which starts the next fetch. RefreshData and ReInitialize let
 * the parent force a refetch or reset the JSON tree.
 */
using Garvazo.Components.ForeignKeys;
using Garvazo.Components.RequestContextPanel;
using Garvazo.Components.Theme;
using Garvazo.Contracts.Database;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Garvazo.Components.Shared;

public class ForeignKeyViewer : ComponentBase
{
    [Inject]
    private IForeignKeyService ForeignKeyService { get; set; } = null!;

    [Parameter]
    public ForeignKeyDetail? Detail { get; set; }

    [Parameter]
    public List<ForeignKeyInfo> AvailableForeignKeys { get; set; } = [];

    [Parameter]
    public EventCallback OnExpandClick { get; set; }

    [Parameter]
    public EventCallback<ForeignKeyDetail> OnForeignKeyChanged { get; set; }

    [Parameter]
    public bool ShowExpandButton { get; set; } = true;

    /// <summary>
    /// Set by the reference capture when the JsonViewer renders. It stays null until JSON has been
    /// shown at least once.
    /// </summary>
    private JsonViewer? _jsonViewer;
    private bool _isLoading;
    private string? _error;
    private string? _rowJson;
    /// <summary>
    /// Kept here and passed back to the JsonViewer on each render, so the chosen view mode survives
    /// re-renders. It starts as "pretty".
    /// </summary>
    private string _viewMode = "pretty";
    /// <summary>
    /// _selectedFkColumn drives the picker's displayed value. _fetchedFkColumn records the source
    /// column whose row was last fetched.
    /// </summary>
    private string _selectedFkColumn = "";
    private string _fetchedFkColumn = "";

    protected override async Task OnParametersSetAsync()
    {
        // Fetching depends only on SourceColumn. A new Detail with the same SourceColumn but other
        // values does not refetch; RefreshData does that. A null Detail leaves the previous state
        // on screen.
        if (Detail != null && _fetchedFkColumn != Detail.SourceColumn)
        {
            // Both fields are set before the await. A parameter update that arrives during the
            // fetch for the same column therefore does not start a second fetch.
            _selectedFkColumn = _fetchedFkColumn = Detail.SourceColumn;
            await FetchReferencedRow();
        }
        await base.OnParametersSetAsync();
    }

    private async Task FetchReferencedRow()
    {
        if (Detail == null) return;

        // The old result and error are cleared and a render is requested before the await, so the
        // spinner shows while the service call runs.
        _isLoading = true;
        _error = null;
        _rowJson = null;
        StateHasChanged();

        // Keeps the Detail instance this fetch started with, so that a newer Detail set during the
        // await can be detected afterwards.
        var detail = Detail;
        try
        {
            var row = await ForeignKeyService.FetchReferencedRowAsync(
                Detail.ConnectionId,
                Detail.DatabaseName,
                Detail.ReferencedTable,
                Detail.ReferencedColumn,
                Detail.ForeignKeyValue
            );
            // A parent that hands back a new Detail while this fetch runs starts another fetch;
            // the older result is dropped.
            if (detail != Detail) return;

            if (row != null)
            {
                // WriteIndented gives multi-line JSON for the viewer.
                var jsonOptions = new System.Text.Json.JsonSerializerOptions { WriteIndented = true };
                _rowJson = System.Text.Json.JsonSerializer.Serialize(row, jsonOptions);
            }
            else
            {
                // A null row is not an exception; it becomes an error message naming the table,
                // column and value that were searched.
                _error = $"No row found in {Detail.ReferencedTable} where {Detail.ReferencedColumn} = {Detail.ForeignKeyValue}";
            }
        }
        catch (Exception ex)
        {
            // Any exception from the service or the serializer is turned into message text shown
            // in the alert and is not rethrown.
            _error = $"Failed to fetch referenced row: {ex.Message}";
        }
        finally
        {
            // The finally block runs on every path, including the early return for a superseded
            // fetch, and requests a render so the spinner is replaced.
            _isLoading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Does nothing while no JsonViewer has been rendered, because the null-conditional call skips
    /// it.
    /// </summary>
    public void ReInitialize()
    {
        _jsonViewer?.ReInitializeTree();
    }

    /// <summary>
    /// Refetches the current Detail without the column comparison that OnParametersSetAsync makes,
    /// so the same column can be reloaded.
    /// </summary>
    public async Task RefreshData()
    {
        await FetchReferencedRow();
    }

    private async Task OnFkColumnChanged(string newColumn)
    {
        // The picker shows the new column at once; OnParametersSetAsync compares against the
        // column last fetched, so the Detail that the parent hands back is still fetched.
        _selectedFkColumn = newColumn;

        // Looks up the picked column by ColumnName. If no entry matches or Detail is null, only
        // the picker's display changes and the parent is not notified.
        var selectedFk = AvailableForeignKeys.FirstOrDefault(fk => fk.ColumnName == newColumn);
        if (selectedFk != null && Detail != null)
        {
            // A record copy in which only the source column and its referenced table and column
            // are replaced. ConnectionId, DatabaseName and ForeignKeyValue are carried over from
            // the current Detail.
            var updated = Detail with
            {
                SourceColumn = selectedFk.ColumnName,
                ReferencedTable = selectedFk.ReferencedTable,
                ReferencedColumn = selectedFk.ReferencedColumn
            };
            // Nothing is fetched here. A fetch happens only if the parent passes this copy back as
            // Detail, because its new SourceColumn then differs from _fetchedFkColumn.
            await OnForeignKeyChanged.InvokeAsync(updated);
        }
    }

    private async Task OnExpand()
    {
        await OnExpandClick.InvokeAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "AlignItems", AlignItems.Center);
        builder.AddComponentParameter(2, "Row", true);
        builder.AddComponentParameter(3, "Spacing", 3);
        builder.AddComponentParameter(4, "Class", "px-4 overflow-y-auto");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(header => {
            header.OpenComponent<MudStack>(6);
            header.AddComponentParameter(7, "Spacing", 0);
            header.AddAttribute(8, "ChildContent", (RenderFragment)(column => {
                column.OpenComponent<MudText>(9);
                column.AddComponentParameter(10, "Typo", Typo.caption);
                column.AddAttribute(11, "ChildContent", (RenderFragment)(text => {
                    text.AddContent(12, "Foreign Key");
                }
                ));
                column.CloseComponent();
                column.AddMarkupContent(13, "\r\n        ");
                column.OpenComponent<MudText>(14);
                column.AddComponentParameter(15, "Class", "mud-text-secondary");
                column.AddAttribute(16, "ChildContent", (RenderFragment)(text => {
                    text.AddContent(17, Detail?.SourceColumn);
                    text.AddMarkupContent(18, " → ");
                    text.AddContent(19, Detail?.ReferencedTable);
                    text.AddContent(20, ".");
                    text.AddContent(21, Detail?.ReferencedColumn);
                }
                ));
                column.CloseComponent();
            }
            ));
            header.CloseComponent();
            header.AddMarkupContent(22, "\r\n    ");
            header.OpenComponent<MudSpacer>(23);
            header.CloseComponent();
            header.AddMarkupContent(24, "\r\n    ");
            header.OpenComponent<MudChip<string>>(25);
            header.AddComponentParameter(26, "Size", Size.Small);
            header.AddComponentParameter(27, "Color", Color.Primary);
            header.AddComponentParameter(28, "Variant", Variant.Outlined);
            header.AddAttribute(29, "ChildContent", (RenderFragment)(chip => {
                chip.AddContent(30, Detail?.ForeignKeyValue);
            }
            ));
            header.CloseComponent();
            // ShowExpandButton defaults to true. A host can turn it off to hide the expand button.
            if (ShowExpandButton)
            {
                header.OpenComponent<GarvazoIconButton>(31);
                header.AddComponentParameter(32, "Class", "mr-4");
                header.AddComponentParameter(33, "Tooltip", "Expand");
                header.AddComponentParameter(34, "OnClick", EventCallback.Factory.Create(this, OnExpand));
                header.AddComponentParameter(35, "Icon", GarvazoIcons.ExpandContent);
                header.CloseComponent();
            }
        }
        ));
        builder.CloseComponent();
        // With zero or one available foreign key there is nothing to choose from, so the picker is
        // not rendered.
        if (AvailableForeignKeys.Count > 1)
        {
            builder.OpenComponent<MudStack>(36);
            builder.AddComponentParameter(37, "Class", "px-4 pt-2");
            builder.AddAttribute(38, "ChildContent", (RenderFragment)(picker => {
                picker.OpenComponent<MudSelect<string>>(39);
                picker.AddComponentParameter(40, "Value", _selectedFkColumn);
                // Value comes from _selectedFkColumn rather than Detail, so the picker shows the
                // chosen column before the parent responds.
                picker.AddComponentParameter(41, "ValueChanged", EventCallback.Factory.Create<string>(this, OnFkColumnChanged));
                picker.AddComponentParameter(42, "Label", "Select Foreign Key");
                picker.AddComponentParameter(43, "Dense", true);
                picker.AddComponentParameter(44, "Margin", Margin.Dense);
                picker.AddComponentParameter(45, "Variant", Variant.Outlined);
                picker.AddAttribute(46, "ChildContent", (RenderFragment)(items => {
                    foreach (var fk in AvailableForeignKeys)
                    {
                        items.OpenComponent<MudSelectItem<string>>(47);
                        items.AddComponentParameter(48, "Value", fk.ColumnName);
                        items.AddAttribute(49, "ChildContent", (RenderFragment)(text => {
                            text.AddContent(50, fk.ColumnName);
                            text.AddMarkupContent(51, " → ");
                            text.AddContent(52, fk.ReferencedTable);
                        }
                        ));
                        items.CloseComponent();
                    }
                }
                ));
                picker.CloseComponent();
            }
            ));
            builder.CloseComponent();
        }
        builder.OpenComponent<MudStack>(53);
        builder.AddComponentParameter(54, "Class", "pa-2 h-100 w-100");
        builder.AddAttribute(55, "ChildContent", (RenderFragment)(body => {
            // Loading takes priority over an error, and an error over JSON. Because a fetch clears
            // both _error and _rowJson when it starts, at most one of them is set afterwards.
            if (_isLoading)
            {
                body.OpenComponent<MudStack>(56);
                body.AddComponentParameter(57, "AlignItems", AlignItems.Center);
                body.AddComponentParameter(58, "Justify", Justify.Center);
                body.AddComponentParameter(59, "Class", "h-100");
                body.AddAttribute(60, "ChildContent", (RenderFragment)(loading => {
                    loading.OpenComponent<MudProgressCircular>(61);
                    loading.AddComponentParameter(62, "Indeterminate", true);
                    loading.AddComponentParameter(63, "Color", Color.Primary);
                    loading.CloseComponent();
                    loading.AddMarkupContent(64, "\r\n            ");
                    loading.OpenComponent<MudText>(65);
                    loading.AddComponentParameter(66, "Typo", Typo.body2);
                    loading.AddComponentParameter(67, "Class", "mud-text-secondary");
                    loading.AddAttribute(68, "ChildContent", (RenderFragment)(text => {
                        text.AddContent(69, "Loading referenced row...");
                    }
                    ));
                    loading.CloseComponent();
                }
                ));
                body.CloseComponent();
            }
            else if (!string.IsNullOrEmpty(_error))
            {
                body.OpenComponent<MudAlert>(70);
                body.AddComponentParameter(71, "Severity", Severity.Error);
                body.AddComponentParameter(72, "Class", "ma-2");
                body.AddAttribute(73, "ChildContent", (RenderFragment)(alert => {
                    alert.AddContent(74, _error);
                }
                ));
                body.CloseComponent();
            }
            else if (!string.IsNullOrEmpty(_rowJson))
            {
                body.OpenComponent<JsonViewer>(75);
                body.AddComponentParameter(76, "Json", _rowJson);
                body.AddComponentParameter(77, "ViewMode", _viewMode);
                body.AddComponentParameter(78, "ColumnName", Detail?.ReferencedTable);
                body.AddComponentParameter(79, "ShowExpandButton", false);
                // The viewer reports mode changes here. Storing the mode and re-rendering feeds
                // the new mode back through the ViewMode parameter.
                body.AddComponentParameter(80, "ViewModeChanged", EventCallback.Factory.Create<string>(this, mode =>
                        {
                            _viewMode = mode;
                            StateHasChanged();
                        }));
                // Captures the rendered JsonViewer so that ReInitialize can reach it.
                body.AddComponentReferenceCapture(81, reference => {
                    _jsonViewer = (JsonViewer)reference;
                }
                );
                body.CloseComponent();
            }
            else
            {
                // Shown before the first fetch or while Detail is null, when no row or error
                // exists yet.
                body.OpenComponent<MudText>(82);
                body.AddComponentParameter(83, "Typo", Typo.body2);
                body.AddComponentParameter(84, "Class", "mud-text-secondary pa-4");
                body.AddAttribute(85, "ChildContent", (RenderFragment)(text => {
                    text.AddContent(86, "No data available");
                }
                ));
                body.CloseComponent();
            }
        }
        ));
        builder.CloseComponent();
    }
}
