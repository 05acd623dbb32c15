using System.Text.Json;
using Garvazo.Components.Connections;
using Garvazo.Contracts.Connections;
using Garvazo.Contracts.Database;
using Microsoft.Data.Sqlite;
using Npgsql;

namespace Garvazo.App;

/// <summary>
/// Keeps the connections in connections.json under the user's application data folder; a
/// password is stored only when the connection saves its credentials.
/// </summary>
public class ConnectionService : IConnectionService
{
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    private readonly string _path;

    public ConnectionService(string? folder = null)
    {
        _path = Path.Combine(folder ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), "Garvazo"), "connections.json");
    }

    public async Task<List<ConnectionModel>> LoadConnectionsAsync()
    {
        if (!File.Exists(_path))
            return new List<ConnectionModel>();

        await using var stream = File.OpenRead(_path);
        return await JsonSerializer.DeserializeAsync<List<ConnectionModel>>(stream, JsonOptions) ?? new List<ConnectionModel>();
    }

    public async Task SaveConnectionsAsync(IEnumerable<ConnectionModel> connections)
    {
        var stored = connections.Select(c => new ConnectionModel
        {
            Id = c.Id,
            Name = c.Name,
            Type = c.Type,
            SaveCredentials = c.SaveCredentials,
            ConnectionString = c.SaveCredentials ? c.ConnectionString : WithoutPassword(c.Type, c.ConnectionString)
        }).ToList();

        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        await using var stream = File.Create(_path);
        await JsonSerializer.SerializeAsync(stream, stored, JsonOptions);
    }

    private static string WithoutPassword(DatabaseType type, string connectionString)
    {
        System.Data.Common.DbConnectionStringBuilder builder = type switch
        {
            DatabaseType.Postgres => new NpgsqlConnectionStringBuilder(connectionString),
            DatabaseType.Sqlite => new SqliteConnectionStringBuilder(connectionString),
            _ => new System.Data.Common.DbConnectionStringBuilder { ConnectionString = connectionString }
        };
        builder.Remove("Password");
        return builder.ConnectionString;
    }
}
