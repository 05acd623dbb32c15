using System.Collections.Concurrent;
using System.Data.Common;
using Garvazo.Components.Querying;
using Garvazo.Contracts.Connections;
using Garvazo.Contracts.Database;
using Garvazo.Contracts.Queries;
using Microsoft.Data.Sqlite;

namespace Garvazo.Components.Connections;

/// <summary>
/// The user's connections, their schema trees, and query execution on them.
/// </summary>
public class ConnectionState
{
    private readonly IConnectionService _connectionService;
    private readonly DatabaseProviderFactory _providers = new();
    private readonly ConcurrentDictionary<Guid, (DbTransaction Transaction, TransactionInfo Info)> _transactions = new();
    private Task? _initialization;

    public ConnectionState(IConnectionService connectionService)
    {
        _connectionService = connectionService;
    }

    public List<ConnectionModel> Connections { get; } = new();

    public event Action? ConnectionStateChanged;

    /// <summary>Loads the saved connections once and connects to each; a connection that fails is left inactive.</summary>
    public Task InitializeAsync() => _initialization ??= LoadSavedConnectionsAsync();

    private async Task LoadSavedConnectionsAsync()
    {
        var saved = await _connectionService.LoadConnectionsAsync();
        Connections.AddRange(saved);
        await Task.WhenAll(saved.Select(LoadDatabasesAsync));
        ConnectionStateChanged?.Invoke();
    }

    /// <summary>Adds or updates the connection, connects to it, loads its databases and stores the list.</summary>
    public async Task SaveConnectionAsync(ConnectionModel connection)
    {
        var index = Connections.FindIndex(c => c.Id == connection.Id);
        if (index >= 0)
            Connections[index] = connection;
        else
            Connections.Add(connection);

        await _connectionService.SaveConnectionsAsync(Connections);
        await LoadDatabasesAsync(connection);
        ConnectionStateChanged?.Invoke();
    }

    public async Task RemoveConnection(Guid connectionId)
    {
        Connections.RemoveAll(c => c.Id == connectionId);
        await _connectionService.SaveConnectionsAsync(Connections);
        ConnectionStateChanged?.Invoke();
    }

    public ConnectionModel? GetConnection(Guid connectionId) => Connections.FirstOrDefault(c => c.Id == connectionId);

    public IDatabaseProvider GetProvider(DatabaseType type) => _providers.GetProvider(type);

    public bool SupportsIndexes(DatabaseType type) => GetProvider(type).SupportsIndexes;

    public bool SupportsRoutines(DatabaseType type) => GetProvider(type).SupportsRoutines;

    /// <summary>The connection's string, pointed at <paramref name="databaseName"/> when that is one of its databases.</summary>
    public string GetConnectionString(ConnectionModel connection, string? databaseName) =>
        !string.IsNullOrEmpty(databaseName) && connection.Databases.Any(d => d.Name == databaseName)
            ? GetProvider(connection.Type).UpdateConnectionString(connection.ConnectionString, databaseName)
            : connection.ConnectionString;

    /// <summary>An open connection; the caller disposes it.</summary>
    public async Task<DbConnection> OpenConnectionAsync(Guid connectionId, string? databaseName)
    {
        var connection = GetConnection(connectionId) ?? throw new InvalidOperationException("The query has no connection.");
        var db = GetProvider(connection.Type).CreateConnection(GetConnectionString(connection, databaseName));
        try
        {
            await db.OpenAsync();
            return db;
        }
        catch
        {
            await db.DisposeAsync();
            throw;
        }
    }

    /// <summary>Runs the query's text on its connection, inside its open transaction if it has one, off the caller's thread. SQL errors come back as Success=false with Error; cancellation as Cancelled=true.</summary>
    public Task<QueryResult> ExecuteQueryAsync(QueryModel query, CancellationToken cancellationToken = default) =>
        Task.Run(() => RunQueryAsync(query, cancellationToken));

