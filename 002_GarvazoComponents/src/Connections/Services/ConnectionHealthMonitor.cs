using System.Collections.Concurrent;
using Garvazo.Components.Connections.Events;
using Garvazo.Contracts.Connections;
using Mythetech.Framework.Infrastructure.MessageBus;

namespace Garvazo.Components.Connections.Services;

/// <summary>
/// Checks every connection on a timer, skipping those used recently, and publishes
/// <see cref="ConnectionHealthChanged"/> when a connection's status changes.
/// </summary>
public class ConnectionHealthMonitor : IConnectionHealthMonitor
{
    private const string TimedOut = "Connection timed out";
    private static readonly TimeSpan CheckTimeout = TimeSpan.FromSeconds(5);

    private readonly ConnectionState _connectionState;
    private readonly IMessageBus _messageBus;
    private readonly TimeSpan _interval;
    private readonly ConcurrentDictionary<Guid, DateTime> _lastActivity = new();
    private Timer? _timer;

    public ConnectionHealthMonitor(ConnectionState connectionState, IMessageBus messageBus, TimeSpan? interval = null)
    {
        _connectionState = connectionState;
        _messageBus = messageBus;
        _interval = interval ?? TimeSpan.FromSeconds(30);
    }

    public Task StartAsync()
    {
        _timer ??= new Timer(_ => _ = CheckAllAsync(), null, _interval, _interval);
        return Task.CompletedTask;
    }

    public Task StopAsync()
    {
        Dispose();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Opens the connection and runs SELECT 1, giving up after a few seconds.
    /// </summary>
    public async Task<ConnectionHealthCheckResult> CheckConnectionHealthAsync(ConnectionModel connection)
    {
        try
        {
            using var timeout = new CancellationTokenSource(CheckTimeout);
            await using var db = _connectionState.GetProvider(connection.Type).CreateConnection(connection.ConnectionString);
            await db.OpenAsync(timeout.Token);
            await using var command = db.CreateCommand();
            command.CommandText = "SELECT 1";
            await command.ExecuteScalarAsync(timeout.Token);
            return new ConnectionHealthCheckResult(true, DateTime.Now);
        }
        catch (Exception e)
        {
            return new ConnectionHealthCheckResult(false, DateTime.Now, e is OperationCanceledException ? TimedOut : e.Message);
        }
    }

    public void RecordActivity(Guid connectionId) => _lastActivity[connectionId] = DateTime.UtcNow;

    private async Task CheckAllAsync()
    {
        var due = _connectionState.Connections.ToList()
            .Where(c => !_lastActivity.TryGetValue(c.Id, out var last) || DateTime.UtcNow - last >= _interval);
        await Task.WhenAll(due.Select(CheckAsync));
    }

    private async Task CheckAsync(ConnectionModel connection)
    {
        var result = await CheckConnectionHealthAsync(connection);
        var oldStatus = connection.HealthStatus;
        var newStatus = result.IsHealthy ? ConnectionHealthStatus.Healthy
            : result.ErrorMessage == TimedOut ? ConnectionHealthStatus.ConnectionTimeout
            : ConnectionHealthStatus.ConnectionFailed;

        connection.Active = result.IsHealthy;
        connection.HealthStatus = newStatus;
        connection.LastHealthCheckTime = result.CheckTime;

        if (newStatus != oldStatus)
            await _messageBus.PublishAsync(new ConnectionHealthChanged(connection.Id, newStatus, oldStatus, result.ErrorMessage));
    }

    public void Dispose()
    {
        _timer?.Dispose();
        _timer = null;
    }
}
