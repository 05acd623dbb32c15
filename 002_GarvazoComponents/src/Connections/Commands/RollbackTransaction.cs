/*
 * Immutable command carrying one QueryModel; two instances with equal queries compare equal.
 */
using Garvazo.Components.Querying;

namespace Garvazo.Components.Connections.Commands;

public record RollbackTransaction(QueryModel Query);
