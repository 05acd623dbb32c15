using System.Text.Json.Serialization;
using Garvazo.Contracts.Database;

namespace Garvazo.Contracts.Connections;

/// <summary>
/// A saved connection to a database server or file, with the databases loaded from it.
/// </summary>
public class ConnectionModel
{
    public Guid Id { get; set; } = Guid.NewGuid();

    public string Name { get; set; } = string.Empty;

    public string ConnectionString { get; set; } = string.Empty;

    public DatabaseType Type { get; set; }

    /// <summary>
    /// When false the password is left out of the stored connection string.
    /// </summary>
    public bool SaveCredentials { get; set; }

    [JsonIgnore]
    public bool Active { get; set; }

    [JsonIgnore]
    public ConnectionHealthStatus HealthStatus { get; set; }

    [JsonIgnore]
    public DateTime? LastHealthCheckTime { get; set; }

    [JsonIgnore]
    public List<DatabaseModel> Databases { get; set; } = new();
}

public enum ConnectionHealthStatus
{
    Unknown,
    Checking,
    Healthy,
    ConnectionFailed,
    ConnectionTimeout
}

public record ConnectionHealthCheckResult(bool IsHealthy, DateTime CheckTime, string? ErrorMessage = null);
