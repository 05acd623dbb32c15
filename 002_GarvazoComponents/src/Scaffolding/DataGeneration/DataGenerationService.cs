using System.Data.Common;
using Garvazo.Contracts.Database;

namespace Garvazo.Components.Scaffolding.DataGeneration;

/// <summary>
/// Inserts generated rows into a table in one transaction.
/// </summary>
public class DataGenerationService
{
    /// <summary>
    /// Writes RowCount rows, leaving out identity columns and columns without a generator, and
    /// reports the number of rows written so far.
    /// </summary>
    public async Task GenerateAsync(DataGenerationModel model, IDatabaseProvider provider, string connectionString,
        string database, IProgress<int> progress, CancellationToken cancellationToken)
    {
        var bindings = model.ColumnGenerators.Where(b => b.Generator != null && !b.Column.IsIdentity).ToList();
        if (bindings.Count == 0)
            return;

        var table = string.IsNullOrEmpty(model.Schema)
            ? provider.QuoteIdentifier(model.TableName)
            : $"{provider.QuoteIdentifier(model.Schema)}.{provider.QuoteIdentifier(model.TableName)}";
        var columns = string.Join(", ", bindings.Select(b => provider.QuoteIdentifier(b.Column.Name)));
        var values = string.Join(", ", bindings.Select((_, i) => $"@p{i}"));

        await using var connection = provider.CreateConnection(connectionString);
        await connection.OpenAsync(cancellationToken);
        await using var transaction = await connection.BeginTransactionAsync(cancellationToken);
        await using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = $"INSERT INTO {table} ({columns}) VALUES ({values})";
        var parameters = bindings.Select((_, i) =>
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = $"@p{i}";
            command.Parameters.Add(parameter);
            return parameter;
        }).ToList();

        var step = Math.Max(1, model.RowCount / 100);
        for (var row = 0; row < model.RowCount; row++)
        {
            for (var i = 0; i < bindings.Count; i++)
            {
                var value = bindings[i].Generator!.Generate(row, bindings[i].Options);
                if (value is string text && bindings[i].Column.MaxLength is int max && max > 0 && text.Length > max)
                    value = text[..max];
                parameters[i].Value = value ?? DBNull.Value;
            }

            await command.ExecuteNonQueryAsync(cancellationToken);
            if ((row + 1) % step == 0 || row + 1 == model.RowCount)
                progress.Report(row + 1);
        }

        await transaction.CommitAsync(cancellationToken);
    }
}
