/*
 * Draws one query plan node as a compact card inside a diagram: operation and target, a cost bar,
 * row counts and at most one key property, followed by one port renderer per port. All figures
 * come from the PlanNodeModel passed in, which carries the plan node together with the cost level,
 * relative cost, row-discrepancy flag and ports used here.
 */
using Blazor.Diagrams.Components.Renderers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Garvazo.Components.Querying;

public class PlanNodeWidget : ComponentBase
{
    private const string CssScope = "b-xdvhpk38ka";

    /// <summary>
    /// Required: rendering dereferences it on its first line, so it must be set before the
    /// component renders.
    /// </summary>
    [Parameter] public PlanNodeModel Node { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // The cost level's string form is appended as a second class, e.g. a level of "high"
        // yields "plan-node high", letting the card's styling vary with cost.
        builder.AddAttribute(1, "class", "plan-node " + Node.CostLevel);
        builder.AddAttribute(2, CssScope);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "plan-node-header");
        builder.AddAttribute(5, CssScope);
        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", "plan-node-operation");
        builder.AddAttribute(8, CssScope);
        builder.AddContent(9, Node.PlanNode.Operation);
        builder.CloseElement();
        if (Node.PlanNode.Target != null)
        {
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "plan-node-target");
            builder.AddAttribute(12, CssScope);
            builder.AddContent(13, Node.PlanNode.Target);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "plan-node-cost-bar");
        builder.AddAttribute(17, CssScope);
        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "plan-node-cost-fill");
        // Bar width is RelativeCost as a whole percentage, e.g. 0.374 gives "width: 37%".
        builder.AddAttribute(20, "style", $"width: {Node.RelativeCost * 100:F0}%");
        builder.AddAttribute(21, CssScope);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "plan-node-stats");
        builder.AddAttribute(25, CssScope);
        builder.OpenElement(26, "span");
        builder.AddAttribute(27, "class", "plan-node-rows");
        builder.AddAttribute(28, CssScope);
        // With actual rows the card compares estimate and actual, e.g. "Est: 1,000 / Act: 52,000",
        // and adds the row-discrepancy class when the model flags it; otherwise only the estimate
        // shows.
        if (Node.PlanNode.ActualRows.HasValue)
        {
            builder.OpenElement(29, "span");
            builder.AddAttribute(30, "class", Node.HasRowDiscrepancy ? "row-discrepancy" : "");
            builder.AddAttribute(31, CssScope);
            builder.AddMarkupContent(32, "Est: ");
            builder.AddContent(33, Node.PlanNode.EstimatedRows.ToString("N0"));
            builder.AddContent(34, " / Act: ");
            builder.AddContent(35, Node.PlanNode.ActualRows.Value.ToString("N0"));
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(36, "span");
            builder.AddAttribute(37, CssScope);
            builder.AddContent(38, "Rows: ");
            builder.AddContent(39, Node.PlanNode.EstimatedRows.ToString("N0"));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // Only one property fits on the card; GetKeyProperty decides which one.
        var keyProperty = GetKeyProperty();
        if (keyProperty != null)
        {
            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "plan-node-property");
            builder.AddAttribute(42, CssScope);
            builder.AddContent(43, keyProperty);
            builder.CloseElement();
        }

        // The ports give the links between a node and its children their ends.
        foreach (var port in Node.Ports)
        {
            builder.OpenComponent<PortRenderer>(44);
            // Keying by port lets Blazor match each PortRenderer to its own port across renders,
            // so adding or removing a port doesn't hand an existing renderer a different port.
            builder.SetKey(port);
            builder.AddComponentParameter(45, "Port", port);
            builder.AddComponentParameter(46, "Class", "plan-node-port");
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Returns the first one present of filter, join condition and sort key, in that order, e.g. a
    /// node with both a filter and a sort key shows only "Filter: ..."; when none is set it returns
    /// null and the property line is left out.
    /// </summary>
    private string? GetKeyProperty()
    {
        if (Node.PlanNode.Filter != null)
            return $"Filter: {Node.PlanNode.Filter}";
        if (Node.PlanNode.JoinCondition != null)
            return $"Cond: {Node.PlanNode.JoinCondition}";
        if (Node.PlanNode.SortKey != null)
            return $"Sort: {Node.PlanNode.SortKey}";
        return null;
    }
}
