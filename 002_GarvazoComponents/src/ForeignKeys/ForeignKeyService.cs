using Garvazo.Components.Connections;

namespace Garvazo.Components.ForeignKeys;

/// <summary>
/// Reads the row a foreign-key value points to, on the connection and database it came from.
/// </summary>
public class ForeignKeyService(ConnectionState connections) : IForeignKeyService
{
    public async Task<Dictionary<string, object?>?> FetchReferencedRowAsync(Guid connectionId, string? database, string referencedTable, string referencedColumn, object? foreignKeyValue, CancellationToken cancellationToken = default)
    {
        var connection = connections.GetConnection(connectionId)
            ?? throw new InvalidOperationException("The connection no longer exists.");
        var provider = connections.GetProvider(connection.Type);
        var table = string.Join(".", referencedTable.Split('.').Select(provider.QuoteIdentifier));
        var column = provider.QuoteIdentifier(referencedColumn);
        // A value shown as text is compared as text, so it matches whatever the column's type.
        if (foreignKeyValue is string)
            column = $"CAST({column} AS TEXT)";

        await using var db = await connections.OpenConnectionAsync(connectionId, database);
        await using var command = db.CreateCommand();
        command.CommandText = $"SELECT * FROM {table} WHERE {column} = @value";
        var parameter = command.CreateParameter();
        parameter.ParameterName = "@value";
        parameter.Value = foreignKeyValue ?? DBNull.Value;
        command.Parameters.Add(parameter);

        await using var reader = await command.ExecuteReaderAsync(cancellationToken);
        if (!await reader.ReadAsync(cancellationToken))
            return null;

        var row = new Dictionary<string, object?>();
        for (var i = 0; i < reader.FieldCount; i++)
            row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
        return row;
    }
}
