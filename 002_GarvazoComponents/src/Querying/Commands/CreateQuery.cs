namespace Garvazo.Components.Querying.Commands;

/// <summary>
/// Opens a new, empty query tab with this name and makes it active.
/// </summary>
public record CreateQuery(string Name);
