using System.Runtime.CompilerServices;
using Garvazo.Components.Connections;
using Garvazo.Components.Connections.Commands;
using Garvazo.Components.Querying;
using Garvazo.Components.Querying.Commands;
using Garvazo.Components.Theme;
using Mythetech.Framework.Infrastructure.MessageBus;

namespace Garvazo.Components.Search;

/// <summary>
/// Finds connections, databases, tables and open queries whose name contains the text, ignoring
/// case. A database whose tables are not loaded yet has them loaded first.
/// </summary>
public class SearchService(ConnectionState connections, QueryState queries, IMessageBus bus)
{
    public async IAsyncEnumerable<SearchModel> SearchAsync(string query, [EnumeratorCancellation] CancellationToken token)
    {
        bool Matches(string name) => name.Contains(query.Trim(), StringComparison.OrdinalIgnoreCase);

        foreach (var connection in connections.Connections.ToList())
        {
            if (Matches(connection.Name))
            {
                yield return new SearchModel
                {
                    Name = connection.Name,
                    Kind = ResultKind.Connection,
                    Icon = GarvazoIcons.Connection,
                    SearchAction = async () =>
                    {
                        var newQuery = queries.AddQuery("Untitled");
                        newQuery.ConnectionId = connection.Id;
                        await bus.PublishAsync(new FocusQuery(newQuery));
                    }
                };
            }

            foreach (var database in connection.Databases.ToList())
            {
                token.ThrowIfCancellationRequested();
                if (Matches(database.Name))
                {
                    yield return new SearchModel
                    {
                        Name = database.Name,
                        Description = $"Database on {connection.Name}",
                        Kind = ResultKind.Database,
                        Icon = GarvazoIcons.Connection,
                        SearchAction = () => bus.PublishAsync(new ExpandDatabase(database.Name))
                    };
                }

                if (!database.TablesLoaded)
                {
                    await connections.LoadTablesAsync(connection, database);
                }

                foreach (var table in database.Tables.Where(t => Matches(t.DisplayName)).ToList())
                {
                    yield return new SearchModel
                    {
                        Name = table.DisplayName,
                        Description = $"Table in {database.Name} on {connection.Name}",
                        Kind = ResultKind.Table,
                        Icon = GarvazoIcons.Table,
                        SearchAction = () => bus.PublishAsync(new ExpandTable(database, table.DisplayName))
                    };
                }
            }
        }

        foreach (var open in queries.Queries.Where(q => Matches(q.Name)).ToList())
        {
            yield return new SearchModel
            {
                Name = open.Name,
                Kind = ResultKind.Query,
                Icon = GarvazoIcons.Query,
                SearchAction = () => bus.PublishAsync(new FocusQuery(open))
            };
        }
    }
}
