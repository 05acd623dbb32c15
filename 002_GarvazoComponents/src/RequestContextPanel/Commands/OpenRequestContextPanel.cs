namespace Garvazo.Components.RequestContextPanel.Commands;

/// <summary>
/// Opens the side panel on the named tab; for the JSON tab, Args holds the JSON to show.
/// </summary>
public record OpenRequestContextPanel(string View, string? Args = null);
