using Garvazo.Components.Querying.Consumers;
using Garvazo.Components.Querying.Commands;
using Garvazo.Components.RequestContextPanel;
using Garvazo.Components.RequestContextPanel.Commands;
using Garvazo.Contracts.Database;
using Garvazo.Contracts.Queries;
using Garvazo.Components.Theme;
using System.Linq;
using System.Threading.Channels;
using Mythetech.Framework.Infrastructure.MessageBus;
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Garvazo.Components.Querying.Editing;

namespace Garvazo.Components.Querying;

public partial class QueryResultTable : ComponentBase, IDisposable
{
    [Parameter, EditorRequired]
    public required QueryResult Result { get; set; }
    
    [Parameter, EditorRequired]
    public required string QueryName { get; set; }

    [Parameter]
    public string? SearchFilter { get; set; }
    
    /// <summary>
    /// Edit state for tracking modifications during edit mode.
    /// </summary>
    [Parameter]
    public EditState? EditState { get; set; }
    
    /// <summary>
    /// Edit metadata for identifying the database source.
    /// </summary>
    [Parameter]
    public QueryEditMetadata? EditMetadata { get; set; }
    
    /// <summary>
    /// Optional ID of the connection that produced this query result.
    /// </summary>
    [Parameter]
    public Guid? ConnectionId { get; set; }
    
    /// <summary>
    /// Optional database name for the connection context.
    /// </summary>
    [Parameter]
    public string? DatabaseName { get; set; }
    
    [Parameter]
    public RowSelectionState SelectionState { get; set; } = new();

    private MudDataGrid<Dictionary<string, object>>? _dataGrid;

    [Inject]
    protected IMessageBus Bus { get; set; } = default!;

    // Context menu state
    private MudMenu? _contextMenu;
    private Dictionary<string, object>? _contextRow;
    private string? _contextColumn;
    private object? _contextValue;
    private EditState? _subscribedEditState;

    
    protected override void OnInitialized()
    {
        // The handler is attached to the EditState present at initialisation; OnParametersSet moves
        // it when the parameter is later supplied or swapped, so Dispose unsubscribes from the
        // instance it holds then.
        if (EditState is not null)
        {
            EditState.StateChanged += OnEditStateChanged;
        }
        _subscribedEditState = EditState;
        base.OnInitialized();
    }

    protected override void OnParametersSet()
    {
        if (_subscribedEditState != EditState)
        {
            if (_subscribedEditState is not null) _subscribedEditState.StateChanged -= OnEditStateChanged;
            if (EditState is not null) EditState.StateChanged += OnEditStateChanged;
            _subscribedEditState = EditState;
        }
        base.OnParametersSet();
    }
    
    private void OnEditStateChanged()
    {
        // State changed, trigger re-render
        InvokeAsync(StateHasChanged);
    }
    
    public void Dispose()
    {
        if (EditState is not null)
        {
            EditState.StateChanged -= OnEditStateChanged;
        }
    }
    
    /// <summary>
    /// Gets the index of a row in the Result.Rows list.
    /// </summary>
    private int GetRowIndex(Dictionary<string, object> row)
    {
        // Row identity is the position of this exact dictionary instance in Result.Rows, found by
        // reference, so it is O(n) per call and runs several times per cell render. Edit and
        // selection state are keyed by this index, so reordering or replacing Result.Rows
        // desynchronises them. An item not in the list yields -1.
        return Result.Rows.IndexOf(row);
    }
    
    /// <summary>
    /// Check if a column is the primary key column.
    /// </summary>
    private bool IsPrimaryKeyColumn(string column)
    {
        // Without edit metadata no column counts as a primary key, so all columns stay editable.
        // When metadata is present, key columns render disabled in edit mode.
        return EditMetadata?.ColumnMetadata.Any(c => c.Name == column && c.IsPrimaryKey) ?? false;
    }
    
    /// <summary>
    /// Check if a row is marked for deletion.
    /// </summary>
    private bool IsRowDeleted(int rowIndex)
    {
        return EditState?.IsRowDeleted(rowIndex) ?? false;
    }
    
    /// <summary>
    /// Get CSS class for a row based on its edit state.
    /// </summary>
    private string GetRowClass(int rowIndex)
    {
        // Deleted takes precedence over inserted when a row is flagged both ways.
        if (EditState?.IsRowDeleted(rowIndex) == true)
            return "row-deleted";
        if (EditState?.IsRowInserted(rowIndex) == true)
            return "row-inserted";
        return "";
    }
    
