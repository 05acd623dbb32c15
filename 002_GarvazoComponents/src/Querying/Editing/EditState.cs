using Garvazo.Contracts.Queries.Editing;

namespace Garvazo.Components.Querying.Editing;

/// <summary>
/// The edits made to one query's result grid, one pending change per row index.
/// </summary>
public class EditState
{
    private readonly Dictionary<int, PendingChange> _changes = new();

    public bool IsEditMode { get; set; }

    public bool HasChanges => _changes.Count > 0;

    public int InsertedRowCount => Count(ChangeType.Insert);

    public int UpdatedRowCount => Count(ChangeType.Update);

    public int DeletedRowCount => Count(ChangeType.Delete);

    public IEnumerable<PendingChange> PendingChanges => _changes.Values.OrderBy(c => c.RowIndex).ToList();

    public event Action? StateChanged;

    public void DiscardAllChanges()
    {
        _changes.Clear();
        StateChanged?.Invoke();
    }

    public bool IsRowDeleted(int rowIndex) => Is(rowIndex, ChangeType.Delete);

    public bool IsRowInserted(int rowIndex) => Is(rowIndex, ChangeType.Insert);

    public bool IsCellModified(int rowIndex, string column) =>
        _changes.TryGetValue(rowIndex, out var change) && change.GetModifiedColumns().Contains(column);

    public object? GetEffectiveValue(int rowIndex, string column, Dictionary<string, object> row) =>
        _changes.TryGetValue(rowIndex, out var change) && change.NewValues?.TryGetValue(column, out var value) == true
            ? value
            : row.GetValueOrDefault(column);

    /// <summary>
    /// Records the cell's new value; a value equal to the loaded one drops the cell's edit, and the
    /// row's change once no cell differs.
    /// </summary>
    public void UpdateCell(int rowIndex, string column, object? value, Dictionary<string, object> originalRow)
    {
        if (!_changes.TryGetValue(rowIndex, out var change))
        {
            change = NewChange(rowIndex, ChangeType.Update, originalRow);
            _changes[rowIndex] = change;
        }

        change.NewValues![column] = value;
        if (change.Type != ChangeType.Insert && PendingChange.SameValue(change.OriginalValues!.GetValueOrDefault(column), value))
        {
            change.NewValues.Remove(column);
            if (change.Type == ChangeType.Update && change.NewValues.Count == 0)
                _changes.Remove(rowIndex);
        }
        StateChanged?.Invoke();
    }

    /// <summary>
    /// Marks the row for deletion; its cell edits are kept so that restoring it brings them back.
    /// </summary>
    public void DeleteRow(int rowIndex, Dictionary<string, object> row)
    {
        if (_changes.TryGetValue(rowIndex, out var change))
            change.Type = ChangeType.Delete;
        else
            _changes[rowIndex] = NewChange(rowIndex, ChangeType.Delete, row);
        StateChanged?.Invoke();
    }

    public void UndeleteRow(int rowIndex)
    {
        if (!_changes.TryGetValue(rowIndex, out var change) || change.Type != ChangeType.Delete)
            return;

        if (change.NewValues?.Count > 0)
            change.Type = ChangeType.Update;
        else
            _changes.Remove(rowIndex);
        StateChanged?.Invoke();
    }

    /// <summary>
    /// Drops a change once it has been written to the database.
    /// </summary>
    public void RemoveChange(PendingChange change)
    {
        if (_changes.Remove(change.RowIndex))
            StateChanged?.Invoke();
    }

    private static PendingChange NewChange(int rowIndex, ChangeType type, Dictionary<string, object> row) => new()
    {
        RowIndex = rowIndex,
        Type = type,
        OriginalValues = row.ToDictionary(pair => pair.Key, pair => (object?)pair.Value),
        NewValues = new()
    };

    private bool Is(int rowIndex, ChangeType type) => _changes.TryGetValue(rowIndex, out var change) && change.Type == type;

    private int Count(ChangeType type) => _changes.Values.Count(c => c.Type == type);
}
