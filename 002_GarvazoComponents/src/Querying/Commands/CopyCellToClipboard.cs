/*
 * Immutable record holding one string value; as a record, two instances with equal Value compare
 * equal.
 */
namespace Garvazo.Components.Querying.Commands;

public record CopyCellToClipboard(string Value);
