/*
 * Turns an aggregation result into a single chart series, and takes the chart type from the
 * result's recommendation only when a different result instance arrives.
 */
using Microsoft.AspNetCore.Components;
using Garvazo.Engine.Aggregation;
using MudBlazor;

namespace Garvazo.Components.Visualization;

public partial class ResultChart : ComponentBase
{
    [Parameter]
    public AggregationResult? Result { get; set; }

    /// <summary>
    /// Bar is the starting type and the fallback for unmatched recommendations.
    /// </summary>
    private ChartType _chartType = ChartType.Bar;
    private List<ChartSeries<double>> _series = new();
    private AggregationResult? _previousResult;

    protected override void OnParametersSet()
    {
        if (Result is not null && Result.Values is { Length: > 0 })
        {
            // Checked by reference, so parameter updates that pass the same result keep the
            // current chart type.
            if (!ReferenceEquals(Result, _previousResult))
            {
                _chartType = Result.RecommendedChartType switch
                {
                    ChartTypeRecommendation.Bar => ChartType.Bar,
                    ChartTypeRecommendation.Pie => ChartType.Pie,
                    ChartTypeRecommendation.Line => ChartType.Line,
                    _ => ChartType.Bar,
                };
                _previousResult = Result;
            }

            _series = new List<ChartSeries<double>>
            {
                new(Result.Values)
                {
                    // For example, Function Sum and MeasureColumn Price give "Sum of Price".
                    Name = $"{Result.Function} of {Result.MeasureColumn}",
                },
            };
        }
        else
        {
            // A null or empty result clears the series but leaves _previousResult unchanged.
            _series = new List<ChartSeries<double>>();
        }
    }
}
