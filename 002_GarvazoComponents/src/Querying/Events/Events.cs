/*
 * Immutable event records for query changes, query runs, and transaction start and finish per
 * connection.
 */
using Garvazo.Contracts.Queries;

namespace Garvazo.Components.Querying.Events;

/// <summary>
/// Carries no data; the type alone signals the change.
/// </summary>
public record QueryChanged
{ }

public record QueryExecuted(QueryModel Query);

public record TransactionStarted(Guid ConnectionId, TransactionInfo Transaction);

public record TransactionFinished(Guid ConnectionId, TransactionInfo Transaction, bool IsCommitted);
