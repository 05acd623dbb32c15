namespace Garvazo.Components.Connections.Commands;

/// <summary>
/// Asks the user to confirm, then removes the connection.
/// </summary>
public record DeleteConnection(Guid ConnectionId);
