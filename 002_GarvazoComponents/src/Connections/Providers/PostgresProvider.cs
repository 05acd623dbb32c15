using System.Data.Common;
using Garvazo.Contracts.Database;
using Garvazo.Contracts.Queries;
using Npgsql;

namespace Garvazo.Components.Connections.Providers;

/// <summary>
/// A PostgreSQL server: its databases, and in each the tables of every schema.
/// </summary>
public partial class PostgresProvider : IDatabaseProvider, IDatabaseCommands
{
    public DatabaseType Type => DatabaseType.Postgres;

    public IReadOnlyList<string> SystemSchemas { get; } = ["pg_catalog", "information_schema"];

    public bool SupportsIndexes => true;

    public bool SupportsRoutines => true;

    public IDatabaseCommands Commands => this;

    public DbConnection CreateConnection(string connectionString) => new NpgsqlConnection(connectionString);

    public string UpdateConnectionString(string connectionString, string databaseName) =>
        new NpgsqlConnectionStringBuilder(connectionString) { Database = databaseName }.ConnectionString;

    public string QuoteIdentifier(string name) => ProviderQuery.Quote(name);

    public Task<List<string>> GetDatabasesAsync(string connectionString) =>
        this.ReadAsync(connectionString, "SELECT datname FROM pg_database WHERE NOT datistemplate ORDER BY datname", r => r.GetString(0));

    public Task<List<TableInfo>> GetTablesAsync(string connectionString) =>
        this.ReadAsync(connectionString,
            "SELECT table_schema, table_name FROM information_schema.tables ORDER BY table_schema, table_name",
            r => new TableInfo(r.GetString(0), r.GetString(1)));

    /// <summary>
    /// A foreign key's ReferencedTable is the referenced table's DisplayName (schema.table).
    /// </summary>
    public Task<List<ColumnInfo>> GetColumnsAsync(string connectionString, string schema, string table) =>
        this.ReadAsync(connectionString,
            """
            SELECT c.column_name,
                   CASE c.data_type WHEN 'character varying' THEN 'varchar' WHEN 'USER-DEFINED' THEN c.udt_name ELSE c.data_type END,
                   c.character_maximum_length, c.is_nullable = 'YES',
                   c.is_identity = 'YES' OR coalesce(c.column_default LIKE 'nextval(%', false), c.column_default,
                   EXISTS (SELECT 1 FROM pg_constraint p WHERE p.conrelid = a.attrelid AND p.contype = 'p' AND a.attnum = ANY (p.conkey)),
                   fk.ref_table, fk.ref_column
            FROM information_schema.columns c
            JOIN pg_attribute a ON a.attrelid = format('%I.%I', c.table_schema, c.table_name)::regclass AND a.attname = c.column_name
            LEFT JOIN LATERAL (
                SELECT rn.nspname || '.' || r.relname AS ref_table, ra.attname AS ref_column
                FROM pg_constraint f
                CROSS JOIN LATERAL unnest(f.conkey, f.confkey) AS u(attnum, refnum)
                JOIN pg_class r ON r.oid = f.confrelid
                JOIN pg_namespace rn ON rn.oid = r.relnamespace
                JOIN pg_attribute ra ON ra.attrelid = f.confrelid AND ra.attnum = u.refnum
                WHERE f.conrelid = a.attrelid AND f.contype = 'f' AND u.attnum = a.attnum
                LIMIT 1) fk ON true
            WHERE c.table_schema = @schema AND c.table_name = @table
            ORDER BY c.ordinal_position
            """,
            r => new ColumnInfo
            {
                Name = r.GetString(0),
                DataType = r.GetString(1),
                MaxLength = r.IsDBNull(2) ? null : r.GetInt32(2),
                IsNullable = r.GetBoolean(3),
                IsIdentity = r.GetBoolean(4),
                DefaultValue = r.IsDBNull(5) ? null : r.GetString(5),
                IsPrimaryKey = r.GetBoolean(6),
                ForeignKey = r.IsDBNull(7) ? null : new ForeignKeyInfo(r.GetString(0), r.GetString(7), r.GetString(8))
            },
            ("schema", schema), ("table", table));

