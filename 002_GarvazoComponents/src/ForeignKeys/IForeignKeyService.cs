/*
 * Declares an async lookup that returns the referenced row as a nullable column-name-to-value
 * dictionary.
 */
namespace Garvazo.Components.ForeignKeys;

public interface IForeignKeyService
{
    Task<Dictionary<string, object?>?> FetchReferencedRowAsync(Guid connectionId, string? database, string referencedTable, string referencedColumn, object? foreignKeyValue, CancellationToken cancellationToken = default);
}
