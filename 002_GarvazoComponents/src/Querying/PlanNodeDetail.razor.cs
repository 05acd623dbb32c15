/*
 * Shows the full detail of one query plan node in a raised panel: a header with the node's
 * operation and a close button, an optional target line, a table of cost and row figures, and an
 * optional properties section listing filter, join condition, sort key and any extra key/value
 * pairs. While Node is null nothing is rendered, not even the panel, so the parent can keep the
 * component mounted and just clear Node. The close button only invokes OnClose, so hiding the
 * panel is up to whatever handles that callback.
 */
using Garvazo.Contracts.Queries;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Garvazo.Components.Querying;

public class PlanNodeDetail : ComponentBase
{
    /// <summary>
    /// Added as a valueless attribute to every plain HTML element this component opens itself
    /// (tbody, tr, td, strong), so the component's isolated CSS rules match them; the MudBlazor
    /// components opened here don't get it.
    /// </summary>
    private const string CssScope = "b-000qzltml2";

    /// <summary>
    /// Plan node to show; null makes the component render nothing at all.
    /// </summary>
    [Parameter] public QueryPlanNode? Node { get; set; }
    
    /// <summary>
    /// Callback to close the detail panel.
    /// </summary>
    [Parameter] public EventCallback OnClose { get; set; }

    /// <summary>
    /// Builds the panel from nested child-content fragments: paper, then a vertical stack holding
    /// the header row, optional target, divider, figures table and optional properties block, in
    /// that order. Sequence numbers are fixed per call site, so conditional rows that appear or
    /// disappear between renders keep stable identities when the render tree is diffed.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Read once into a local so every nested fragment below renders from this same reference.
        var node = Node;
        if (node == null)
            return;

        builder.OpenComponent<MudPaper>(0);
        builder.AddComponentParameter(1, "Class", "plan-detail-panel");
        builder.AddComponentParameter(2, "Elevation", 4);
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(paper =>
        {
            paper.OpenComponent<MudStack>(4);
            paper.AddComponentParameter(5, "Spacing", 2);
            paper.AddComponentParameter(6, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<MudStack>(7);
                stack.AddComponentParameter(8, "Row", true);
                stack.AddComponentParameter(9, "AlignItems", AlignItems.Center);
                stack.AddComponentParameter(10, "Justify", Justify.SpaceBetween);
                stack.AddComponentParameter(11, "ChildContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<MudText>(12);
                    header.AddComponentParameter(13, "Typo", Typo.subtitle1);
                    header.AddComponentParameter(14, "ChildContent", (RenderFragment)(text => text.AddContent(15, node.Operation)));
                    header.CloseComponent();
                    header.OpenComponent<MudIconButton>(17);
                    header.AddComponentParameter(18, "Icon", Icons.Material.Filled.Close);
                    header.AddComponentParameter(19, "Size", Size.Small);
                    // MudIconButton's OnClick is typed for MouseEventArgs, so the parameterless
                    // OnClose is adapted here and the click's event args are dropped.
                    header.AddComponentParameter(20, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClose));
                    header.CloseComponent();
                }));
                stack.CloseComponent();

                // Only a null Target hides the line; an empty string still shows the bare "Target:
                // " label.
                if (node.Target != null)
                {
                    stack.OpenComponent<MudText>(21);
                    stack.AddComponentParameter(22, "Typo", Typo.body2);
                    stack.AddComponentParameter(23, "Class", "mud-text-secondary");
                    stack.AddComponentParameter(24, "ChildContent", (RenderFragment)(text =>
                    {
                        text.AddContent(25, "Target: ");
                        text.AddContent(26, node.Target);
                    }));
                    stack.CloseComponent();
                }

                stack.OpenComponent<MudDivider>(27);
                stack.CloseComponent();

