/*
 * Code-behind for a row that edits one column definition, changing the parent's model in place and
 * reporting edits through Changed. Primary-key toggles are reported first through
 * PrimaryKeyChanged.
 */
using Garvazo.Components.Theme;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Garvazo.Components.Scaffolding;

public partial class ColumnDefinitionRow : ComponentBase
{
    [Parameter, EditorRequired]
    public ColumnDefinitionModel Column { get; set; } = null!;

    [Parameter]
    public IReadOnlyList<string> SupportedTypes { get; set; } = [];

    [Parameter]
    public bool PrimaryKeyDisabled { get; set; }

    [Parameter]
    public bool CanRemove { get; set; } = true;

    [Parameter]
    public EventCallback OnRemove { get; set; }

    [Parameter]
    public EventCallback<bool> PrimaryKeyChanged { get; set; }

    [Parameter]
    public EventCallback Changed { get; set; }

    private Task NotifyChangedAsync() => Changed.InvokeAsync();

    private async Task HandlePrimaryKeyChanged()
    {
        // Making a column the primary key also clears IsNullable before either callback runs, so
        // parents never see a nullable key.
        if (Column.IsPrimaryKey)
        {
            Column.IsNullable = false;
        }

        await PrimaryKeyChanged.InvokeAsync(Column.IsPrimaryKey);
        await Changed.InvokeAsync();
    }
}
