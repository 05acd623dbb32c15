using Blazor.Diagrams.Core.Geometry;
using Blazor.Diagrams.Core.Models;
using Garvazo.Contracts.Queries;

namespace Garvazo.Components.Querying;

/// <summary>
/// Diagram node carrying one plan step and its share of the plan's total cost.
/// </summary>
public class PlanNodeModel : NodeModel
{
    public PlanNodeModel(QueryPlanNode node, double relativeCost, Point position) : base(position)
    {
        PlanNode = node;
        RelativeCost = relativeCost;
    }

    public QueryPlanNode PlanNode { get; }

    /// <summary>
    /// Fraction of the plan's total cost, from 0 to 1.
    /// </summary>
    public double RelativeCost { get; }

    /// <summary>
    /// CSS class for the cost band: cost-low, cost-medium or cost-high.
    /// </summary>
    public string CostLevel => RelativeCost >= 0.6 ? "cost-high" : RelativeCost >= 0.3 ? "cost-medium" : "cost-low";

    /// <summary>
    /// True when actual rows are known and differ from the estimate by a factor of ten or more.
    /// </summary>
    public bool HasRowDiscrepancy
    {
        get
        {
            if (PlanNode.ActualRows is not { } actual)
                return false;
            double estimated = Math.Max(PlanNode.EstimatedRows, 1), act = Math.Max(actual, 1);
            return Math.Max(estimated, act) / Math.Min(estimated, act) >= 10;
        }
    }
}
