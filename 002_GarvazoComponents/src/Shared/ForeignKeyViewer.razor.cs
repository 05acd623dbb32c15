using Garvazo.Components.ForeignKeys;
using Garvazo.Components.RequestContextPanel;
using Garvazo.Components.Theme;
using Garvazo.Contracts.Database;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Garvazo.Components.Shared;

/// <summary>
/// Shows one foreign key of a row, loads the referenced row and renders it as indented JSON, with
/// an optional picker when the row has several foreign keys.
/// </summary>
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

    private JsonViewer? _jsonViewer;
    private bool _isLoading;
    private string? _error;
    private string? _rowJson;
    private string _viewMode = "pretty";
    private string _selectedFkColumn = "";
    private string _fetchedFkColumn = "";

    /// <summary>
    /// A fetch runs only when SourceColumn differs from the last one seen, so parent re-renders
    /// with the same column do not refetch; a changed value on the same column is picked up only
    /// through RefreshData.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // While Detail is null nothing is fetched and the body falls through to "No data
        // available".
        if (Detail != null && _fetchedFkColumn != Detail.SourceColumn)
        {
            _selectedFkColumn = _fetchedFkColumn = Detail.SourceColumn;
            await FetchReferencedRow();
        }
        await base.OnParametersSetAsync();
    }

    /// <summary>
    /// Resets the view to the loading state, queries the referenced row and ends in exactly one of
    /// three states: JSON, error text, or neither.
    /// </summary>
    private async Task FetchReferencedRow()
    {
        // Called from RefreshData as well, which a parent may invoke before Detail is set.
        if (Detail == null) return;

        _isLoading = true;
        _error = null;
        // Clearing the old result first keeps a failed or empty fetch from showing the previous
        // row under the new key.
        _rowJson = null;
        // Renders the spinner before the await, since the UI would otherwise stay on the old state
        // until the fetch finishes.
        StateHasChanged();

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

            // A null result means no matching row, which is shown as an error instead of leaving
            // the panel blank.
            if (row != null)
            {
                var jsonOptions = new System.Text.Json.JsonSerializerOptions { WriteIndented = true };
                _rowJson = System.Text.Json.JsonSerializer.Serialize(row, jsonOptions);
            }
            else
            {
                // Example message: "No row found in Orders where Id = 42".
                _error = $"No row found in {Detail.ReferencedTable} where {Detail.ReferencedColumn} = {Detail.ForeignKeyValue}";
            }
        }
        catch (Exception ex)
        {
            // Any exception, not only database errors, is shown in the panel instead of
            // propagating to the renderer.
            _error = $"Failed to fetch referenced row: {ex.Message}";
        }
        finally
        {
            // Runs on success and failure alike so the spinner never stays on.
            _isLoading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// No effect until a JsonViewer has been rendered and captured, which happens only after a
    /// successful fetch.
    /// </summary>
    public void ReInitialize()
    {
        _jsonViewer?.ReInitializeTree();
    }

    /// <summary>
    /// Refetches for the current Detail regardless of whether the column changed.
    /// </summary>
    public async Task RefreshData()
    {
        await FetchReferencedRow();
    }

    /// <summary>
    /// Updates the picker immediately but fetches nothing itself; the parent must pass back a new
    /// Detail, whose changed SourceColumn then triggers the fetch in OnParametersSetAsync.
    /// </summary>
    private async Task OnFkColumnChanged(string newColumn)
    {
        // The picker shows the new column at once; OnParametersSetAsync compares against the
        // column last fetched, so the Detail that the parent hands back is still fetched.
        _selectedFkColumn = newColumn;

        // Takes the first match, so if two entries share a ColumnName the later ones are
        // unreachable.
        var selectedFk = AvailableForeignKeys.FirstOrDefault(fk => fk.ColumnName == newColumn);
        if (selectedFk != null && Detail != null)
        {
            // Keeps ConnectionId, DatabaseName and ForeignKeyValue from the current Detail; only
            // the column and its target change.
            var updated = Detail with
            {
                SourceColumn = selectedFk.ColumnName,
                ReferencedTable = selectedFk.ReferencedTable,
                ReferencedColumn = selectedFk.ReferencedColumn
            };
            await OnForeignKeyChanged.InvokeAsync(updated);
        }
    }

    private async Task OnExpand()
    {
        await OnExpandClick.InvokeAsync();
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<global::MudBlazor.MudStack>(0);
        __builder.AddComponentParameter(1, "AlignItems", (object?)global::MudBlazor.AlignItems.Center);
        __builder.AddComponentParameter(2, "Row", (object)true);
        __builder.AddComponentParameter(3, "Spacing", (object)3);
        __builder.AddComponentParameter(4, "Class", "px-4 overflow-y-auto");
        __builder.AddAttribute(5, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.OpenComponent<global::MudBlazor.MudStack>(6);
            __builder2.AddComponentParameter(7, "Spacing", (object)0);
            __builder2.AddAttribute(8, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                __builder3.OpenComponent<global::MudBlazor.MudText>(9);
                __builder3.AddComponentParameter(10, "Typo", (object)Typo.caption);
                __builder3.AddAttribute(11, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    __builder4.AddContent(12, "Foreign Key");
                }
                ));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(13, "\r\n        ");
                __builder3.OpenComponent<global::MudBlazor.MudText>(14);
                __builder3.AddComponentParameter(15, "Class", "mud-text-secondary");
                __builder3.AddAttribute(16, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    __builder4.AddContent(17, Detail?.SourceColumn);
                    __builder4.AddMarkupContent(18, " → ");
                    __builder4.AddContent(19, Detail?.ReferencedTable);
                    __builder4.AddContent(20, ".");
                    __builder4.AddContent(21, Detail?.ReferencedColumn);
                }
                ));
                __builder3.CloseComponent();
            }
            ));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(22, "\r\n    ");
            __builder2.OpenComponent<global::MudBlazor.MudSpacer>(23);
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(24, "\r\n    ");
            __builder2.OpenComponent<global::MudBlazor.MudChip<string>>(25);
            __builder2.AddComponentParameter(26, "Size", (object?)global::MudBlazor.Size.Small);
            __builder2.AddComponentParameter(27, "Color", (object?)global::MudBlazor.Color.Primary);
            __builder2.AddComponentParameter(28, "Variant", (object?)Variant.Outlined);
            __builder2.AddAttribute(29, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                __builder3.AddContent(30, Detail?.ForeignKeyValue);
            }
            ));
            __builder2.CloseComponent();
            if (ShowExpandButton)
            {
                __builder2.OpenComponent<Garvazo.Components.Shared.GarvazoIconButton>(31);
                __builder2.AddComponentParameter(32, "Class", "mr-4");
                __builder2.AddComponentParameter(33, "Tooltip", "Expand");
                __builder2.AddComponentParameter(34, "OnClick", (object)EventCallback.Factory.Create(this, OnExpand));
                __builder2.AddComponentParameter(35, "Icon", (object)GarvazoIcons.ExpandContent);
                __builder2.CloseComponent();
            }
        }
        ));
        __builder.CloseComponent();
        // The picker appears only when there is more than one foreign key to choose from.
        if (AvailableForeignKeys.Count > 1)
        {
            __builder.OpenComponent<global::MudBlazor.MudStack>(36);
            __builder.AddComponentParameter(37, "Class", "px-4 pt-2");
            __builder.AddAttribute(38, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenComponent<global::MudBlazor.MudSelect<string>>(39);
                __builder2.AddComponentParameter(40, "Value", (object?)_selectedFkColumn);
                __builder2.AddComponentParameter(41, "ValueChanged", (object?)EventCallback.Factory.Create<string>(this, OnFkColumnChanged));
                __builder2.AddComponentParameter(42, "Label", "Select Foreign Key");
                __builder2.AddComponentParameter(43, "Dense", (object?)true);
                __builder2.AddComponentParameter(44, "Margin", (object?)global::MudBlazor.Margin.Dense);
                __builder2.AddComponentParameter(45, "Variant", (object?)global::MudBlazor.Variant.Outlined);
                __builder2.AddAttribute(46, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    foreach (var fk in AvailableForeignKeys)
                    {
                        __builder3.OpenComponent<global::MudBlazor.MudSelectItem<string>>(47);
                        __builder3.AddComponentParameter(48, "Value", (object?)fk.ColumnName);
                        __builder3.AddAttribute(49, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                            __builder4.AddContent(50, fk.ColumnName);
                            __builder4.AddMarkupContent(51, " → ");
                            __builder4.AddContent(52, fk.ReferencedTable);
                        }
                        ));
                        __builder3.CloseComponent();
                    }
                }
                ));
                __builder2.CloseComponent();
            }
            ));
            __builder.CloseComponent();
        }
        __builder.OpenComponent<global::MudBlazor.MudStack>(53);
        __builder.AddComponentParameter(54, "Class", "pa-2 h-100 w-100");
        __builder.AddAttribute(55, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            // Order matters: loading wins over an error, and an error wins over any JSON.
            if (_isLoading)
            {
                __builder2.OpenComponent<global::MudBlazor.MudStack>(56);
                __builder2.AddComponentParameter(57, "AlignItems", (object?)global::MudBlazor.AlignItems.Center);
                __builder2.AddComponentParameter(58, "Justify", (object?)global::MudBlazor.Justify.Center);
                __builder2.AddComponentParameter(59, "Class", "h-100");
                __builder2.AddAttribute(60, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.OpenComponent<global::MudBlazor.MudProgressCircular>(61);
                    __builder3.AddComponentParameter(62, "Indeterminate", (object)true);
                    __builder3.AddComponentParameter(63, "Color", (object)global::MudBlazor.Color.Primary);
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(64, "\r\n            ");
                    __builder3.OpenComponent<global::MudBlazor.MudText>(65);
                    __builder3.AddComponentParameter(66, "Typo", (object)Typo.body2);
                    __builder3.AddComponentParameter(67, "Class", "mud-text-secondary");
                    __builder3.AddAttribute(68, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.AddContent(69, "Loading referenced row...");
                    }
                    ));
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
            }
            else if (!string.IsNullOrEmpty(_error))
            {
                __builder2.OpenComponent<global::MudBlazor.MudAlert>(70);
                __builder2.AddComponentParameter(71, "Severity", (object?)global::MudBlazor.Severity.Error);
                __builder2.AddComponentParameter(72, "Class", "ma-2");
                __builder2.AddAttribute(73, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.AddContent(74, _error);
                }
                ));
                __builder2.CloseComponent();
            }
            else if (!string.IsNullOrEmpty(_rowJson))
            {
                __builder2.OpenComponent<Garvazo.Components.Shared.JsonViewer>(75);
                __builder2.AddComponentParameter(76, "Json", (object?)_rowJson);
                __builder2.AddComponentParameter(77, "ViewMode", (object?)_viewMode);
                __builder2.AddComponentParameter(78, "ColumnName", (object?)Detail?.ReferencedTable);
                __builder2.AddComponentParameter(79, "ShowExpandButton", (object?)false);
                // The view mode lives here rather than in JsonViewer so it survives the viewer
                // being removed and rebuilt on the next fetch.
                __builder2.AddComponentParameter(80, "ViewModeChanged", (object?)EventCallback.Factory.Create<string>(this, new System.Action<string>((string mode) =>
                        {
                            _viewMode = mode;
                            StateHasChanged();
                        })));
                // The reference stays pointing at the last viewer even after a loading or error
                // state removes it from the tree.
                __builder2.AddComponentReferenceCapture(81, (__value) => {
                    _jsonViewer = (Garvazo.Components.Shared.JsonViewer)__value;
                }
                );
                __builder2.CloseComponent();
            }
            else
            {
                __builder2.OpenComponent<global::MudBlazor.MudText>(82);
                __builder2.AddComponentParameter(83, "Typo", (object?)Typo.body2);
                __builder2.AddComponentParameter(84, "Class", "mud-text-secondary pa-4");
                __builder2.AddAttribute(85, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.AddContent(86, "No data available");
                }
                ));
                __builder2.CloseComponent();
            }
        }
        ));
        __builder.CloseComponent();
    }
}
