/*
 * Immutable record carrying one Text string, compared by value, with no behavior of its own.
 */
namespace Garvazo.Components.Infrastructure.Commands;

public record CopyToClipboard(string Text);
