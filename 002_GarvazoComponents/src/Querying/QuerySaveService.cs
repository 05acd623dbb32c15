using System.Text.Json;

namespace Garvazo.Components.Querying;

/// <summary>
/// Keeps each query as a JSON file in the user's application-data folder.
/// </summary>
public class QuerySaveService : IQuerySaveService
{
    private readonly SemaphoreSlim _lock = new(1, 1);

    private static string Folder =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), "Garvazo", "queries");

    public async Task SaveQueryAsync(QueryModel query)
    {
        await _lock.WaitAsync();
        try
        {
            Directory.CreateDirectory(Folder);
            await File.WriteAllTextAsync(PathOf(query), JsonSerializer.Serialize(query));
        }
        finally
        {
            _lock.Release();
        }
    }

    public async Task DeleteQueryAsync(QueryModel query)
    {
        await _lock.WaitAsync();
        try
        {
            File.Delete(PathOf(query));
        }
        finally
        {
            _lock.Release();
        }
    }

    public async Task<IEnumerable<QueryModel>> LoadQueriesAsync()
    {
        if (!Directory.Exists(Folder)) return Array.Empty<QueryModel>();

        var queries = new List<QueryModel>();
        foreach (var file in Directory.GetFiles(Folder, "*.json"))
        {
            var query = JsonSerializer.Deserialize<QueryModel>(await File.ReadAllTextAsync(file));
            if (query != null) queries.Add(query);
        }
        return queries;
    }

    private static string PathOf(QueryModel query) => Path.Combine(Folder, $"{query.Id}.json");
}
