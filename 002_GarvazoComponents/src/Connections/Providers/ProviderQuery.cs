using System.Data.Common;
using Garvazo.Contracts.Database;

namespace Garvazo.Components.Connections.Providers;

/// <summary>
/// Runs a catalog query with named parameters and maps each row.
/// </summary>
internal static class ProviderQuery
{
    public static async Task<List<T>> ReadAsync<T>(this IDatabaseProvider provider, string connectionString, string sql,
        Func<DbDataReader, T> map, params (string Name, object Value)[] parameters)
    {
        await using var connection = provider.CreateConnection(connectionString);
        await connection.OpenAsync();
        await using var command = connection.CreateCommand();
        command.CommandText = sql;
        foreach (var (name, value) in parameters)
        {
            var parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value;
            command.Parameters.Add(parameter);
        }

        var rows = new List<T>();
        await using var reader = await command.ExecuteReaderAsync();
        while (await reader.ReadAsync())
            rows.Add(map(reader));
        return rows;
    }

    public static string Quote(string name) => $"\"{name.Replace("\"", "\"\"")}\"";

    /// <summary>
    /// Column lines of a CREATE TABLE, with the primary key as a table constraint.
    /// </summary>
    public static string CreateTable(string qualifiedName, IEnumerable<ColumnDefinition> columns, Func<ColumnDefinition, string> typeAndDefault)
    {
        var list = columns.ToList();
        var lines = list.Select(c => $"    {Quote(c.Name)} {typeAndDefault(c)}{(c.IsNullable ? "" : " NOT NULL")}").ToList();
        var keys = list.Where(c => c.IsPrimaryKey).Select(c => Quote(c.Name)).ToList();
        if (keys.Count > 0)
            lines.Add($"    PRIMARY KEY ({string.Join(", ", keys)})");
        return $"CREATE TABLE {qualifiedName} (\n{string.Join(",\n", lines)}\n);";
    }

    public static bool IsSerial(ColumnDefinition column) =>
        string.Equals(column.DefaultValue, "SERIAL", StringComparison.OrdinalIgnoreCase);
}