    /// <summary>
    /// Get CSS class for a cell based on its edit state.
    /// </summary>
    private string GetCellClass(int rowIndex, string column)
    {
        if (EditState?.IsCellModified(rowIndex, column) == true)
            return "cell-modified";
        return "";
    }
    
    /// <summary>
    /// Called when a cell value is changed during edit mode.
    /// </summary>
    private void OnCellValueChanged(int rowIndex, string column, string newValue, Dictionary<string, object> originalRow)
    {
        if (EditState is null) return;
        
        // Convert empty string to null for nullable columns
        object? valueToStore = string.IsNullOrEmpty(newValue) && (EditMetadata?.ColumnMetadata.FirstOrDefault(c => c.Name == column)?.IsNullable ?? true) ? null : newValue;
        
        EditState.UpdateCell(rowIndex, column, valueToStore, originalRow);
    }
    
    /// <summary>
    /// Delete the row from the context menu.
    /// </summary>
    private void DeleteContextRow()
    {
        if (_contextRow is null || EditState is null) return;
        
        var rowIndex = GetRowIndex(_contextRow);
        EditState.DeleteRow(rowIndex, _contextRow);
    }
    
    /// <summary>
    /// Undelete the row from the context menu (restore it).
    /// </summary>
    private void UndeleteContextRow()
    {
        if (_contextRow is null || EditState is null) return;
        
        var rowIndex = GetRowIndex(_contextRow);
        EditState.UndeleteRow(rowIndex);
    }

    /// <summary>
    /// Handle cell click for row selection (spreadsheet-style).
    /// </summary>
    private void HandleCellClick(int rowIndex, Microsoft.AspNetCore.Components.Web.MouseEventArgs e)
    {
        // The row count is passed so shift-click range selection can be bounded by the current
        // number of rows.
        SelectionState.ToggleSelection(rowIndex, e.CtrlKey, e.ShiftKey, Result.Rows.Count);
        StateHasChanged();
    }

    /// <summary>
    /// Handle row select from checkbox. Non-modifier click always adds to existing selection
    /// to accommodate touch devices without ctrl/shift modifiers.
    /// </summary>
    private void HandleRowSelect(int rowIndex, bool selected)
    {
        // Checking a box passes ctrlPressed so it adds to the selection instead of replacing it.
        // Unchecking removes the index directly, bypassing ToggleSelection.
        if (selected)
            SelectionState.ToggleSelection(rowIndex, ctrlPressed: true, shiftPressed: false, Result.Rows.Count);
        else
            SelectionState.SelectedIndices.Remove(rowIndex);
        StateHasChanged();
    }

    /// <summary>
    /// Toggle select all / deselect all from header checkbox.
    /// </summary>
    private void ToggleSelectAll(bool selectAll)
    {
        if (selectAll)
            SelectionState.SelectAll(Result.Rows.Count);
        else
            SelectionState.ClearSelection();
        StateHasChanged();
    }

    /// <summary>
    /// Show context menu for a cell.
    /// </summary>
    private async Task ShowContextMenu(Microsoft.AspNetCore.Components.Web.MouseEventArgs e, Dictionary<string, object> row, string column, object? value)
    {
        _contextRow = row;
        _contextColumn = column;
        _contextValue = value;

        // Selection is index-based, so the right-clicked row is resolved to its position before
        // checking membership.
        var rowIndex = GetRowIndex(row);

        // If right-clicked row is not in the selection, clear and select only this row
        if (!SelectionState.IsSelected(rowIndex))
            SelectionState.ToggleSelection(rowIndex, ctrlPressed: false, shiftPressed: false, Result.Rows.Count);

        if (_contextMenu is not null)
        {
            await _contextMenu.OpenMenuAsync(e);
        }
        StateHasChanged();
    }

    /// <summary>
    /// Copy the context cell value to clipboard via message bus command.
    /// </summary>
    private async Task CopyCellValue()
    {
        // A null cell value copies nothing, so it is never put on the clipboard as an empty
        // string.
        if (_contextValue is null) return;

        await Bus.PublishAsync(new CopyCellToClipboard(_contextValue.ToString() ?? ""));
    }

    /// <summary>
    /// Copy the context row as JSON to clipboard via message bus command.
    /// </summary>
    private async Task CopyRowAsJson()
    {
        if (_contextRow is null) return;

        await Bus.PublishAsync(new CopyRowToClipboard(_contextRow, Result.Columns, "Json"));
    }

