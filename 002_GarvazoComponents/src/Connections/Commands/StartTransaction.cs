/*
 * Immutable command carrying one QueryModel, with record value equality and no other state.
 */
using Garvazo.Components.Querying;

namespace Garvazo.Components.Connections.Commands;

public record StartTransaction(QueryModel Query);
