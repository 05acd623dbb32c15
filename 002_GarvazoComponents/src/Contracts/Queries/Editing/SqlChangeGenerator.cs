using System.ComponentModel;

namespace Garvazo.Contracts.Queries.Editing;

/// <summary>
/// SQL text with @p0, @p1 … placeholders and the values to bind to them.
/// </summary>
public record SqlChange(string Sql, IReadOnlyList<KeyValuePair<string, object?>> Parameters);

/// <summary>
/// Turns pending changes into parameterised INSERT, UPDATE and DELETE statements, with rows matched
/// by the result's primary key columns.
/// </summary>
public class SqlChangeGenerator
{
    public SqlChange Generate(PendingChange change, EditableQueryResult result, Func<string, string> quoteIdentifier)
    {
        var parameters = new List<KeyValuePair<string, object?>>();
        var table = string.IsNullOrEmpty(result.SourceSchema)
            ? quoteIdentifier(result.SourceTable)
            : $"{quoteIdentifier(result.SourceSchema)}.{quoteIdentifier(result.SourceTable)}";

        string Add(object? value)
        {
            var name = $"@p{parameters.Count}";
            parameters.Add(new(name, value));
            return name;
        }

        string Where()
        {
            if (result.PrimaryKeyColumns.Count == 0)
                throw new InvalidOperationException($"{result.SourceTable} has no primary key, so its rows cannot be changed.");
            return string.Join(" AND ", result.PrimaryKeyColumns.Select(column =>
                $"{quoteIdentifier(column)} = {Add(change.OriginalValues?.GetValueOrDefault(column))}"));
        }

        object? NewValue(string column) =>
            ToOriginalType(change.NewValues?.GetValueOrDefault(column), change.OriginalValues?.GetValueOrDefault(column));

        var sql = change.Type switch
        {
            ChangeType.Insert => $"INSERT INTO {table} ({string.Join(", ", change.NewValues!.Keys.Select(quoteIdentifier))}) " +
                                 $"VALUES ({string.Join(", ", change.NewValues.Keys.Select(column => Add(NewValue(column))))})",
            ChangeType.Update => $"UPDATE {table} SET {string.Join(", ", change.GetModifiedColumns().Select(column => $"{quoteIdentifier(column)} = {Add(NewValue(column))}"))} WHERE {Where()}",
            _ => $"DELETE FROM {table} WHERE {Where()}"
        };
        return new SqlChange(sql, parameters);
    }

    /// <summary>
    /// Text typed into a cell is converted to the type the column's value was loaded as, so "5"
    /// goes to an integer column as 5; with no loaded value to go by, the text is sent as it is.
    /// </summary>
    private static object? ToOriginalType(object? value, object? original)
    {
        if (value is not string text || original is null or string)
            return value;
        return TypeDescriptor.GetConverter(original.GetType()).ConvertFromString(text);
    }
}
