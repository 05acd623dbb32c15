/*
 * Renders a panel that summarizes the pending row edits held in an EditState. It shows count
 * chips, a collapsible SQL preview, and Discard and Apply Changes buttons. The component
 * subscribes to EditState.StateChanged on initialization and unsubscribes on disposal; each change
 * rebuilds the preview if it is visible and then re-renders. The preview text is built locally
 * from PendingChanges plus EditableResult's table and primary-key columns, and is only rendered
 * here. Applying and discarding are handed to the parent through event callbacks.
 */
using Garvazo.Components.Querying.Editing;
using Garvazo.Contracts.Queries.Editing;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Mythetech.Framework.Infrastructure.MessageBus;

namespace Garvazo.Components.Querying;

/// <summary>
/// Panel showing pending database edits with apply/discard controls.
/// </summary>
public class PendingChangesPanel : ComponentBase, IDisposable
{
    /// <summary>
    /// Supplies the row counts, HasChanges, PendingChanges and the StateChanged event. It must be
    /// set before OnInitialized runs, because the handler is attached there.
    /// </summary>
    [Parameter, EditorRequired]
    public required EditState EditState { get; set; }

    /// <summary>
    /// Provides SourceTable and PrimaryKeyColumns for the preview. While it is null, the preview is
    /// empty and shows "No SQL generated".
    /// </summary>
    [Parameter]
    public EditableQueryResult? EditableResult { get; set; }

    /// <summary>
    /// Awaited by ApplyChanges while the apply button shows its spinner and stays disabled.
    /// </summary>
    [Parameter]
    public EventCallback OnApplyChanges { get; set; }

    /// <summary>
    /// Invoked before OnExitEditMode when Discard is clicked.
    /// </summary>
    [Parameter]
    public EventCallback OnDiscardChanges { get; set; }

    [Parameter]
    public EventCallback OnExitEditMode { get; set; }

    [Inject]
    protected IMessageBus Bus { get; set; } = default!;

    /// <summary>
    /// Controls whether the SQL preview section is rendered, and whether state changes rebuild the
    /// preview.
    /// </summary>
    private bool _showPreview;
    /// <summary>
    /// True only while OnApplyChanges is being awaited. It disables the apply button and adds a
    /// progress spinner to it.
    /// </summary>
    private bool _isApplying;
    /// <summary>
    /// Message of an exception thrown while building the preview. When set, it is shown instead of
    /// the statements.
    /// </summary>
    private string? _previewError;
    /// <summary>
    /// Preview statements without a trailing semicolon; one is appended when each is rendered.
    /// </summary>
    private List<string> _previewStatements = new();

