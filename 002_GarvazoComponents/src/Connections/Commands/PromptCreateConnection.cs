namespace Garvazo.Components.Connections.Commands;

/// <summary>
/// Opens the connection dialog; a model with EditingConnectionId edits that connection.
/// </summary>
public record PromptCreateConnection(ConnectionDialogModel? Model = null);
