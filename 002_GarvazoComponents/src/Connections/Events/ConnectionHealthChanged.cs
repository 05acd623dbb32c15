/*
 * Event record for a connection's health moving from OldStatus to NewStatus, with optional error
 * text.
 */
using Garvazo.Contracts.Connections;

namespace Garvazo.Components.Connections.Events;

public record ConnectionHealthChanged(
    Guid ConnectionId,
    ConnectionHealthStatus NewStatus,
    ConnectionHealthStatus OldStatus,
    string? ErrorMessage = null
);
