/*
 * Event record pairing a connection model with a database name.
 */
using Garvazo.Contracts.Connections;

namespace Garvazo.Components.Connections.Events;
public record DatabaseCreated(ConnectionModel Connection, string DatabaseName);
