/*
 * Save-as request record; same shape as SaveQuery, query null when omitted.
 */
namespace Garvazo.Components.Querying.Commands;

public record SaveQueryAs(QueryModel? Query = null);
