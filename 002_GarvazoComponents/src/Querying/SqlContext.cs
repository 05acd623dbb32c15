/*
 * Internal SQL position kinds; Unknown, listed first, is the default zero value.
 */
namespace Garvazo.Components.Querying;

internal enum SqlContext
{
    Unknown,
    TablePosition,
    ColumnPosition,
    DotQualified
}
