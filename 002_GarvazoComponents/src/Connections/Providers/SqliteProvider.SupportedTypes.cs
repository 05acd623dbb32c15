using Garvazo.Contracts.Database;

namespace Garvazo.Components.Connections.Providers;

public partial class SqliteProvider : ISupportedTypeProvider
{
    public DatabaseType DatabaseType => DatabaseType.Sqlite;

    public IReadOnlyList<string> SupportedTypes { get; } = ["INTEGER", "TEXT", "REAL", "BLOB", "NUMERIC"];
}
