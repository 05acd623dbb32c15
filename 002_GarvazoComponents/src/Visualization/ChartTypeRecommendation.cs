/*
 * Chart type choices; Bar, listed first, is the default zero value.
 */
namespace Garvazo.Components.Visualization;

public enum ChartTypeRecommendation
{
    Bar,
    Pie,
    Line
}
