using Garvazo.Components.Connections.Commands;
using Garvazo.Components.Connections.Events;
using Garvazo.Components.Connections.Models;
using Garvazo.Components.Connections.Services;
using Garvazo.Components.Querying;
using Garvazo.Components.Querying.Commands;
using Garvazo.Components.Scaffolding.DataGeneration;
using Garvazo.Components.Settings.Domains;
using Garvazo.Components.Shared;
using Garvazo.Components.Shared.Dialogs;
using Garvazo.Components.Shared.Snackbar;
using Garvazo.Components.Theme;
using Garvazo.Contracts.Connections;
using Garvazo.Contracts.Database;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Mythetech.Framework.Infrastructure.MessageBus;

namespace Garvazo.Components.Connections;

/// <summary>
/// Panel showing connections and their database trees.
/// </summary>
public partial class ConnectionPanel : ComponentBase, IConsumer<ExpandDatabase>, IConsumer<ExpandTable>, IConsumer<ConnectionHealthChanged>, IDisposable
{
    private Dictionary<string, MudTreeViewItem<string>> _databases = new();
    private Dictionary<string, MudTreeViewItem<string>> _tables = new();
    private bool _isRefreshing;
    private string? _lastError;

    /// <summary>
    /// Gets or sets the connection model displayed by this panel.
    /// </summary>
    [Parameter]
    public ConnectionModel Connection { get; set; } = null!;

    /// <summary>
    /// Gets or sets the connection state service.
    /// </summary>
    [Inject]
    public ConnectionState ConnectionState { get; set; } = null!;

    /// <summary>
    /// Gets or sets the query state service.
    /// </summary>
    [Inject]
    public QueryState QueryState { get; set; } = null!;

    /// <summary>
    /// Gets or sets the snackbar service for notifications.
    /// </summary>
    [Inject]
    protected ISnackbar Snackbar { get; set; } = null!;

    /// <summary>
    /// Gets or sets the dialog service for modal dialogs.
    /// </summary>
    [Inject]
    private IDialogService DialogService { get; set; } = null!;

    /// <summary>
    /// Gets or sets the message bus for publishing commands and events.
    /// </summary>
    [Inject]
    private IMessageBus MessageBus { get; set; } = null!;

    /// <summary>
    /// Gets or sets the connection health monitor service.
    /// </summary>
    [Inject]
    private IConnectionHealthMonitor HealthMonitor { get; set; } = null!;

    /// <summary>
    /// Gets or sets the browser settings for display preferences.
    /// </summary>
    [Inject]
    private BrowserSettings BrowserSettings { get; set; } = null!;

    // Private method to let component filter or keep Tables before passing to MudTreeViewItem to prevent Circular Reference issues.
    private IEnumerable<TableInfo> GetVisibleTables(DatabaseModel database)
    {
        // With system tables shown, no provider lookup is needed at all.
        if (BrowserSettings.ShowSystemTables)
            return database.Tables;

        var provider = ConnectionState.GetProvider(Connection.Type);
        var systemSchemas = provider.SystemSchemas;

        // An empty schema list means the provider defines no system schemas, so nothing is
        // filtered.
        if (systemSchemas.Count == 0)
            return database.Tables;

        // Schema comparison ignores case, so "PG_CATALOG" and "pg_catalog" are both hidden.
        return database.Tables.Where(t =>
            !systemSchemas.Contains(t.Schema, StringComparer.OrdinalIgnoreCase));
    }

    private string GetIcon(DatabaseTreeItem? item)
    {
        return item?.ItemType switch
        {
            "database" => GarvazoIcons.Connection,
            "table" => GarvazoIcons.Table,
            "column" => GarvazoIcons.Column,
            "index" => GarvazoIcons.Index,
            _ => GarvazoIcons.Info
        };
    }

    private string GetConnectionErrorTooltip()
    {
        // A recorded error message takes priority over the generic status text.
        if (!string.IsNullOrEmpty(_lastError))
            return _lastError;

        return Connection.HealthStatus switch
        {
            ConnectionHealthStatus.ConnectionFailed => "Connection failed",
            ConnectionHealthStatus.ConnectionTimeout => "Connection timed out",
            _ => "Click to reconnect"
        };
    }