    private async Task<QueryResult> RunQueryAsync(QueryModel query, CancellationToken cancellationToken)
    {
        var result = new QueryResult();
        DbConnection? owned = null;
        try
        {
            DbCommand command;
            if (_transactions.TryGetValue(query.Id, out var held))
            {
                command = held.Transaction.Connection!.CreateCommand();
                command.Transaction = held.Transaction;
            }
            else
            {
                owned = await OpenConnectionAsync(query.ConnectionId ?? Guid.Empty, query.DatabaseName);
                command = owned.CreateCommand();
            }

            // SQLite runs on the calling thread and ignores Cancel, so cancelling interrupts it instead.
            await using var interrupt = cancellationToken.Register(() =>
            {
                if (command.Connection is SqliteConnection { Handle: { } handle })
                    SQLitePCL.raw.sqlite3_interrupt(handle);
            });
            await using (command)
            {
                command.CommandText = query.Query;
                await using var reader = await command.ExecuteReaderAsync(cancellationToken);
                do
                {
                    // The last result set with columns is the one shown.
                    if (reader.FieldCount == 0)
                        continue;
                    result.Columns = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToList();
                    result.Rows = new List<Dictionary<string, object>>();
                    while (await reader.ReadAsync(cancellationToken))
                    {
                        var row = new Dictionary<string, object>();
                        for (var i = 0; i < reader.FieldCount; i++)
                            row[result.Columns[i]] = reader.IsDBNull(i) ? null! : reader.GetValue(i);
                        result.Rows.Add(row);
                    }
                } while (await reader.NextResultAsync(cancellationToken));

                await reader.CloseAsync();
                result.RowCount = result.Columns.Count > 0 ? result.Rows.Count : Math.Max(reader.RecordsAffected, 0);
                result.Success = true;
            }
        }
        catch (Exception e) when (e is OperationCanceledException || cancellationToken.IsCancellationRequested)
        {
            result.Cancelled = true;
        }
        catch (Exception e)
        {
            result.Error = e.Message;
        }
        finally
        {
            if (owned != null)
                await owned.DisposeAsync();
        }

        result.ExecutedAt = DateTimeOffset.Now;
        return result;
    }

    /// <summary>The query's plan; an analyze outside the query's transaction runs in one that is rolled back.</summary>
    public async Task<QueryPlan> GetQueryPlanAsync(QueryModel query, bool analyze)
    {
        var connection = GetConnection(query.ConnectionId ?? Guid.Empty) ?? throw new InvalidOperationException("The query has no connection.");
        var provider = GetProvider(connection.Type);
        if (_transactions.TryGetValue(query.Id, out var held))
            return await provider.GetQueryPlanAsync(held.Transaction.Connection!, held.Transaction, query.Query, analyze);

        await using var db = await OpenConnectionAsync(connection.Id, query.DatabaseName);
        if (!analyze)
            return await provider.GetQueryPlanAsync(db, null, query.Query, false);

        await using var transaction = await db.BeginTransactionAsync();
        try
        {
            return await provider.GetQueryPlanAsync(db, transaction, query.Query, true);
        }
        finally
        {
            await transaction.RollbackAsync();
        }
    }

    /// <summary>Opens a transaction that the query's runs use until it ends; a query that has one gets it back.</summary>
    public async Task<TransactionInfo> BeginTransactionAsync(QueryModel query)
    {
        if (_transactions.TryGetValue(query.Id, out var held))
            return held.Info;

        var db = await OpenConnectionAsync(query.ConnectionId ?? Guid.Empty, query.DatabaseName);
        var transaction = await db.BeginTransactionAsync();
        var info = new TransactionInfo(Guid.NewGuid().ToString(), TransactionStatus.Active, DateTimeOffset.Now);
        _transactions[query.Id] = (transaction, info);
        return info;
    }

