using Garvazo.Components.Querying;

namespace Garvazo.Components.Connections.Commands;

/// <summary>
/// Commits the query's open transaction.
/// </summary>
public record CommitTransaction(QueryModel Query);