    private async Task RefreshConnection()
    {
        // The flag is raised and rendered before the await so the chip shows "Checking" and the
        // refresh button is disabled during the check.
        _isRefreshing = true;
        StateHasChanged();

        try
        {
            var result = await HealthMonitor.CheckConnectionHealthAsync(Connection);
            var oldStatus = Connection.HealthStatus;

            // Update connection state
            Connection.Active = result.IsHealthy;
            // Any unhealthy result is recorded as ConnectionFailed, never as a timeout, so the
            // tooltip then falls back to _lastError or "Connection failed".
            Connection.HealthStatus = result.IsHealthy
                ? ConnectionHealthStatus.Healthy
                : ConnectionHealthStatus.ConnectionFailed;
            Connection.LastHealthCheckTime = result.CheckTime;
            // Stored even when healthy, where it may be null; the tooltip then falls back to the
            // health status text.
            _lastError = result.ErrorMessage;
            if (Connection.HealthStatus != oldStatus)
                await MessageBus.PublishAsync(new ConnectionHealthChanged(Connection.Id, Connection.HealthStatus, oldStatus, result.ErrorMessage));

            // If reconnected, reload the database tree
            if (result.IsHealthy)
            {
                await ConnectionState.RefreshDatabaseAsync(Connection);
                Snackbar.AddGarvazoNotification($"Reconnected to {Connection.Name}", Severity.Success);
            }
            else
            {
                Snackbar.AddGarvazoNotification($"Failed to reconnect: {result.ErrorMessage}", Severity.Error);
            }
        }
        finally
        {
            _isRefreshing = false;
            StateHasChanged();
        }
    }

    private async Task NewQuery()
    {
        var queryModel = QueryState.AddQuery("Untitled");
        queryModel.ConnectionId = Connection.Id;
        await MessageBus.PublishAsync(new FocusQuery(queryModel));
    }

    private async Task EditConnection()
    {
        var dialogModel = new ConnectionDialogModel
        {
            EditingConnectionId = Connection.Id,
            Name = Connection.Name,
            Type = Connection.Type,
            ConnectionString = Connection.ConnectionString,
            SaveCredentials = Connection.SaveCredentials
        };
        await MessageBus.PublishAsync(new PromptCreateConnection(dialogModel));
    }

    private async Task DeleteConnection()
    {
        await MessageBus.PublishAsync(new DeleteConnection(Connection.Id));
    }

    private async Task AddDatabase()
    {
        var options = GarvazoDialogs.CreateDefaultOptions(MaxWidth.Small);

        // The first await opens the dialog; the second waits for the user to close it.
        var dialogResult = await (await DialogService.ShowAsync<CreateDatabaseDialog>("New Database", options)).Result;

        if (dialogResult.Canceled)
            return;

        // A non-cancelled result is expected to carry the new database name as a string; any other
        // type throws here.
        var databaseName = (string)dialogResult.Data!;

        var provider = ConnectionState.GetProvider(Connection.Type);
        var createScript = await provider.Commands.GenerateCreateDatabaseScript(databaseName);

        var queryModel = new QueryModel
        {
            ConnectionId = Connection.Id,
            DatabaseName = databaseName,
            Query = createScript
        };

        // The create script runs against the name being created as its DatabaseName.
        var queryResult = await ConnectionState.ExecuteQueryAsync(queryModel);

        // On error the DatabaseCreated event is not published, so no listener sees a database that
        // does not exist.
        if (!string.IsNullOrWhiteSpace(queryResult.Error))
        {
            Snackbar.AddGarvazoNotification(queryResult.Error, Severity.Error);
            return;
        }

        await MessageBus.PublishAsync(new DatabaseCreated(Connection, databaseName));
    }

