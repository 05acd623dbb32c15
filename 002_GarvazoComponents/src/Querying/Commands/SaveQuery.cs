/*
 * Request record for saving, optionally carrying a QueryModel that defaults to null.
 */
namespace Garvazo.Components.Querying.Commands;

public record SaveQuery(QueryModel? Query = null);