    public async Task<TransactionInfo> EndTransactionAsync(QueryModel query, bool commit)
    {
        if (!_transactions.TryRemove(query.Id, out var held))
            throw new InvalidOperationException("The query has no open transaction.");

        var db = held.Transaction.Connection;
        try
        {
            if (commit)
                await held.Transaction.CommitAsync();
            else
                await held.Transaction.RollbackAsync();
        }
        finally
        {
            await held.Transaction.DisposeAsync();
            if (db != null)
                await db.DisposeAsync();
        }

        return held.Info with { Status = commit ? TransactionStatus.Committed : TransactionStatus.RolledBack };
    }

    /// <summary>Reloads the connection's databases and the parts of their schema that were loaded; the rest loads when expanded.</summary>
    public async Task RefreshDatabaseAsync(ConnectionModel connection)
    {
        var before = connection.Databases.ToDictionary(d => d.Name);
        await LoadDatabasesAsync(connection);
        foreach (var database in connection.Databases)
        {
            if (!before.TryGetValue(database.Name, out var was) || was == database)
                continue;
            if (was.TablesLoaded)
                await LoadTablesAsync(connection, database);
            if (was.IndexesLoaded)
                await LoadIndexesAsync(connection, database);
            if (was.RoutinesLoaded)
                await LoadRoutinesAsync(connection, database);
            foreach (var table in database.Tables.Where(t => was.LoadedColumnTables.Contains(t.DisplayName)))
                await LoadColumnsAsync(connection, database, table.Schema, table.Name);
        }
        ConnectionStateChanged?.Invoke();
    }

    public Task LoadTablesAsync(ConnectionModel connection, DatabaseModel database) =>
        LoadAsync(connection, database, async (provider, cs) =>
        {
            database.Tables = await provider.GetTablesAsync(cs);
            database.TablesLoaded = true;
        });

    public Task LoadIndexesAsync(ConnectionModel connection, DatabaseModel database) =>
        LoadAsync(connection, database, async (provider, cs) =>
        {
            database.Indexes = await provider.GetIndexesAsync(cs);
            database.IndexesLoaded = true;
        });

    public Task LoadRoutinesAsync(ConnectionModel connection, DatabaseModel database) =>
        LoadAsync(connection, database, async (provider, cs) =>
        {
            database.Routines = await provider.GetRoutinesAsync(cs);
            database.RoutinesLoaded = true;
        });

    public Task LoadColumnsAsync(ConnectionModel connection, DatabaseModel database, string schema, string table) =>
        LoadAsync(connection, database, async (provider, cs) =>
        {
            var displayName = new TableInfo(schema, table).DisplayName;
            database.TableColumns[displayName] = await provider.GetColumnsAsync(cs, schema, table);
            database.LoadedColumnTables.Add(displayName);
        });

    /// <summary>
    /// Runs a schema load on the database; a failure is kept as the database's error instead of thrown,
    /// and marks the connection down only when its server can't be reached either.
    /// </summary>
    private async Task LoadAsync(ConnectionModel connection, DatabaseModel database, Func<IDatabaseProvider, string, Task> load)
    {
        try
        {
            await load(GetProvider(connection.Type), GetConnectionString(connection, database.Name));
            database.Error = null;
        }
        catch (Exception e)
        {
            database.Error = e.Message;
            try
            {
                await using var server = await OpenConnectionAsync(connection.Id, null);
            }
            catch (Exception)
            {
                SetHealth(connection, false);
            }
            ConnectionStateChanged?.Invoke();
        }
    }

    private async Task LoadDatabasesAsync(ConnectionModel connection)
    {
        try
        {
            var names = await GetProvider(connection.Type).GetDatabasesAsync(connection.ConnectionString);
            connection.Databases = names.Select(name => new DatabaseModel { Name = name }).ToList();
            SetHealth(connection, true);
        }
        catch (Exception)
        {
            SetHealth(connection, false);
        }
    }

    private static void SetHealth(ConnectionModel connection, bool healthy)
    {
        connection.Active = healthy;
        connection.HealthStatus = healthy ? ConnectionHealthStatus.Healthy : ConnectionHealthStatus.ConnectionFailed;
        connection.LastHealthCheckTime = DateTime.Now;
    }
}
