using Garvazo.Contracts.Queries;

namespace Garvazo.Components.Querying.Events;

/// <summary>
/// Carries no payload, so handlers must read the current query text themselves.
/// </summary>
public record QueryChanged
{ }

public record QueryExecuted(QueryModel Query);

public record TransactionStarted(System.Guid ConnectionId, TransactionInfo Transaction);

public record TransactionFinished(System.Guid ConnectionId, TransactionInfo Transaction, bool IsCommitted);