    public Task<List<IndexInfo>> GetIndexesAsync(string connectionString) =>
        this.ReadAsync(connectionString,
            """
            SELECT CASE WHEN n.nspname = 'public' THEN i.relname ELSE n.nspname || '.' || i.relname END,
                   array(SELECT a.attname::text FROM unnest(x.indkey::int2[]) WITH ORDINALITY k(attnum, ord)
                         JOIN pg_attribute a ON a.attrelid = x.indrelid AND a.attnum = k.attnum ORDER BY k.ord),
                   x.indisprimary, x.indisunique
            FROM pg_index x
            JOIN pg_class i ON i.oid = x.indexrelid
            JOIN pg_namespace n ON n.oid = i.relnamespace
            WHERE n.nspname <> ALL (@system) AND n.nspname NOT LIKE 'pg\_toast%'
            ORDER BY 1
            """,
            r => new IndexInfo(r.GetString(0), r.GetFieldValue<string[]>(1).ToList(), r.GetBoolean(2), r.GetBoolean(3)),
            ("system", SystemSchemas.ToArray()));

    public Task<List<RoutineInfo>> GetRoutinesAsync(string connectionString) =>
        this.ReadAsync(connectionString,
            """
            SELECT CASE WHEN n.nspname = 'public' THEN p.proname ELSE n.nspname || '.' || p.proname END,
                   '(' || pg_get_function_arguments(p.oid) || ')', pg_get_function_result(p.oid), p.prokind = 'p'
            FROM pg_proc p
            JOIN pg_namespace n ON n.oid = p.pronamespace
            WHERE n.nspname <> ALL (@system) AND n.nspname NOT LIKE 'pg\_toast%' AND p.prokind IN ('f', 'p')
            ORDER BY 1, 2
            """,
            r => new RoutineInfo(r.GetString(0), r.GetString(1), r.IsDBNull(2) ? null : r.GetString(2),
                r.GetBoolean(3) ? RoutineKind.Procedure : RoutineKind.Function),
            ("system", SystemSchemas.ToArray()));

    /// <summary>
    /// The JSON text of EXPLAIN (FORMAT JSON), with ANALYZE when asked, which runs the query.
    /// </summary>
    public async Task<QueryPlan> GetQueryPlanAsync(DbConnection connection, DbTransaction? transaction, string query, bool analyze)
    {
        await using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = $"EXPLAIN ({(analyze ? "ANALYZE, " : "")}FORMAT JSON) {query.TrimEnd().TrimEnd(';')}";
        return new QueryPlan { PlanContent = (await command.ExecuteScalarAsync())?.ToString() ?? string.Empty };
    }

    public Task<string> GenerateCreateDatabaseScript(string databaseName) =>
        Task.FromResult($"CREATE DATABASE {QuoteIdentifier(databaseName)}");

    /// <summary>
    /// A SERIAL default makes the column's type SERIAL.
    /// </summary>
    public Task<string> GenerateCreateTableScript(string database, string schema, string table, IEnumerable<ColumnDefinition> columns) =>
        Task.FromResult(ProviderQuery.CreateTable(Qualify(schema, table), columns,
            c => ProviderQuery.IsSerial(c) ? "SERIAL" : c.DefaultValue == null ? c.DataType : $"{c.DataType} DEFAULT {c.DefaultValue}"));

    public Task<string> GenerateSelectTopScript(string database, string schema, string table, int count) =>
        Task.FromResult($"SELECT * FROM {Qualify(schema, table)} LIMIT {count}");

    private string Qualify(string schema, string table) =>
        string.IsNullOrEmpty(schema) ? QuoteIdentifier(table) : $"{QuoteIdentifier(schema)}.{QuoteIdentifier(table)}";
}
