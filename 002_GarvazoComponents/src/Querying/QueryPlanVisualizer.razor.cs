/*
 * Draws a query plan as a top-down tree diagram and tracks which plan node the user has selected.
 * Each time parameters are set with a non-null Plan, the provider for DatabaseType parses it. The
 * provider must implement IQueryPlanParsingProvider. When parsing succeeds, a fresh diagram is
 * built. LayoutNode creates positioned node models in post-order, and ConnectNodes then links each
 * parent's bottom port to its children's top ports. Diagram selection events update _selectedNode
 * and trigger a re-render.
 */
using Garvazo.Contracts.Database;
using Garvazo.Contracts.Queries;
using Blazor.Diagrams;
using Blazor.Diagrams.Core.Anchors;
using Blazor.Diagrams.Core.Geometry;
using Blazor.Diagrams.Core.Models;
using Blazor.Diagrams.Core.Models.Base;
using Blazor.Diagrams.Options;
using Microsoft.AspNetCore.Components;

namespace Garvazo.Components.Querying;

public partial class QueryPlanVisualizer : ComponentBase
{
    /// <summary>
    /// Created empty in OnInitialized, then replaced by RenderTree for every successfully parsed
    /// plan.
    /// </summary>
    private BlazorDiagram? _diagram;
    private QueryPlanTree? _planTree;
    private QueryPlanNode? _selectedNode;
    private QueryPlan? _shownPlan;

    /// <summary>
    /// Vertical spacing gives each node y = depth * 120, so the root sits at 0 and a grandchild at
    /// 240.
    /// </summary>
    private const int NodeVerticalSpacing = 120;
    private const int NodeHorizontalSpacing = 300;

    /// <summary>
    /// Built once and shared by every diagram this component creates, including the ones rebuilt in
    /// RenderTree.
    /// </summary>
    private readonly BlazorDiagramOptions _diagramOptions;

    [Parameter]
    public QueryPlan? Plan { get; set; }

    [Parameter]
    public DatabaseType DatabaseType { get; set; }

    [Inject]
    private IDatabaseProviderFactory ProviderFactory { get; set; } = default!;

    public QueryPlanVisualizer()
    {
        _diagramOptions = new BlazorDiagramOptions
        {
            AllowMultiSelection = false
        };
        _diagramOptions.Zoom.Enabled = true;
        _diagramOptions.Links.DefaultRouter = new Blazor.Diagrams.Core.Routers.NormalRouter();
        _diagramOptions.Links.DefaultPathGenerator = new Blazor.Diagrams.Core.PathGenerators.SmoothPathGenerator(125);
    }

    protected override void OnInitialized()
    {
        _diagram = new BlazorDiagram(_diagramOptions);
        _diagram.RegisterComponent<PlanNodeModel, PlanNodeWidget>();
    }

    protected override void OnParametersSet()
    {
        if (Plan is null)
            return;

        // A different plan drops the node selected in the previous one.
        if (Plan != _shownPlan) _selectedNode = null;
        _shownPlan = Plan;

        // When no parser is available, _planTree becomes null but the last drawn diagram is left
        // in place.
        _planTree = TryParsePlan();
        if (_planTree != null)
        {
            RenderTree();
        }
    }

    private QueryPlanTree? TryParsePlan()
    {
        var provider = ProviderFactory.GetProvider(DatabaseType);
        if (provider is IQueryPlanParsingProvider parsingProvider)
        {
            return parsingProvider.ParsePlan(Plan!);
        }

        return null;
    }

    private void RenderTree()
    {
        // A new diagram keeps nodes and links from an earlier plan from accumulating, and the
        // selection handler is attached to that new instance.
        _diagram = new BlazorDiagram(_diagramOptions);
        _diagram.RegisterComponent<PlanNodeModel, PlanNodeWidget>();
        _diagram.SelectionChanged += OnSelectionChanged;

        var diagramNodes = new Dictionary<QueryPlanNode, PlanNodeModel>();

        // Layout and create nodes using a tree-drawing algorithm
        LayoutNode(_planTree!.Root, 0, 0, diagramNodes);

        // Connect nodes with links
        ConnectNodes(_planTree.Root, diagramNodes);

        _diagram.Refresh();
    }

