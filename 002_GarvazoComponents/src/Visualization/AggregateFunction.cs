/*
 * Aggregate function kinds; Count, listed first, is the default zero value.
 */
namespace Garvazo.Components.Visualization;

public enum AggregateFunction
{
    Count,
    Sum,
    Avg,
    Min,
    Max
}