    private async Task CreateTable(DatabaseModel database)
    {
        // The generated table is always "NewTable" in schema "public" with an Id and a Name
        // column.
        var provider = ConnectionState.GetProvider(Connection.Type);
        var createScript = await provider.Commands.GenerateCreateTableScript(
            database.Name,
            "public",
            "NewTable",
            new[]
            {
                new ColumnDefinition("Id", "INTEGER", false, "SERIAL", false),
                new ColumnDefinition("Name", "VARCHAR(100)", false, null, false)
            });

        var queryModel = new QueryModel
        {
            ConnectionId = Connection.Id,
            DatabaseName = database.Name,
            Query = createScript
        };

        var queryResult = await ConnectionState.ExecuteQueryAsync(queryModel);
        if (!string.IsNullOrWhiteSpace(queryResult.Error))
        {
            Snackbar.AddGarvazoNotification(queryResult.Error, Severity.Error);
            return;
        }

        await RefreshTable(database);
    }

    private async Task SelectTop1000(string databaseName, TableInfo table)
    {
        var provider = ConnectionState.GetProvider(Connection.Type);
        var selectScript = await provider.Commands.GenerateSelectTopScript(databaseName, table.Schema, table.Name, 1000);

        // Produces a title such as "Select Top 1000 - dbo.Orders"; the 1000 here must stay in step
        // with the row count passed to the script generator above.
        var queryModel = QueryState.AddQuery($"Select Top 1000 - {table.DisplayName}");
        queryModel.ConnectionId = Connection.Id;
        queryModel.DatabaseName = databaseName;
        queryModel.Query = selectScript.Trim();
        await MessageBus.PublishAsync(new FocusQuery(queryModel));
    }

    private async Task EditData(string databaseName, TableInfo table)
    {
        // Open the table editor
        await MessageBus.PublishAsync(new OpenTableEditor(
            Connection.Id,
            databaseName,
            table.Schema,
            table.Name));
    }

    private async Task GenerateData(DatabaseModel database, TableInfo table)
    {
        // Ensure columns are loaded
        if (!database.LoadedColumnTables.Contains(table.DisplayName))
        {
            await ConnectionState.LoadColumnsAsync(Connection, database, table.Schema, table.Name);
        }

        // A table missing from TableColumns becomes an empty list and is then rejected with a
        // warning instead of opening the dialog.
        var columns = database.TableColumns.GetValueOrDefault(table.DisplayName) ?? new List<ColumnInfo>();

        if (columns.Count == 0)
        {
            Snackbar.Add("No columns found for table", Severity.Warning);
            return;
        }

        // Build connection string for database access
        var provider = ConnectionState.GetProvider(Connection.Type);
        // The stored connection string targets the server; the dialog needs one pointing at this
        // specific database.
        var connectionString = provider.UpdateConnectionString(Connection.ConnectionString, database.Name);

        // Open the data generation dialog
        var options = new DialogOptions
        {
            CloseOnEscapeKey = true,
            BackgroundClass = "garvazo-dialog",
            MaxWidth = MaxWidth.Large,
            FullWidth = true,
            CloseButton = false
        };

        var parameters = new DialogParameters<DataGenerationDialog>
        {
            { x => x.TableName, table.Name },
            { x => x.Schema, table.Schema },
            { x => x.Database, database.Name },
            { x => x.Columns, columns },
            { x => x.Provider, provider },
            { x => x.ConnectionString, connectionString }
        };

        var dialog = await DialogService.ShowAsync<DataGenerationDialog>("Generate Data", parameters, options);
        var result = await dialog.Result;

        // If data was generated, refresh the table
        if (result != null && !result.Canceled && result.Data is bool insertedData && insertedData)
        {
            await RefreshTable(database);
        }
    }

    private async Task RefreshDatabase(DatabaseModel database)
    {
        await ConnectionState.RefreshDatabaseAsync(Connection);
        await RefreshTreeView();
    }

    private async Task RefreshTable(DatabaseModel database)
    {
        // Clearing the flag forces LoadTablesAsync to refetch rather than keep the cached list,
        // and the markup shows a spinner meanwhile.
        database.TablesLoaded = false;
        await ConnectionState.LoadTablesAsync(Connection, database);
        await RefreshTreeView();
    }

    private async Task LoadTables(DatabaseModel database)
    {
        // Guards keep re-expanding a node from refetching data already loaded.
        if (database is null || database.TablesLoaded) return;
        await ConnectionState.LoadTablesAsync(Connection, database);
        await RefreshTreeView();
    }

