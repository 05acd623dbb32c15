using Garvazo.Components.Connections.Providers;
using Garvazo.Contracts.Database;

namespace Garvazo.Components.Connections;

/// <summary>
/// One provider per engine.
/// </summary>
public class DatabaseProviderFactory : IDatabaseProviderFactory
{
    private readonly SqliteProvider _sqlite = new();
    private readonly PostgresProvider _postgres = new();

    public IDatabaseProvider GetProvider(DatabaseType type) => type switch
    {
        DatabaseType.Sqlite => _sqlite,
        DatabaseType.Postgres => _postgres,
        _ => throw new NotSupportedException($"No provider for {type}")
    };
}
