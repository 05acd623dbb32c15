/*
 * Search result kinds; Connection, listed first, is the default zero value.
 */
namespace Garvazo.Components.Search;

public enum ResultKind
{
    Connection,
    Database,
    Table,
    Query
}
