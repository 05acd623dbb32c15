using Garvazo.Contracts.Database;

namespace Garvazo.Components.Connections.Commands;

/// <summary>
/// Expands the table's node, and its database's, in the open connection panel.
/// </summary>
public record ExpandTable(DatabaseModel Database, string TableDisplayName);
