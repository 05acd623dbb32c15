/*
 * Record carrying an optional QueryModel, which is null when constructed without arguments.
 */
namespace Garvazo.Components.Querying.Commands;

public record CopyQueryToClipboard(QueryModel? Query = null);
