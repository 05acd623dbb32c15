namespace Garvazo.Components.Shared.Dialogs.Commands;

/// <summary>
/// Command to show help placeholder dialog.
/// </summary>
public record ShowHelp();
