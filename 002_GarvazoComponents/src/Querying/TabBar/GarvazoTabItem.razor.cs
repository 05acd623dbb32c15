/*
 * Keeps an open/closed flag for one query tab's context menu and turns clicks and menu choices
 * into callbacks to the parent. Each action handler first clears the menu flag. Then, only if the
 * parent bound that callback, it passes the tab's Query upward, sometimes paired with a color or
 * with no argument at all. Releasing the middle mouse button reuses the close path.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Garvazo.Components.Theme;

namespace Garvazo.Components.Querying.TabBar;

public partial class GarvazoTabItem : ComponentBase
{
    /// <summary>
    /// OpenContextMenu sets this flag, and every action handler below clears it before raising its
    /// callback.
    /// </summary>
    private bool _menuOpen;

    [Parameter]
    public required QueryModel Query { get; set; }

    [Parameter]
    public bool IsActive { get; set; }

    [Parameter]
    public EventCallback<QueryModel> OnClick { get; set; }

    [Parameter]
    public EventCallback<QueryModel> OnClose { get; set; }

    [Parameter]
    public EventCallback<QueryModel> OnCloseOthers { get; set; }

    [Parameter]
    public EventCallback<QueryModel> OnCloseRight { get; set; }

    [Parameter]
    public EventCallback OnCloseAll { get; set; }

    [Parameter]
    public EventCallback<QueryModel> OnClone { get; set; }

    [Parameter]
    public EventCallback<QueryModel> OnRename { get; set; }

    /// <summary>
    /// Sends the tab's query and the chosen color string together as one tuple, because an
    /// EventCallback carries a single argument.
    /// </summary>
    [Parameter]
    public EventCallback<(QueryModel Query, string Color)> OnEmphasisColorChanged { get; set; }

    private void OpenContextMenu()
    {
        _menuOpen = true;
    }

    private void CloseMenu()
    {
        _menuOpen = false;
    }

    /// <summary>
    /// The menu is closed even when no parent listens, and an unbound callback is skipped rather
    /// than invoked.
    /// </summary>
    private async Task HandleClick()
    {
        CloseMenu();
        if (OnClick.HasDelegate)
            await OnClick.InvokeAsync(Query);
    }

    /// <summary>
    /// Middle mouse button click to close tab (browser behavior)
    /// </summary>
    private async Task HandleMouseUp(MouseEventArgs e)
    {
        // Button values follow DOM numbering, where 0 is primary and 2 is secondary, so any other
        // button does nothing here.
        if (e.Button == 1) // Middle button
        {
            await HandleClose();
        }
    }

    private async Task HandleClose()
    {
        CloseMenu();
        if (OnClose.HasDelegate)
            await OnClose.InvokeAsync(Query);
    }

    private async Task HandleCloseOthers()
    {
        CloseMenu();
        if (OnCloseOthers.HasDelegate)
            await OnCloseOthers.InvokeAsync(Query);
    }

    private async Task HandleCloseRight()
    {
        CloseMenu();
        if (OnCloseRight.HasDelegate)
            await OnCloseRight.InvokeAsync(Query);
    }

    /// <summary>
    /// Unlike the other close actions, this one raises its callback without the query.
    /// </summary>
    private async Task HandleCloseAll()
    {
        CloseMenu();
        if (OnCloseAll.HasDelegate)
            await OnCloseAll.InvokeAsync();
    }

    private async Task HandleClone()
    {
        CloseMenu();
        if (OnClone.HasDelegate)
            await OnClone.InvokeAsync(Query);
    }

    private async Task HandleRename()
    {
        CloseMenu();
        if (OnRename.HasDelegate)
            await OnRename.InvokeAsync(Query);
    }

    private async Task HandleEmphasisColor(string color)
    {
        CloseMenu();
        if (OnEmphasisColorChanged.HasDelegate)
            await OnEmphasisColorChanged.InvokeAsync((Query, color));
    }
}