    /// <summary>
    /// Builds the markup by hand. Each sequence number is fixed to its position in code, so the
    /// renderer can diff frames between renders. Inside the statement loop, number 58 is reused for
    /// every item, which Blazor accepts.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudPaper>(0);
        builder.AddComponentParameter(1, "Class", "pa-3");
        builder.AddComponentParameter(2, "Elevation", 1);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(paper =>
        {
            paper.OpenComponent<MudStack>(4);
            paper.AddComponentParameter(5, "Spacing", 2);
            paper.AddAttribute(6, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudStack>(7);
                content.AddComponentParameter(8, "Row", true);
                content.AddComponentParameter(9, "AlignItems", AlignItems.Center);
                content.AddAttribute(10, "ChildContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<MudText>(11);
                    header.AddComponentParameter(12, "Typo", Typo.subtitle1);
                    header.AddAttribute(13, "ChildContent", (RenderFragment)(text => text.AddContent(14, "Pending Changes")));
                    header.CloseComponent();

                    header.OpenComponent<MudSpacer>(15);
                    header.CloseComponent();

                    // A chip appears only for a nonzero count, with the label pluralized: 1 gives
                    // "1 Insert" and 3 gives "3 Inserts". The update and delete chips below follow
                    // the same pattern.
                    if (EditState.InsertedRowCount > 0)
                    {
                        header.OpenComponent<MudChip<string>>(16);
                        header.AddComponentParameter(17, "Size", Size.Small);
                        header.AddComponentParameter(18, "Color", Color.Success);
                        header.AddComponentParameter(19, "Variant", Variant.Filled);
                        header.AddAttribute(20, "ChildContent", (RenderFragment)(chip =>
                        {
                            chip.AddContent(21, EditState.InsertedRowCount);
                            chip.AddContent(22, " Insert");
                            chip.AddContent(23, EditState.InsertedRowCount != 1 ? "s" : "");
                        }));
                        header.CloseComponent();
                    }

                    if (EditState.UpdatedRowCount > 0)
                    {
                        header.OpenComponent<MudChip<string>>(24);
                        header.AddComponentParameter(25, "Size", Size.Small);
                        header.AddComponentParameter(26, "Color", Color.Warning);
                        header.AddComponentParameter(27, "Variant", Variant.Filled);
                        header.AddAttribute(28, "ChildContent", (RenderFragment)(chip =>
                        {
                            chip.AddContent(29, EditState.UpdatedRowCount);
                            chip.AddContent(30, " Update");
                            chip.AddContent(31, EditState.UpdatedRowCount != 1 ? "s" : "");
                        }));
                        header.CloseComponent();
                    }

                    if (EditState.DeletedRowCount > 0)
                    {
                        header.OpenComponent<MudChip<string>>(32);
                        header.AddComponentParameter(33, "Size", Size.Small);
                        header.AddComponentParameter(34, "Color", Color.Error);
                        header.AddComponentParameter(35, "Variant", Variant.Filled);
                        header.AddAttribute(36, "ChildContent", (RenderFragment)(chip =>
                        {
                            chip.AddContent(37, EditState.DeletedRowCount);
                            chip.AddContent(38, " Delete");
                            chip.AddContent(39, EditState.DeletedRowCount != 1 ? "s" : "");
                        }));
                        header.CloseComponent();
                    }
                }));
                content.CloseComponent();

                if (_showPreview)
                {
                    content.OpenComponent<MudDivider>(40);
                    content.CloseComponent();

                    content.OpenComponent<MudText>(41);
                    content.AddComponentParameter(42, "Typo", Typo.button);
                    content.AddComponentParameter(43, "Class", "mud-text-secondary");
                    content.AddAttribute(44, "ChildContent", (RenderFragment)(text => text.AddContent(45, "SQL Preview")));
                    content.CloseComponent();

                    content.OpenComponent<MudPaper>(46);
                    content.AddComponentParameter(47, "Class", "pa-2");
                    content.AddComponentParameter(48, "Style", "background-color: var(--mud-palette-surface); font-family: monospace; white-space: pre-wrap; max-height: 200px; overflow-y: auto;");
                    content.AddAttribute(49, "ChildContent", (RenderFragment)(preview =>
                    {
                        // Precedence is an error message first, then the empty placeholder, then
                        // one line per statement.
                        if (!string.IsNullOrEmpty(_previewError))
                        {
                            preview.OpenComponent<MudText>(50);
                            preview.AddComponentParameter(51, "Color", Color.Error);
                            preview.AddAttribute(52, "ChildContent", (RenderFragment)(text => text.AddContent(53, _previewError)));
                            preview.CloseComponent();
                        }
                        else if (_previewStatements.Count == 0)
                        {
                            preview.OpenComponent<MudText>(54);
                            preview.AddComponentParameter(55, "Color", Color.Secondary);
                            preview.AddAttribute(56, "ChildContent", (RenderFragment)(text => text.AddContent(57, "No SQL generated")));
                            preview.CloseComponent();
                        }
                        else
                        {
                            foreach (var statement in _previewStatements)
                            {
                                preview.OpenComponent<MudText>(58);
                                preview.AddComponentParameter(59, "Style", "margin-bottom: 8px;");
                                preview.AddAttribute(60, "ChildContent", (RenderFragment)(text =>
                                {
                                    text.AddContent(61, statement);
                                    text.AddContent(62, ";");
                                }));
                                preview.CloseComponent();
                            }
                        }
                    }));
                    content.CloseComponent();
                }

                content.OpenComponent<MudStack>(63);
                content.AddComponentParameter(64, "Row", true);
                content.AddComponentParameter(65, "Justify", Justify.SpaceBetween);
                content.AddAttribute(66, "ChildContent", (RenderFragment)(footer =>
                {
                    footer.OpenComponent<MudButton>(67);
                    footer.AddComponentParameter(68, "Variant", Variant.Text);
                    footer.AddComponentParameter(69, "Size", Size.Small);
                    footer.AddComponentParameter(70, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, TogglePreview));
                    footer.AddComponentParameter(71, "StartIcon", _showPreview ? Icons.Material.Filled.ExpandLess : Icons.Material.Filled.ExpandMore);
                    footer.AddAttribute(72, "ChildContent", (RenderFragment)(text =>
                    {
                        text.AddContent(73, _showPreview ? "Hide" : "Show");
                        text.AddContent(74, " SQL");
                    }));
                    footer.CloseComponent();

                    footer.OpenComponent<MudStack>(75);
                    footer.AddComponentParameter(76, "Row", true);
                    footer.AddComponentParameter(77, "Spacing", 1);
                    footer.AddAttribute(78, "ChildContent", (RenderFragment)(buttons =>
                    {
                        buttons.OpenComponent<MudButton>(79);
                        buttons.AddComponentParameter(80, "Variant", Variant.Outlined);
                        buttons.AddComponentParameter(81, "Color", Color.Default);
                        buttons.AddComponentParameter(82, "Size", Size.Small);
                        buttons.AddComponentParameter(83, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DiscardAndExit));
                        buttons.AddAttribute(84, "ChildContent", (RenderFragment)(text => text.AddContent(85, "Discard")));
                        buttons.CloseComponent();

                        buttons.OpenComponent<MudButton>(86);
                        buttons.AddComponentParameter(87, "Variant", Variant.Filled);
                        buttons.AddComponentParameter(88, "Color", Color.Primary);
                        buttons.AddComponentParameter(89, "Size", Size.Small);
                        buttons.AddComponentParameter(90, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ApplyChanges));
                        // Disabled when there is nothing to apply, or while an apply is in flight,
                        // so a second click cannot start another OnApplyChanges.
                        buttons.AddComponentParameter(91, "Disabled", !EditState.HasChanges || _isApplying);
                        buttons.AddAttribute(92, "ChildContent", (RenderFragment)(text =>
                        {
                            if (_isApplying)
                            {
                                text.OpenComponent<MudProgressCircular>(93);
                                text.AddComponentParameter(94, "Size", Size.Small);
                                text.AddComponentParameter(95, "Indeterminate", true);
                                text.AddComponentParameter(96, "Class", "mr-2");
                                text.AddComponentParameter(97, "Style", "width: 16px; height: 16px;");
                                text.CloseComponent();
                            }
                            text.AddContent(98, "Apply Changes");
                        }));
                        buttons.CloseComponent();
                    }));
                    footer.CloseComponent();
                }));
                content.CloseComponent();
            }));
            paper.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        EditState.StateChanged += OnEditStateChanged;
    }

    /// <summary>
    /// The event may be raised outside the renderer's synchronization context, so StateHasChanged
    /// is marshalled through InvokeAsync. GeneratePreviewAsync contains no real awaits, so its
    /// discarded task has already updated the preview fields before the re-render is queued.
    /// </summary>
    private void OnEditStateChanged()
    {
        if (_showPreview)
        {
            _ = GeneratePreviewAsync();
        }
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Hiding the preview leaves the old statements in place. Showing it again regenerates them, so
    /// stale text is never displayed.
    /// </summary>
    private async Task TogglePreview()
    {
        _showPreview = !_showPreview;
        if (_showPreview)
        {
            await GeneratePreviewAsync();
        }
    }

    /// <summary>
    /// With no result or no changes, both the statements and the error are cleared. Any exception
    /// from building the preview is caught, and its message is displayed instead of propagating to
    /// the caller.
    /// </summary>
    private async Task GeneratePreviewAsync()
    {
        if (EditableResult == null || !EditState.HasChanges)
        {
            _previewStatements = new();
            _previewError = null;
            return;
        }

        try
        {
            _previewStatements = GenerateSimplePreview();
            _previewError = null;
        }
        catch (Exception ex)
        {
            _previewError = ex.Message;
            _previewStatements = new();
        }

        // The method finishes synchronously; this await just gives it an already completed task.
        await Task.CompletedTask;
    }

    /// <summary>
    /// Produces one statement per pending change, in PendingChanges order. An insert with null
    /// NewValues produces nothing, and change types other than the three handled are skipped.
    /// </summary>
    private List<string> GenerateSimplePreview()
    {
        var statements = new List<string>();

        if (EditableResult == null)
        {
            return statements;
        }

        foreach (var change in EditState.PendingChanges)
        {
            switch (change.Type)
            {
                case ChangeType.Insert:
                    if (change.NewValues != null)
                    {
                        // Column names come from the NewValues keys as-is, and values are
                        // formatted in the same order. For example, {Name: "O'Neil", Age: 3} on
                        // table T yields INSERT INTO "T" (Name, Age) VALUES ('O''Neil', 3).
                        var cols = string.Join(", ", change.NewValues.Keys);
                        var vals = string.Join(", ", change.NewValues.Values.Select(FormatValueForPreview));
                        statements.Add($"INSERT INTO \"{EditableResult.SourceTable}\" ({cols}) VALUES ({vals})");
                    }
                    break;

                case ChangeType.Update:
                    // Only modified columns are listed, each taking its value from NewValues; a
                    // column absent there renders as NULL. The WHERE clause uses OriginalValues,
                    // so it identifies the row by its key values as they were when loaded.
                    var setClauses = change.GetModifiedColumns()
                        .Select(col => $"\"{col}\" = {FormatValueForPreview(change.NewValues?.GetValueOrDefault(col))}");
                    var setClause = string.Join(", ", setClauses);
                    var whereClause = GenerateWherePreview(change.OriginalValues!, EditableResult.PrimaryKeyColumns);
                    statements.Add($"UPDATE \"{EditableResult.SourceTable}\" SET {setClause} WHERE {whereClause}");
                    break;

                case ChangeType.Delete:
                    var deleteWhereClause = GenerateWherePreview(change.OriginalValues!, EditableResult.PrimaryKeyColumns);
                    statements.Add($"DELETE FROM \"{EditableResult.SourceTable}\" WHERE {deleteWhereClause}");
                    break;
            }
        }

        return statements;
    }

    /// <summary>
    /// Joins one quoted-column equality per primary-key column with AND. For keys [Id, Region] and
    /// values {Id: 7, Region: "EU"}, it gives "Id" = 7 AND "Region" = 'EU'. A key missing from the
    /// values renders as = NULL, and an empty key list yields an empty string.
    /// </summary>
    private string GenerateWherePreview(Dictionary<string, object?> values, List<string> pkCols)
    {
        var conditions = pkCols.Select(col => $"\"{col}\" = {FormatValueForPreview(values.GetValueOrDefault(col))}");
        return string.Join(" AND ", conditions);
    }

    /// <summary>
    /// Nulls become NULL, and strings are single-quoted with embedded quotes doubled. Booleans
    /// become TRUE or FALSE, and DateTime values are quoted to the second. Everything else uses
    /// ToString, falling back to NULL.
    /// </summary>
    private static string FormatValueForPreview(object? value)
    {
        return value switch
        {
            null => "NULL",
            string s => $"'{s.Replace("'", "''")}'",
            bool b => b ? "TRUE" : "FALSE",
            DateTime dt => $"'{dt:yyyy-MM-dd HH:mm:ss}'",
            _ => value.ToString() ?? "NULL"
        };
    }

    /// <summary>
    /// The flag is set and a render is forced before awaiting, so the spinner appears during the
    /// callback. The finally block clears the flag even if the callback throws.
    /// </summary>
    private async Task ApplyChanges()
    {
        _isApplying = true;
        StateHasChanged();

        try
        {
            await OnApplyChanges.InvokeAsync();
        }
        finally
        {
            _isApplying = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Awaits the two callbacks in sequence, so exiting edit mode starts only after discarding has
    /// completed.
    /// </summary>
    private async Task DiscardAndExit()
    {
        await OnDiscardChanges.InvokeAsync();
        await OnExitEditMode.InvokeAsync();
    }

    /// <summary>
    /// Detaches the handler so EditState no longer calls into this component after it is removed.
    /// </summary>
    public void Dispose()
    {
        EditState.StateChanged -= OnEditStateChanged;
    }
}
