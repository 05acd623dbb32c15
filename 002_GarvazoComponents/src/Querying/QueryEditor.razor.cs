using BlazorMonaco;
using BlazorMonaco.Editor;
using BlazorMonaco.Languages;
using Garvazo.Components.Connections;
using Garvazo.Components.Connections.Commands;
using Garvazo.Components.Querying.Commands;
using Garvazo.Components.Querying.Consumers;
using Garvazo.Components.Shared.Snackbar.Commands;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Mythetech.Framework.Infrastructure.MessageBus;
using MudBlazor;

namespace Garvazo.Components.Querying;

/// <summary>
/// The query tabs, the run/connection/transaction/plan toolbar and the SQL editor of the active
/// query. The editor text is written to the query as it changes and swapped when the tab changes.
/// </summary>
public partial class QueryEditor : ComponentBase, IDisposable
{
    [Inject] private QueryState QueryState { get; set; } = null!;
    [Inject] private ConnectionState ConnectionState { get; set; } = null!;
    [Inject] private SqlCompletionService Completion { get; set; } = null!;
    [Inject] private RunQueryConsumer Runner { get; set; } = null!;
    [Inject] private IMessageBus Bus { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;

    private StandaloneCodeEditor? _editor;
    private string? _shownText;
    private bool _completionRegistered;

    private QueryModel? Active => QueryState.Active;

    private string? Target => Active?.ConnectionId is Guid id ? $"{id}|{Active.DatabaseName}" : null;

    protected override void OnInitialized()
    {
        QueryState.StateChanged += HandleStateChanged;
        ConnectionState.ConnectionStateChanged += HandleConnectionsChanged;
    }

    private void HandleConnectionsChanged() => InvokeAsync(StateHasChanged);

    /// <summary>
    /// Puts the active query's text in the editor when it differs from what the editor shows.
    /// </summary>
    private void HandleStateChanged() => InvokeAsync(async () =>
    {
        StateHasChanged();
        if (_editor != null && Active != null && Active.Query != _shownText)
        {
            _shownText = Active.Query;
            await _editor.SetValue(Active.Query);
        }
    });

    private StandaloneEditorConstructionOptions EditorOptions(StandaloneCodeEditor editor) => new()
    {
        AutomaticLayout = true,
        Language = "sql",
        Value = _shownText = Active?.Query ?? "",
        Minimap = new EditorMinimapOptions { Enabled = false },
        ScrollBeyondLastLine = false,
        FontSize = 14
    };

    /// <summary>
    /// Ctrl/Cmd+Enter runs the query inside the editor too, which otherwise keeps the key for itself.
    /// </summary>
    private async Task EditorInit()
    {
        await _editor!.AddCommand((int)KeyMod.CtrlCmd | (int)KeyCode.Enter, (_, _) => _ = InvokeAsync(() => Bus.PublishAsync(new RunQuery())));
        if (!_completionRegistered)
        {
            _completionRegistered = true;
            await BlazorMonaco.Languages.Global.RegisterCompletionItemProvider(JS, new LanguageSelector("sql"),
                new CompletionItemProvider(new List<string> { "." },
                    async (_, position, _) => await Completion.ProvideCompletionItems(await _editor!.GetValue(), position),
                    item => Task.FromResult(item)));
        }
    }

    /// <summary>
    /// Applies the typed changes to the shown text at once, so a run that follows them uses the
    /// whole text; a flush is the text set from the query and is skipped.
    /// </summary>
    private async Task ContentChanged(ModelContentChangedEvent args)
    {
        if (_editor == null || Active == null || args.IsFlush) return;

        var text = _shownText ?? "";
        foreach (var change in args.Changes)
        {
            if (change.RangeOffset + change.RangeLength > text.Length)
            {
                text = await _editor.GetValue();
                break;
            }
            text = text.Remove(change.RangeOffset, change.RangeLength).Insert(change.RangeOffset, change.Text);
        }
        if (text == Active.Query) return;

        var wasDirty = Active.IsDirty;
        _shownText = text;
        Active.Query = text;
        if (!wasDirty) QueryState.NotifyStateChanged();
    }

    private void AddQuery() => QueryState.AddQuery("Untitled");

    private async Task TabActivated(QueryModel query)
    {
        if (_editor != null) await _editor.Focus();
    }

    private async Task RunOrCancel()
    {
        if (Active == null) return;
        if (Active.IsExecuting) Runner.Cancel(Active);
        else await Bus.PublishAsync(new RunQuery());
    }

    private string TargetLabel(string? target)
    {
        var parts = target?.Split('|', 2);
        var connection = parts != null && Guid.TryParse(parts[0], out var id) ? ConnectionState.GetConnection(id) : null;
        if (connection == null) return "";
        return string.IsNullOrEmpty(parts![1]) ? connection.Name : $"{connection.Name} / {parts[1]}";
    }

    private async Task SelectTarget(string target)
    {
        if (Active == null) return;
        var parts = target.Split('|', 2);
        Active.ConnectionId = Guid.Parse(parts[0]);
        Active.DatabaseName = string.IsNullOrEmpty(parts[1]) ? null : parts[1];
        await QueryState.Save(Active);
    }

    private Task BeginTransaction() => Bus.PublishAsync(new StartTransaction(Active!));

    private async Task LoadPlan(bool analyze)
    {
        var query = Active;
        if (query == null) return;
        try
        {
            var plan = await ConnectionState.GetQueryPlanAsync(query, analyze);
            if (analyze) query.ActualPlan = plan;
            else query.EstimatedPlan = plan;
        }
        catch (Exception ex)
        {
            await Bus.PublishAsync(new AddNotification($"Could not get the plan: {ex.Message}", Severity.Error));
        }
        QueryState.NotifyStateChanged();
    }

    public void Dispose()
    {
        QueryState.StateChanged -= HandleStateChanged;
        ConnectionState.ConnectionStateChanged -= HandleConnectionsChanged;
    }
}
