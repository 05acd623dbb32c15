using Garvazo.Contracts.Connections;
using Microsoft.Extensions.DependencyInjection;

namespace Garvazo.Components.Connections.Services;

/// <summary>
/// Service interface for monitoring connection health and detecting transitions.
/// </summary>
public interface IConnectionHealthMonitor : IDisposable
{
    /// <summary>
    /// Starts the health monitoring timer.
    /// </summary>
    Task StartAsync();

    /// <summary>
    /// Stops the health monitoring timer.
    /// </summary>
    Task StopAsync();

    /// <summary>
    /// Performs a health check on a connection.
    /// </summary>
    Task<ConnectionHealthCheckResult> CheckConnectionHealthAsync(ConnectionModel connection);

    /// <summary>
    /// Records user activity for a connection.
    /// </summary>
    void RecordActivity(Guid connectionId);
}