    private async Task LoadIndexes(DatabaseModel database)
    {
        if (database is null || database.IndexesLoaded) return;
        await ConnectionState.LoadIndexesAsync(Connection, database);
        await RefreshTreeView();
    }

    private async Task LoadRoutines(DatabaseModel database)
    {
        if (database is null || database.RoutinesLoaded) return;
        await ConnectionState.LoadRoutinesAsync(Connection, database);
        await RefreshTreeView();
    }

    private async Task LoadColumns(DatabaseModel database, TableInfo table)
    {
        if (database is null) return;
        // Columns are tracked per table display name, so each table loads at most once until the
        // database is reloaded.
        if (!database.LoadedColumnTables.Contains(table.DisplayName))
        {
            await ConnectionState.LoadColumnsAsync(Connection, database, table.Schema, table.Name);
            await RefreshTreeView();
        }
    }

    /// <summary>
    /// Returns a Task so callers can await it like the load methods, though it only schedules a
    /// re-render.
    /// </summary>
    private Task RefreshTreeView()
    {
        StateHasChanged();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Handles the <see cref="ExpandDatabase"/> command to expand a database node.
    /// </summary>
    /// <param name="message">The expand database command.</param>
    /// <returns>A task that completes when the database node is expanded.</returns>
    public async Task Consume(ExpandDatabase message)
    {
        // Yielding lets the current render finish before the tree items are touched.
        await Task.Yield(); // Workaround for MudBlazor default_params being unset
        // Resolves only if the tree item was captured by @ref for this database name; a database
        // not yet rendered is silently skipped, but the panel still re-renders.
        if (_databases.TryGetValue(message.DatabaseName, out var treeview))
        {
            await treeview.ExpandAllAsync();
            await treeview.ReloadAsync();
        }
        StateHasChanged();
    }

    /// <summary>
    /// Initializes the component and subscribes to message bus events.
    /// </summary>
    protected override void OnInitialized()
    {
        // Subscriptions are paired with Unsubscribe in Dispose; adding a message type needs both,
        // or a disposed panel keeps receiving messages.
        MessageBus.Subscribe<ExpandDatabase>(this);
        MessageBus.Subscribe<ExpandTable>(this);
        MessageBus.Subscribe<ConnectionHealthChanged>(this);
    }

    /// <inheritdoc />
    public void Dispose()
    {
        MessageBus.Unsubscribe<ExpandDatabase>(this);
        MessageBus.Unsubscribe<ExpandTable>(this);
        MessageBus.Unsubscribe<ConnectionHealthChanged>(this);
    }

    /// <summary>
    /// Handles connection health change events to update the connection status indicator.
    /// </summary>
    /// <param name="message">The connection health changed event.</param>
    /// <returns>A task that completes when the health state is updated.</returns>
    public async Task Consume(ConnectionHealthChanged message)
    {
        // Every panel receives every health event; only the one showing this connection reacts.
        if (message.ConnectionId != Connection.Id)
            return;

        // The bus may deliver this off the renderer's sync context, so the field write and
        // re-render are marshalled through InvokeAsync.
        await InvokeAsync(() =>
        {
            _lastError = message.ErrorMessage;
            StateHasChanged();
        });
    }

    /// <summary>
    /// Handles the <see cref="ExpandTable"/> command to expand a table node.
    /// </summary>
    /// <param name="message">The expand table command.</param>
    /// <returns>A task that completes when the table node is expanded.</returns>
    public async Task Consume(ExpandTable message)
    {
        await Task.Yield(); // Workaround for MudBlazor default_params being unset

        // First expand the database node
        if (_databases.TryGetValue(message.Database.Name, out var databaseTreeview))
        {
            await databaseTreeview.ExpandAllAsync();
            await databaseTreeview.ReloadAsync();
        }

        // Then expand the table node
        if (_tables.TryGetValue($"{message.Database.Name}|{message.TableDisplayName}", out var tableTreeview))
        {
            await tableTreeview.ExpandAllAsync();
            await tableTreeview.ReloadAsync();
        }

        StateHasChanged();
    }
}