                // Cost and estimated-row rows are always present; actual rows, actual time and
                // loops are each added only when their nullable value is set, so a plan without
                // runtime figures shows just three rows.
                stack.OpenComponent<MudSimpleTable>(29);
                stack.AddComponentParameter(30, "Dense", true);
                stack.AddComponentParameter(31, "Hover", true);
                stack.AddComponentParameter(32, "ChildContent", (RenderFragment)(table =>
                {
                    table.OpenElement(33, "tbody");
                    table.AddAttribute(34, CssScope);

                    table.OpenElement(35, "tr");
                    table.AddAttribute(36, CssScope);
                    // Label cells are fixed raw markup carrying the scope attribute; only the
                    // value cell is built element by element, because its text comes from the
                    // node.
                    table.AddMarkupContent(37, $"<td {CssScope}>Startup Cost</td>");
                    table.OpenElement(38, "td");
                    table.AddAttribute(39, CssScope);
                    // F2 gives two decimals, e.g. a cost of 1234.5 shows as 1234.50.
                    table.AddContent(40, node.StartupCost.ToString("F2"));
                    table.CloseElement();
                    table.CloseElement();

                    table.OpenElement(42, "tr");
                    table.AddAttribute(43, CssScope);
                    table.AddMarkupContent(44, $"<td {CssScope}>Total Cost</td>");
                    table.OpenElement(45, "td");
                    table.AddAttribute(46, CssScope);
                    table.AddContent(47, node.TotalCost.ToString("F2"));
                    table.CloseElement();
                    table.CloseElement();

                    table.OpenElement(49, "tr");
                    table.AddAttribute(50, CssScope);
                    table.AddMarkupContent(51, $"<td {CssScope}>Estimated Rows</td>");
                    table.OpenElement(52, "td");
                    table.AddAttribute(53, CssScope);
                    // N0 rounds to a whole number with group separators, e.g. 1234567 shows as
                    // 1,234,567 under an English culture.
                    table.AddContent(54, node.EstimatedRows.ToString("N0"));
                    table.CloseElement();
                    table.CloseElement();

                    if (node.ActualRows.HasValue)
                    {
                        table.OpenElement(55, "tr");
                        table.AddAttribute(56, CssScope);
                        table.AddMarkupContent(57, $"<td {CssScope}>Actual Rows</td>");
                        table.OpenElement(58, "td");
                        table.AddAttribute(59, CssScope);
                        table.AddContent(60, node.ActualRows.Value.ToString("N0"));
                        table.CloseElement();
                        table.CloseElement();
                    }

                    if (node.ActualTime.HasValue)
                    {
                        table.OpenElement(61, "tr");
                        table.AddAttribute(62, CssScope);
                        table.AddMarkupContent(63, $"<td {CssScope}>Actual Time</td>");
                        table.OpenElement(64, "td");
                        table.AddAttribute(65, CssScope);
                        // Three decimals plus the unit, e.g. 12.3456 shows as "12.346 ms".
                        table.AddContent(66, $"{node.ActualTime.Value:F3} ms");
                        table.CloseElement();
                        table.CloseElement();
                    }

                    if (node.Loops.HasValue)
                    {
                        table.OpenElement(67, "tr");
                        table.AddAttribute(68, CssScope);
                        table.AddMarkupContent(69, $"<td {CssScope}>Loops</td>");
                        table.OpenElement(70, "td");
                        table.AddAttribute(71, CssScope);
                        // Passed without a format string, so the count shows in default
                        // formatting, e.g. 3.
                        table.AddContent(72, node.Loops.Value);
                        table.CloseElement();
                        table.CloseElement();
                    }

                    table.CloseElement();
                }));
                stack.CloseComponent();

                // The whole block, including its divider and heading, is skipped when there is no
                // filter, join condition or sort key and Properties is empty. Properties must not
                // be null, since its Count is read here.
                if (node.Filter != null || node.JoinCondition != null || node.SortKey != null || node.Properties.Count > 0)
                {
                    stack.OpenComponent<MudDivider>(73);
                    stack.CloseComponent();

                    stack.OpenComponent<MudText>(75);
                    stack.AddComponentParameter(76, "Typo", Typo.subtitle2);
                    stack.AddComponentParameter(77, "ChildContent", (RenderFragment)(text => text.AddContent(78, "Properties")));
                    stack.CloseComponent();

                    if (node.Filter != null)
                    {
                        stack.OpenComponent<MudText>(79);
                        stack.AddComponentParameter(80, "Typo", Typo.body2);
                        stack.AddComponentParameter(81, "ChildContent", (RenderFragment)(text =>
                        {
                            // The label is fixed markup, while the filter text goes through
                            // AddContent, so it is encoded as text rather than parsed as HTML.
                            text.AddMarkupContent(82, $"<strong {CssScope}>Filter:</strong> ");
                            text.AddContent(83, node.Filter);
                        }));
                        stack.CloseComponent();
                    }

                    if (node.JoinCondition != null)
                    {
                        stack.OpenComponent<MudText>(84);
                        stack.AddComponentParameter(85, "Typo", Typo.body2);
                        stack.AddComponentParameter(86, "ChildContent", (RenderFragment)(text =>
                        {
                            text.AddMarkupContent(87, $"<strong {CssScope}>Join Condition:</strong> ");
                            text.AddContent(88, node.JoinCondition);
                        }));
                        stack.CloseComponent();
                    }

                    if (node.SortKey != null)
                    {
                        stack.OpenComponent<MudText>(89);
                        stack.AddComponentParameter(90, "Typo", Typo.body2);
                        stack.AddComponentParameter(91, "ChildContent", (RenderFragment)(text =>
                        {
                            text.AddMarkupContent(92, $"<strong {CssScope}>Sort Key:</strong> ");
                            text.AddContent(93, node.SortKey);
                        }));
                        stack.CloseComponent();
                    }

                    // Each extra pair gets its own line after the three named ones, in the
                    // collection's enumeration order, e.g. a pair with key "Workers" and value "4"
                    // shows as "Workers: 4". The foreach variable is fresh on each iteration, so
                    // each fragment captures its own pair.
                    foreach (var prop in node.Properties)
                    {
                        stack.OpenComponent<MudText>(94);
                        stack.AddComponentParameter(95, "Typo", Typo.body2);
                        stack.AddComponentParameter(96, "ChildContent", (RenderFragment)(text =>
                        {
                            // Unlike the fixed labels, the key comes from data, so the strong
                            // element is built with AddContent instead of markup, keeping the key
                            // encoded.
                            text.OpenElement(97, "strong");
                            text.AddAttribute(98, CssScope);
                            text.AddContent(99, prop.Key);
                            text.AddContent(100, ":");
                            text.CloseElement();
                            text.AddContent(101, " ");
                            text.AddContent(102, prop.Value);
                        }));
                        stack.CloseComponent();
                    }
                }
            }));
            paper.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
