namespace Garvazo.Components.Querying.Editing;

/// <summary>
/// The rows selected in a result grid, by row index. A plain click selects one row, Ctrl toggles a
/// row and Shift selects the range from the last clicked row.
/// </summary>
public class RowSelectionState
{
    private int? _anchor;
    private int _rowCount;

    public HashSet<int> SelectedIndices { get; } = new();

    public bool HasSelection => SelectedIndices.Count > 0;

    public int SelectedCount => SelectedIndices.Count;

    /// <summary>
    /// True while every row of the grid is selected.
    /// </summary>
    public bool SelectAllChecked => _rowCount > 0 && SelectedIndices.Count == _rowCount;

    public event Action? SelectionChanged;

    public void ToggleSelection(int rowIndex, bool ctrlPressed, bool shiftPressed, int rowCount)
    {
        _rowCount = rowCount;
        if (shiftPressed && _anchor is int anchor)
        {
            SelectedIndices.Clear();
            for (var i = Math.Min(anchor, rowIndex); i <= Math.Max(anchor, rowIndex) && i < rowCount; i++)
            {
                SelectedIndices.Add(i);
            }
        }
        else
        {
            if (ctrlPressed)
            {
                if (!SelectedIndices.Remove(rowIndex)) SelectedIndices.Add(rowIndex);
            }
            else
            {
                SelectedIndices.Clear();
                SelectedIndices.Add(rowIndex);
            }
            _anchor = rowIndex;
        }

        SelectionChanged?.Invoke();
    }

    public void SelectAll(int rowCount)
    {
        _rowCount = rowCount;
        SelectedIndices.Clear();
        SelectedIndices.UnionWith(Enumerable.Range(0, rowCount));
        SelectionChanged?.Invoke();
    }

    public void ClearSelection()
    {
        SelectedIndices.Clear();
        _anchor = null;
        SelectionChanged?.Invoke();
    }

    public bool IsSelected(int rowIndex) => SelectedIndices.Contains(rowIndex);

    /// <summary>
    /// The selected rows in index order; indices past the end of <paramref name="rows"/> are skipped.
    /// </summary>
    public List<Dictionary<string, object?>> GetSelectedRows(List<Dictionary<string, object>> rows) =>
        SelectedIndices.Where(i => i < rows.Count).Order()
            .Select(i => rows[i].ToDictionary(cell => cell.Key, cell => (object?)cell.Value))
            .ToList();
}