    /// <summary>
    /// Copy the context row as CSV to clipboard via message bus command.
    /// </summary>
    private async Task CopyRowAsCsv()
    {
        if (_contextRow is null) return;

        await Bus.PublishAsync(new CopyRowToClipboard(_contextRow, Result.Columns, "Csv"));
    }

    /// <summary>
    /// Copy the selected rows to clipboard via message bus command.
    /// </summary>
    private async Task CopySelectedRows()
    {
        // Selected rows are resolved against the full Result.Rows, so rows hidden by the quick
        // filter but still selected are included.
        var selectedRows = SelectionState.GetSelectedRows(Result.Rows);
        await Bus.PublishAsync(new CopySelectedRowsToClipboard(selectedRows, Result.Columns, "Csv"));
    }

    /// <summary>
    /// Export the selected rows as CSV via message bus command.
    /// </summary>
    private async Task ExportSelectedCsv()
    {
        var selectedRows = SelectionState.GetSelectedRows(Result.Rows);
        await Bus.PublishAsync(new ExportSelectedRows(selectedRows, Result.Columns, "Csv"));
    }

    /// <summary>
    /// Export the selected rows as JSON via message bus command.
    /// </summary>
    private async Task ExportSelectedJson()
    {
        var selectedRows = SelectionState.GetSelectedRows(Result.Rows);
        await Bus.PublishAsync(new ExportSelectedRows(selectedRows, Result.Columns, "Json"));
    }

    /// <summary>
    /// Export the selected rows as Excel via message bus command.
    /// </summary>
    private async Task ExportSelectedExcel()
    {
        var selectedRows = SelectionState.GetSelectedRows(Result.Rows);
        await Bus.PublishAsync(new ExportSelectedRows(selectedRows, Result.Columns, "Excel"));
    }

    
    protected async Task OpenJsonDetailView(string column, string json)
    {
        var detail = new QueryResponseJsonDetail(
            QueryName,
            column,
            json); 
        
        await Bus.PublishAsync(new OpenJsonDetailView(detail));
    }
    
    /// <summary>
    /// Check if a column is a foreign key and return the FK info if so.
    /// </summary>
    private bool IsForeignKeyColumn(string column, out ForeignKeyInfo? fkInfo)
    {
        // The first metadata entry with this name that is flagged as a foreign key wins. A flagged
        // column whose ForeignKey is null is treated as not a foreign key.
        fkInfo = EditMetadata?.ColumnMetadata
            .FirstOrDefault(c => c.Name == column && c.IsForeignKey)?.ForeignKey;
        return fkInfo is not null;
    }
    
    /// <summary>
    /// Gets all foreign keys from the column metadata.
    /// </summary>
    private List<ForeignKeyInfo> GetAllForeignKeys()
    {
        return EditMetadata?.ColumnMetadata
            .Where(c => c.IsForeignKey && c.ForeignKey is not null)
            .Select(c => c.ForeignKey!)
            .ToList() ?? [];
    }
    
    protected async Task OpenForeignKeyView(string column, ForeignKeyInfo fkInfo, object value, Dictionary<string, object>? row)
    {
        // Foreign-key browsing needs both the connection id and a non-empty database name. Without
        // them the click does nothing and no message is published.
        if (!ConnectionId.HasValue || string.IsNullOrEmpty(DatabaseName))
        {
            // Cannot browse foreign key without connection context
            return;
        }

        var fkDetail = new ForeignKeyDetail(
            QueryName,
            column,
            fkInfo.ReferencedTable,
            fkInfo.ReferencedColumn,
            value,
            ConnectionId.Value,
            DatabaseName);

        await Bus.PublishAsync(new OpenForeignKeyView(fkDetail));
    }
    
    /// <summary>
    /// With no filter every row passes. Otherwise a row matches when any value's text contains the
    /// filter, ignoring case. For example, filter "ab" matches a cell "xABy".
    /// </summary>
    protected bool FilterResults(Dictionary<string, object> item)
    {
        if (string.IsNullOrEmpty(SearchFilter))
            return true;

        foreach (var value in item.Values)
        {
            // Null values and values that render as empty text are skipped, so they never match.
            if (string.IsNullOrEmpty(value?.ToString()))
                continue;

            try
            {
                if (value.ToString()!.Contains(SearchFilter, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            catch
            {
                // Skip values that cannot be compared
            }
        }

        return false;
    }
}
