/*
 * Immutable record pairing a notification message with its MudBlazor severity level.
 */
using MudBlazor;

namespace Garvazo.Components.Shared.Snackbar.Commands;
public record AddNotification(string Message, Severity Severity);
