using System.Data.Common;
using Garvazo.Contracts.Queries;

namespace Garvazo.Contracts.Database;

/// <summary>
/// One database engine: how to connect to it, read its schema and write its SQL.
/// </summary>
public interface IDatabaseProvider
{
    DatabaseType Type { get; }

    /// <summary>
    /// Schemas holding the engine's own tables, hidden from the tree unless system tables are shown.
    /// </summary>
    IReadOnlyList<string> SystemSchemas { get; }

    bool SupportsIndexes { get; }

    bool SupportsRoutines { get; }

    IDatabaseCommands Commands { get; }

    DbConnection CreateConnection(string connectionString);

    /// <summary>
    /// Returns the connection string pointed at the given database.
    /// </summary>
    string UpdateConnectionString(string connectionString, string databaseName);

    string QuoteIdentifier(string name);

    Task<List<string>> GetDatabasesAsync(string connectionString);

    Task<List<TableInfo>> GetTablesAsync(string connectionString);

    Task<List<ColumnInfo>> GetColumnsAsync(string connectionString, string schema, string table);

    Task<List<IndexInfo>> GetIndexesAsync(string connectionString);

    Task<List<RoutineInfo>> GetRoutinesAsync(string connectionString);

    /// <summary>
    /// Returns the plan of the query; with <paramref name="analyze"/> the query runs and the plan
    /// carries actual rows and times.
    /// </summary>
    Task<QueryPlan> GetQueryPlanAsync(DbConnection connection, DbTransaction? transaction, string query, bool analyze);
}

public interface IDatabaseCommands
{
    Task<string> GenerateCreateDatabaseScript(string databaseName);

    Task<string> GenerateCreateTableScript(string database, string schema, string table, IEnumerable<ColumnDefinition> columns);

    Task<string> GenerateSelectTopScript(string database, string schema, string table, int count);
}

public interface IDatabaseProviderFactory
{
    IDatabaseProvider GetProvider(DatabaseType type);
}

public interface IQueryPlanParsingProvider
{
    QueryPlanTree? ParsePlan(QueryPlan plan);
}

public interface ISupportedTypeProvider
{
    DatabaseType DatabaseType { get; }

    IReadOnlyList<string> SupportedTypes { get; }
}
