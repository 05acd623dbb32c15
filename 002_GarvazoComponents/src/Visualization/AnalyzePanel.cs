/*
 * Lets a user pick a grouping column, a measure column and an aggregate function for a query
 * result, then shows the aggregation as a chart. OnParametersSet asks the engine which columns of
 * the incoming Result can be grouped or measured and fills in default selections. The render tree
 * binds three selects to private fields through ValueChanged callbacks. The Analyze button calls
 * RunAggregation, which stores the engine's output in _result, and _result is passed to
 * ResultChart on the next render. Aggregation runs only on that click, and _result is kept when
 * Result changes.
 */
using Garvazo.Contracts.Queries;
using Garvazo.Engine.Aggregation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Garvazo.Components.Visualization;

public class AnalyzePanel : ComponentBase
{
    /// <summary>
    /// One engine per component instance serves both the column lists and the aggregation, so all
    /// three calls see the same rules for what counts as groupable or measurable.
    /// </summary>
    private readonly AggregationEngine _engine = new();

    private IReadOnlyList<string> _groupableColumns = Array.Empty<string>();
    private IReadOnlyList<string> _measurableColumns = Array.Empty<string>();
    private string? _groupByColumn;
    private string? _measureColumn;
    /// <summary>
    /// Starts at the enum's default value until the user picks another member in the Function
    /// select.
    /// </summary>
    private AggregateFunction _function;
    /// <summary>
    /// Null until the first Analyze click, so ResultChart is first rendered with a null Result.
    /// </summary>
    private AggregationResult? _result;

