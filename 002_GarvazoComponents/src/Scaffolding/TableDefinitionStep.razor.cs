using Microsoft.AspNetCore.Components;

namespace Garvazo.Components.Scaffolding;

/// <summary>
/// Wizard step editing one table: its name and its column rows.
/// </summary>
public partial class TableDefinitionStep : ComponentBase
{
    [Parameter, EditorRequired]
    public TableDefinitionModel Table { get; set; } = null!;

    [Parameter]
    public IReadOnlyList<string> SupportedTypes { get; set; } = [];

    [Parameter]
    public EventCallback TableChanged { get; set; }

    private Task NotifyChangedAsync() => TableChanged.InvokeAsync();

    private Task AddColumnAsync()
    {
        Table.Columns.Add(new ColumnDefinitionModel());
        return NotifyChangedAsync();
    }

    private Task RemoveColumnAsync(ColumnDefinitionModel column)
    {
        Table.Columns.Remove(column);
        return NotifyChangedAsync();
    }
}
