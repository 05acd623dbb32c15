namespace Garvazo.Contracts.Queries.Editing;

public enum ChangeType
{
    Insert,
    Update,
    Delete
}

/// <summary>
/// One row's edit: the row as loaded and the values typed into it.
/// </summary>
public class PendingChange
{
    public int RowIndex { get; init; }

    public ChangeType Type { get; set; }

    public Dictionary<string, object?>? OriginalValues { get; init; }

    public Dictionary<string, object?>? NewValues { get; init; }

    /// <summary>
    /// The columns whose new value differs from the loaded one, compared as text.
    /// </summary>
    public IEnumerable<string> GetModifiedColumns() =>
        NewValues?.Keys.Where(column => OriginalValues == null ||
            !SameValue(OriginalValues.GetValueOrDefault(column), NewValues[column])).ToList() ?? [];

    /// <summary>
    /// The grid edits text, so 5 and "5" are the same value.
    /// </summary>
    public static bool SameValue(object? original, object? value) => original?.ToString() == value?.ToString();
}