    /// <summary>
    /// EditorRequired only yields a build-time warning for callers; the null! initializer assumes
    /// the parent always supplies a value before OnParametersSet reads it.
    /// </summary>
    [Parameter, EditorRequired] public QueryResult Result { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals per source position so the renderer can match frames
        // between renders; each loop reuses the same numbers for every item it emits.
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Spacing", 3);
        builder.AddComponentParameter(2, "Class", "pa-4 h-100");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(panel =>
        {
            panel.OpenComponent<MudStack>(4);
            panel.AddComponentParameter(5, "Row", true);
            panel.AddComponentParameter(6, "Spacing", 2);
            panel.AddComponentParameter(7, "AlignItems", AlignItems.End);
            panel.AddAttribute(8, "ChildContent", (RenderFragment)(toolbar =>
            {
                toolbar.OpenComponent<MudSelect<string>>(9);
                toolbar.AddComponentParameter(10, "Label", "Group By");
                toolbar.AddComponentParameter(11, "Variant", Variant.Outlined);
                toolbar.AddComponentParameter(12, "Margin", Margin.Dense);
                toolbar.AddComponentParameter(13, "Style", "min-width: 180px;");
                toolbar.AddComponentParameter(14, "Value", _groupByColumn);
                // The callback only assigns the field, but because it is bound to this component,
                // handling it re-renders the panel, so the Analyze button's Disabled state is
                // recomputed right after a selection changes.
                toolbar.AddComponentParameter(15, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, value => _groupByColumn = value));
                toolbar.AddAttribute(16, "ChildContent", (RenderFragment)(items =>
                {
                    foreach (var col in _groupableColumns)
                    {
                        items.OpenComponent<MudSelectItem<string>>(17);
                        items.AddComponentParameter(18, "Value", col);
                        items.AddAttribute(19, "ChildContent", (RenderFragment)(text => text.AddContent(20, col)));
                        items.CloseComponent();
                    }
                }));
                toolbar.CloseComponent();

                toolbar.OpenComponent<MudSelect<string>>(22);
                toolbar.AddComponentParameter(23, "Label", "Measure");
                toolbar.AddComponentParameter(24, "Variant", Variant.Outlined);
                toolbar.AddComponentParameter(25, "Margin", Margin.Dense);
                toolbar.AddComponentParameter(26, "Style", "min-width: 180px;");
                toolbar.AddComponentParameter(27, "Value", _measureColumn);
                toolbar.AddComponentParameter(28, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, value => _measureColumn = value));
                toolbar.AddAttribute(29, "ChildContent", (RenderFragment)(items =>
                {
                    foreach (var col in _measurableColumns)
                    {
                        items.OpenComponent<MudSelectItem<string>>(30);
                        items.AddComponentParameter(31, "Value", col);
                        items.AddAttribute(32, "ChildContent", (RenderFragment)(text => text.AddContent(33, col)));
                        items.CloseComponent();
                    }
                }));
                toolbar.CloseComponent();

                toolbar.OpenComponent<MudSelect<AggregateFunction>>(35);
                toolbar.AddComponentParameter(36, "Label", "Function");
                toolbar.AddComponentParameter(37, "Variant", Variant.Outlined);
                toolbar.AddComponentParameter(38, "Margin", Margin.Dense);
                toolbar.AddComponentParameter(39, "Style", "min-width: 140px;");
                toolbar.AddComponentParameter(40, "Value", _function);
                toolbar.AddComponentParameter(41, "ValueChanged",
                    EventCallback.Factory.Create<AggregateFunction>(this, value => _function = value));
                toolbar.AddAttribute(42, "ChildContent", (RenderFragment)(items =>
                {
                    // Lists every defined member of AggregateFunction, so a new member shows up in
                    // the select without changes here.
                    foreach (var fn in Enum.GetValues<AggregateFunction>())
                    {
                        items.OpenComponent<MudSelectItem<AggregateFunction>>(43);
                        items.AddComponentParameter(44, "Value", fn);
                        items.AddAttribute(45, "ChildContent", (RenderFragment)(text => text.AddContent(46, fn)));
                        items.CloseComponent();
                    }
                }));
                toolbar.CloseComponent();

                toolbar.OpenComponent<MudButton>(48);
                toolbar.AddComponentParameter(49, "Color", Color.Primary);
                toolbar.AddComponentParameter(50, "Variant", Variant.Filled);
                toolbar.AddComponentParameter(51, "Size", Size.Small);
                toolbar.AddComponentParameter(52, "OnClick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, RunAggregation));
                // Uses CanRun, which also rejects an empty string, while RunAggregation itself
                // only guards against null.
                toolbar.AddComponentParameter(53, "Disabled", !CanRun);
                toolbar.AddAttribute(54, "ChildContent", (RenderFragment)(text => text.AddContent(55, "Analyze")));
                toolbar.CloseComponent();
            }));
            panel.CloseComponent();

            panel.OpenComponent<MudDivider>(57);
            panel.CloseComponent();

            panel.OpenElement(59, "div");
            panel.AddAttribute(60, "class", "flex-grow-1 overflow-auto");
            panel.OpenComponent<ResultChart>(61);
            // Passes the last stored aggregation, which may be null or may come from an earlier
            // Result.
            panel.AddComponentParameter(62, "Result", _result);
            panel.CloseComponent();
            panel.CloseElement();
        }));
        builder.CloseComponent();
    }

    protected override void OnParametersSet()
    {
        // Both column lists are rebuilt on every parameter update, before the checks below that
        // validate the current selections against them.
        _groupableColumns = _engine.GetGroupableColumns(Result);
        _measurableColumns = _engine.GetMeasurableColumns(Result);
        // Defaults fill empty selections and replace ones the new column lists no longer contain,
        // so a choice made earlier survives later parameter updates only while its column stays.
        if (_groupByColumn == null || !_groupableColumns.Contains(_groupByColumn))
            _groupByColumn = _groupableColumns.FirstOrDefault();
        if (_measureColumn == null || !_measurableColumns.Contains(_measureColumn))
            _measureColumn = _measurableColumns.FirstOrDefault();
    }

    /// <summary>
    /// True only when a grouping column is chosen; no measure column is needed, because
    /// RunAggregation falls back to the grouping column.
    /// </summary>
    private bool CanRun => !string.IsNullOrEmpty(_groupByColumn);

    private void RunAggregation()
    {
        if (_groupByColumn == null) return;
        // When no measure is selected, the grouping column is passed as the measure too. For
        // example, if Result has a groupable column "Region" but no measurable columns,
        // _measureColumn stays null and the call becomes Aggregate(Result, "Region", "Region",
        // _function).
        _result = _engine.Aggregate(Result, _groupByColumn, _measureColumn ?? _groupByColumn, _function);
    }
}
