using System.Data.Common;
using System.Text;
using Garvazo.Contracts.Database;
using Garvazo.Contracts.Queries;
using Microsoft.Data.Sqlite;

namespace Garvazo.Components.Connections.Providers;

/// <summary>
/// A SQLite file: one database, "main", whose tables have no schema.
/// </summary>
public partial class SqliteProvider : IDatabaseProvider, IDatabaseCommands
{
    public DatabaseType Type => DatabaseType.Sqlite;

    public IReadOnlyList<string> SystemSchemas { get; } = [];

    public bool SupportsIndexes => true;

    public bool SupportsRoutines => false;

    public IDatabaseCommands Commands => this;

    public DbConnection CreateConnection(string connectionString) => new SqliteConnection(connectionString);

    /// <summary>
    /// The file is the database, so the string stays as it is.
    /// </summary>
    public string UpdateConnectionString(string connectionString, string databaseName) => connectionString;

    public string QuoteIdentifier(string name) => ProviderQuery.Quote(name);

    public async Task<List<string>> GetDatabasesAsync(string connectionString)
    {
        await using var connection = CreateConnection(connectionString);
        await connection.OpenAsync();
        return ["main"];
    }

    public Task<List<TableInfo>> GetTablesAsync(string connectionString) =>
        this.ReadAsync(connectionString,
            "SELECT name FROM sqlite_master WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite\\_%' ESCAPE '\\' ORDER BY name",
            r => new TableInfo(string.Empty, r.GetString(0)));

    public Task<List<ColumnInfo>> GetColumnsAsync(string connectionString, string schema, string table) =>
        this.ReadAsync(connectionString,
            """
            SELECT c.name, c.type, c."notnull" = 0 AND c.pk = 0, c.dflt_value, c.pk > 0,
                   c.pk = 1 AND upper(c.type) = 'INTEGER' AND (SELECT count(*) FROM pragma_table_info($table) WHERE pk > 0) = 1,
                   f."table", coalesce(f."to", (SELECT p.name FROM pragma_table_info(f."table") p WHERE p.pk = 1))
            FROM pragma_table_info($table) c
            LEFT JOIN pragma_foreign_key_list($table) f ON f."from" = c.name
            ORDER BY c.cid
            """,
            r => new ColumnInfo
            {
                Name = r.GetString(0),
                DataType = r.GetString(1),
                IsNullable = r.GetBoolean(2),
                DefaultValue = r.IsDBNull(3) ? null : r.GetString(3),
                IsPrimaryKey = r.GetBoolean(4),
                IsIdentity = r.GetBoolean(5),
                ForeignKey = r.IsDBNull(6) ? null : new ForeignKeyInfo(r.GetString(0), r.GetString(6), r.IsDBNull(7) ? string.Empty : r.GetString(7))
            },
            ("$table", table));

    public async Task<List<IndexInfo>> GetIndexesAsync(string connectionString)
    {
        var rows = await this.ReadAsync(connectionString,
            """
            SELECT l.name, i.name, l.origin = 'pk', l."unique"
            FROM sqlite_master m
            JOIN pragma_index_list(m.name) l
            LEFT JOIN pragma_index_info(l.name) i
            WHERE m.type = 'table'
            ORDER BY l.name, i.seqno
            """,
            r => (Name: r.GetString(0), Column: r.IsDBNull(1) ? null : r.GetString(1), Primary: r.GetBoolean(2), Unique: r.GetBoolean(3)));

        return rows.GroupBy(r => r.Name)
            .Select(g => new IndexInfo(g.Key, g.Where(r => r.Column != null).Select(r => r.Column!).ToList(), g.First().Primary, g.First().Unique))
            .ToList();
    }

    public Task<List<RoutineInfo>> GetRoutinesAsync(string connectionString) => Task.FromResult(new List<RoutineInfo>());

    /// <summary>
    /// EXPLAIN QUERY PLAN's steps as indented lines; SQLite does not run the query, so analyze adds nothing.
    /// </summary>
    public async Task<QueryPlan> GetQueryPlanAsync(DbConnection connection, DbTransaction? transaction, string query, bool analyze)
    {
        await using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = $"EXPLAIN QUERY PLAN {query}";
        await using var reader = await command.ExecuteReaderAsync();

        var depths = new Dictionary<long, int>();
        var text = new StringBuilder();
        while (await reader.ReadAsync())
        {
            var depth = depths.TryGetValue(reader.GetInt64(1), out var parent) ? parent + 1 : 0;
            depths[reader.GetInt64(0)] = depth;
            text.Append(' ', depth * 2).AppendLine(reader.GetString(3));
        }

        return new QueryPlan { PlanContent = text.ToString() };
    }

    /// <summary>
    /// The file is its one database, so no other can be added to the connection.
    /// </summary>
    public Task<string> GenerateCreateDatabaseScript(string databaseName) =>
        Task.FromException<string>(new NotSupportedException("A SQLite connection has one database."));

    /// <summary>
    /// Schemas are ignored; a SERIAL default is left to the rowid.
    /// </summary>
    public Task<string> GenerateCreateTableScript(string database, string schema, string table, IEnumerable<ColumnDefinition> columns) =>
        Task.FromResult(ProviderQuery.CreateTable(QuoteIdentifier(table), columns,
            c => c.DefaultValue == null || ProviderQuery.IsSerial(c) ? c.DataType : $"{c.DataType} DEFAULT {c.DefaultValue}"));

    public Task<string> GenerateSelectTopScript(string database, string schema, string table, int count) =>
        Task.FromResult($"SELECT * FROM {QuoteIdentifier(table)} LIMIT {count}");
}
