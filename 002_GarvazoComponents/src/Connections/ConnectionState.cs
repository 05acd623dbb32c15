using System.Data.Common;
using Garvazo.Components.Querying;
using Garvazo.Contracts.Connections;
using Garvazo.Contracts.Database;
using Garvazo.Contracts.Queries;

namespace Garvazo.Components.Connections;

/// <summary>
/// The user's connections, their schema trees, and query execution on them.
/// </summary>
public class ConnectionState
{
    public List<ConnectionModel> Connections { get; } = new();

    public event Action? ConnectionStateChanged;

    public Task InitializeAsync() => throw new NotImplementedException();

    /// <summary>Adds or updates the connection, connects to it, loads its databases and stores the list.</summary>
    public Task SaveConnectionAsync(ConnectionModel connection) => throw new NotImplementedException();

    public Task RemoveConnection(Guid connectionId) => throw new NotImplementedException();

    public ConnectionModel? GetConnection(Guid connectionId) => throw new NotImplementedException();

    public IDatabaseProvider GetProvider(DatabaseType type) => throw new NotImplementedException();

    public bool SupportsIndexes(DatabaseType type) => throw new NotImplementedException();

    public bool SupportsRoutines(DatabaseType type) => throw new NotImplementedException();

    /// <summary>The connection's string, pointed at <paramref name="databaseName"/> when that is one of its databases.</summary>
    public string GetConnectionString(ConnectionModel connection, string? databaseName) => throw new NotImplementedException();

    /// <summary>An open connection; the caller disposes it.</summary>
    public Task<DbConnection> OpenConnectionAsync(Guid connectionId, string? databaseName) => throw new NotImplementedException();

    /// <summary>Runs the query's text on its connection, inside its open transaction if it has one. SQL errors come back as Success=false with Error; cancellation as Cancelled=true.</summary>
    public Task<QueryResult> ExecuteQueryAsync(QueryModel query, CancellationToken cancellationToken = default) => throw new NotImplementedException();

    public Task<QueryPlan> GetQueryPlanAsync(QueryModel query, bool analyze) => throw new NotImplementedException();

    public Task<TransactionInfo> BeginTransactionAsync(QueryModel query) => throw new NotImplementedException();

    public Task<TransactionInfo> EndTransactionAsync(QueryModel query, bool commit) => throw new NotImplementedException();

    public Task RefreshDatabaseAsync(ConnectionModel connection) => throw new NotImplementedException();

    public Task LoadTablesAsync(ConnectionModel connection, DatabaseModel database) => throw new NotImplementedException();

    public Task LoadIndexesAsync(ConnectionModel connection, DatabaseModel database) => throw new NotImplementedException();

    public Task LoadRoutinesAsync(ConnectionModel connection, DatabaseModel database) => throw new NotImplementedException();

    public Task LoadColumnsAsync(ConnectionModel connection, DatabaseModel database, string schema, string table) => throw new NotImplementedException();
}
