namespace Garvazo.Components.Connections.Commands;

/// <summary>
/// Expands the named database's node in the open connection panel.
/// </summary>
public record ExpandDatabase(string DatabaseName);
