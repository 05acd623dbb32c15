namespace Garvazo.Components.Querying;

/// <summary>
/// The open query tabs and the active one. Every tab is kept through the save service, so the tabs
/// survive a restart.
/// </summary>
public class QueryState(IQuerySaveService saveService)
{
    private readonly List<QueryModel> _queries = new();

    public QueryModel? Active { get; private set; }

    public IEnumerable<QueryModel> Queries => _queries;

    public event Action? StateChanged;

    public async Task InitializeAsync()
    {
        if (_queries.Count > 0) return;

        foreach (var query in (await saveService.LoadQueriesAsync()).OrderBy(q => q.Order))
        {
            query.IsDirty = false;
            _queries.Add(query);
        }

        Active = _queries.FirstOrDefault();
        NotifyStateChanged();
    }

    public QueryModel AddQuery(string name)
    {
        var query = new QueryModel { Name = name, Order = NextOrder() };
        Add(query);
        return query;
    }

    public void SetActive(QueryModel query)
    {
        Active = query;
        NotifyStateChanged();
    }

    public async Task Remove(QueryModel query)
    {
        await RemoveAll(new[] { query });
    }

    public async Task CloseOthers(QueryModel query)
    {
        await RemoveAll(_queries.Where(q => q.Id != query.Id).ToList());
        SetActive(query);
    }

    public async Task CloseToRight(QueryModel query)
    {
        await RemoveAll(_queries.Where(q => q.Order > query.Order).ToList());
    }

    public async Task CloseAllTabs()
    {
        await RemoveAll(_queries.ToList());
    }

    public QueryModel Clone(QueryModel query)
    {
        var clone = new QueryModel
        {
            Name = $"{query.Name} (Copy)",
            Query = query.Query,
            ConnectionId = query.ConnectionId,
            DatabaseName = query.DatabaseName,
            EmphasisColor = query.EmphasisColor,
            Order = NextOrder()
        };
        Add(clone);
        return clone;
    }

    /// <summary>
    /// Moves the query to the place of the tab that now has <paramref name="order"/>, before it;
    /// an order past every tab moves it last.
    /// </summary>
    public void ReorderQuery(Guid queryId, int order)
    {
        var ordered = _queries.OrderBy(q => q.Order).ToList();
        var query = ordered.FirstOrDefault(q => q.Id == queryId);
        if (query == null) return;

        var target = ordered.FirstOrDefault(q => q.Order == order && q.Id != queryId);
        ordered.Remove(query);
        ordered.Insert(target == null ? ordered.Count : ordered.IndexOf(target), query);

        for (var i = 0; i < ordered.Count; i++)
        {
            ordered[i].Order = i;
        }

        foreach (var q in ordered)
        {
            _ = saveService.SaveQueryAsync(q);
        }
        NotifyStateChanged();
    }

    public async Task Rename(QueryModel query, string name)
    {
        query.Name = name;
        await saveService.SaveQueryAsync(query);
        NotifyStateChanged();
    }

    /// <summary>
    /// Stores the query with its current text and clears its dirty mark.
    /// </summary>
    public async Task Save(QueryModel query)
    {
        await saveService.SaveQueryAsync(query);
        query.IsDirty = false;
        NotifyStateChanged();
    }

    public void NotifyStateChanged() => StateChanged?.Invoke();

    private void Add(QueryModel query)
    {
        _queries.Add(query);
        _ = saveService.SaveQueryAsync(query);
        SetActive(query);
    }

    private async Task RemoveAll(IReadOnlyCollection<QueryModel> queries)
    {
        foreach (var query in queries)
        {
            _queries.Remove(query);
            await saveService.DeleteQueryAsync(query);
        }

        if (Active == null || queries.Contains(Active))
        {
            Active = _queries.OrderBy(q => q.Order).LastOrDefault();
        }
        NotifyStateChanged();
    }

    private int NextOrder() => _queries.Count == 0 ? 0 : _queries.Max(q => q.Order) + 1;
}