    /// <summary>
    /// Recursively lays out nodes so that each parent is centered above its children.
    /// Leaves are placed left-to-right, parents are centered over their subtree.
    /// Returns the x offset used by this subtree (right edge, for sibling spacing).
    /// </summary>
    private double LayoutNode(QueryPlanNode node, int depth, double xOffset,
        Dictionary<QueryPlanNode, PlanNodeModel> diagramNodes)
    {
        // A leaf takes the current offset, and the next node to its right starts one spacing
        // further on.
        if (node.Children.Count == 0)
        {
            var diagramNode = CreateDiagramNode(node, xOffset, depth);
            diagramNodes[node] = diagramNode;
            return xOffset + NodeHorizontalSpacing;
        }

        var subtreeStartX = xOffset;

        // First, lay out all children (post-order), passing xOffset so each child calculates
        // its own center from actual node positions
        foreach (var child in node.Children)
        {
            xOffset = LayoutNode(child, depth + 1, xOffset, diagramNodes);
        }

        // Center this parent over its children
        var childXs = node.Children.Select(c => diagramNodes[c].Position.X).ToList();
        // Only the first and last children count, so children at x 0, 300 and 600 put the parent
        // at 300.
        var centerX = (childXs.First() + childXs.Last()) / 2.0;

        var parentNode = CreateDiagramNode(node, centerX, depth);
        diagramNodes[node] = parentNode;

        // Return at least the start of subtree + one spacing, so parent's siblings don't overlap
        return Math.Max(xOffset, subtreeStartX + NodeHorizontalSpacing);
    }

    private PlanNodeModel CreateDiagramNode(QueryPlanNode node, double x, int depth)
    {
        // Cost is a share of the whole plan, so 25 out of a total of 100 gives 0.25. A
        // non-positive total gives 0 instead of dividing.
        var relativeCost = _planTree!.TotalCost > 0
            ? node.TotalCost / _planTree.TotalCost
            : 0;

        var diagramNode = new PlanNodeModel(node, relativeCost, new Point(x, depth * NodeVerticalSpacing));
        diagramNode.AddPort(PortAlignment.Top);
        diagramNode.AddPort(PortAlignment.Bottom);

        _diagram!.Nodes.Add(diagramNode);
        return diagramNode;
    }

    private void ConnectNodes(QueryPlanNode node, Dictionary<QueryPlanNode, PlanNodeModel> diagramNodes)
    {
        // A node without a model is skipped along with its whole subtree.
        if (!diagramNodes.TryGetValue(node, out var parentDiagram))
            return;

        foreach (var child in node.Children)
        {
            if (diagramNodes.TryGetValue(child, out var childDiagram))
            {
                var sourceAnchor = new SinglePortAnchor(parentDiagram.GetPort(PortAlignment.Bottom));
                var targetAnchor = new SinglePortAnchor(childDiagram.GetPort(PortAlignment.Top));

                _diagram!.Links.Add(new LinkModel(sourceAnchor, targetAnchor));
                // Linking happens before recursing, so the links are added in depth-first order
                // down the tree.
                ConnectNodes(child, diagramNodes);
            }
        }
    }

    private void OnSelectionChanged(SelectableModel model)
    {
        // Deselecting, or selecting any model that is not a plan node, clears the selection. The
        // change arrives from a diagram event, so StateHasChanged is called to re-render.
        if (model is PlanNodeModel planNode && model.Selected)
        {
            _selectedNode = planNode.PlanNode;
        }
        else
        {
            _selectedNode = null;
        }

        StateHasChanged();
    }

    /// <summary>
    /// Only the component's field is cleared here; the Selected flag on the diagram models is not
    /// touched.
    /// </summary>
    private void ClearSelection()
    {
        _selectedNode = null;
        StateHasChanged();
    }
}
