namespace Garvazo.Components.Search;

/// <summary>
/// One search hit: shown by its name, with the action run when it is picked.
/// </summary>
public class SearchModel
{
    public string Name { get; set; } = string.Empty;

    public string? Description { get; set; }

    public ResultKind Kind { get; set; }

    public string Icon { get; set; } = string.Empty;

    public Func<Task>? SearchAction { get; set; }

    public override string ToString() => Name;
}
