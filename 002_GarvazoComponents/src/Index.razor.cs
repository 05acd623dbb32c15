/*
 * Main page at "/": a horizontal splitter holds a query area (editor above, response panel below,
 * in a vertical splitter) and a collapsible request context side panel. While the side panel is
 * closed, a narrow column of icon buttons beside the splitter can open it. The _sidePanelClosed
 * flag drives pane sizes, the splitter width and whether the button column renders. Splitter
 * expand and collapse events, the buttons, the panel's own PanelClosed callback and three message
 * bus consumers all change that flag. OnInitialized subscribes to the bus and to QueryState, the
 * first render registers Ctrl/Cmd keyboard shortcuts, and Dispose undoes all of these.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.JSInterop;
using Mythetech.Framework.Infrastructure.MessageBus;
using MudBlazor;
using Garvazo.Components.Connections.Commands;
using Garvazo.Components.Querying;
using Garvazo.Components.Querying.Commands;
using Garvazo.Components.RequestContextPanel;
using Garvazo.Components.RequestContextPanel.Commands;
using Garvazo.Components.Shared;
using Garvazo.Components.Theme;
using Orientation = Microsoft.FluentUI.AspNetCore.Components.Orientation;
using Size = MudBlazor.Size;

namespace Garvazo.Components;

/// <summary>
/// Main index page component.
/// </summary>
[Route("/")]
public class Index : ComponentBase, IDisposable, IAsyncDisposable,
    IConsumer<OpenRequestContextPanel>,
    IConsumer<OpenJsonDetailView>,
    IConsumer<OpenForeignKeyView>
{
    [Inject] protected GlobalAppState AppState { get; set; } = default!;
    [Inject] protected IMessageBus Bus { get; set; } = default!;
    [Inject] protected QueryState QueryState { get; set; } = default!;
    [Inject] protected IJSRuntime JS { get; set; } = default!;
    [Inject] protected IKeyCodeService KeyCodeService { get; set; } = default!;
    
    private IJSObjectReference? _module;
    /// <summary>
    /// Filled in by the reference capture in RenderContextPanel, so the Consume handlers and
    /// ToggleSidePanel need that pane to have rendered at least once before they call into it.
    /// </summary>
    private RequestContextPanel.RequestContextPanel _requestContextPanel = default!;
    
    /// <summary>
    /// Starts true, so the page loads with the side panel collapsed and the button column visible.
    /// </summary>
    private bool _sidePanelClosed = true;
    private FluentMultiSplitter _primarySplitter = default!;
    private FluentMultiSplitterPane _contextPanel = default!;

    /// <summary>
    /// The root row stack places the splitter and, when the side panel is closed, the button column
    /// side by side.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Row", true);
        builder.AddComponentParameter(2, "Class", "w-100 h-100 ml-1");
        builder.AddComponentParameter(3, "Spacing", 0);
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)RenderLayout);
        builder.CloseComponent();
    }

    private void RenderLayout(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentMultiSplitter>(0);
        builder.AddComponentParameter(1, "BarSize", "1");
        builder.AddComponentParameter(2, "OnCollapse",
            EventCallback.Factory.Create<FluentMultiSplitterEventArgs>(this, HandleCollapse));
        builder.AddComponentParameter(3, "OnExpand",
            EventCallback.Factory.Create<FluentMultiSplitterEventArgs>(this, HandleExpand));
        builder.AddComponentParameter(4, "Height", "100%");
        // At 97% the splitter leaves room beside it for the 30px button column, which only renders
        // while the panel is closed.
        builder.AddComponentParameter(5, "Width", _sidePanelClosed ? "97%" : "100%");
        builder.AddComponentParameter(6, "Orientation", Orientation.Horizontal);
        builder.AddComponentParameter(7, "Style", "border-radius:0;overflow-x:clip;");
        builder.AddComponentParameter(8, "ChildContent", (RenderFragment)RenderPanes);
        builder.AddComponentReferenceCapture(9, value => _primarySplitter = (FluentMultiSplitter)value);
        builder.CloseComponent();

        // The button column appears only while the side panel is closed; once it opens, the
        // panel's own PanelClosed callback is the way back.
        if (_sidePanelClosed)
        {
            builder.OpenComponent<MudStack>(10);
            builder.AddComponentParameter(11, "Spacing", 3);
            builder.AddComponentParameter(12, "AlignItems", AlignItems.Center);
            builder.AddComponentParameter(13, "Class", "w-100");
            builder.AddComponentParameter(14, "Style", "max-width: 30px;");
            builder.AddComponentParameter(15, "ChildContent", (RenderFragment)RenderSidePanelButtons);
            builder.CloseComponent();
        }
    }

    private void RenderPanes(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentMultiSplitterPane>(0);
        // Sizes depend on the flag: open gives 80% query and 20% context, closed gives 88% and
        // 12%. In the closed case the context pane's Max of 3% keeps it a thin strip.
        builder.AddComponentParameter(1, "Size", !_sidePanelClosed ? "80%" : "88%");
        builder.AddComponentParameter(2, "Min", "400px");
        builder.AddComponentParameter(3, "Max", "100%");
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)RenderQueryArea);
        builder.CloseComponent();

        builder.OpenComponent<FluentMultiSplitterPane>(5);
        // HandleExpand and HandleCollapse compare against this Id, so a change here must be
        // matched in both handlers.
        builder.AddComponentParameter(6, "Id", "request-context-panel");
        builder.AddComponentParameter(7, "Collapsed", _sidePanelClosed);
        builder.AddComponentParameter(8, "Collapsible", true);
        builder.AddComponentParameter(9, "Size", !_sidePanelClosed ? "20%" : "12%");
        builder.AddComponentParameter(10, "Min", "50px");
        builder.AddComponentParameter(11, "Max", !_sidePanelClosed ? "50%" : "3%");
        builder.AddComponentParameter(12, "ChildContent", (RenderFragment)RenderContextPanel);
        builder.CloseComponent();
    }

    private void RenderQueryArea(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentMultiSplitter>(0);
        builder.AddComponentParameter(1, "Height", "100%");
        builder.AddComponentParameter(2, "Width", "100%");
        builder.AddComponentParameter(3, "Orientation", Orientation.Vertical);
        // Each nested RenderFragment lambda is its own frame sequence, which is why numbering
        // restarts at 0 inside each one.
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(inner =>
        {
            inner.OpenComponent<FluentMultiSplitterPane>(0);
            inner.AddComponentParameter(1, "Size", "50%");
            inner.AddComponentParameter(2, "Min", "150px");
            inner.AddComponentParameter(3, "ChildContent", (RenderFragment)(pane =>
            {
                pane.OpenComponent<MudPaper>(0);
                pane.AddComponentParameter(1, "Height", "100%");
                pane.AddComponentParameter(2, "Elevation", 0);
                pane.AddComponentParameter(3, "Width", "100%");
                pane.AddComponentParameter(4, "ChildContent", (RenderFragment)(paper =>
                {
                    paper.OpenComponent<QueryEditor>(0);
                    paper.CloseComponent();
                }));
                pane.CloseComponent();
            }));
            inner.CloseComponent();

            inner.OpenComponent<FluentMultiSplitterPane>(4);
            inner.AddComponentParameter(5, "Size", "50%");
            inner.AddComponentParameter(6, "Min", "150px");
            // Only the response pane is collapsible; the editor pane always stays at least 150px
            // tall.
            inner.AddComponentParameter(7, "Collapsible", true);
            inner.AddComponentParameter(8, "ChildContent", (RenderFragment)(pane =>
            {
                pane.OpenComponent<QueryResponsePanel>(0);
                pane.CloseComponent();
            }));
            inner.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderContextPanel(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudPaper>(0);
        builder.AddComponentParameter(1, "Height", "100%");
        builder.AddComponentParameter(2, "Width", "100%");
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(paper =>
        {
            paper.OpenComponent<RequestContextPanel.RequestContextPanel>(0);
            paper.AddComponentParameter(1, "PanelClosed",
                EventCallback.Factory.Create(this, () => ToggleSidePanel("")));
            paper.AddComponentReferenceCapture(2,
                value => _requestContextPanel = (RequestContextPanel.RequestContextPanel)value);
            paper.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderSidePanelButtons(RenderTreeBuilder builder)
    {
        builder.OpenComponent<GarvazoIconButton>(0);
        builder.AddComponentParameter(1, "Class", "py-4");
        builder.AddComponentParameter(2, "Size", Size.Small);
        builder.AddComponentParameter(3, "Tooltip", "Info Panel");
        builder.AddComponentParameter(4, "Icon", GarvazoIcons.Info);
        builder.AddComponentParameter(5, "OnClick",
            EventCallback.Factory.Create(this, () => ToggleSidePanel("Info")));
        builder.CloseComponent();

        // The Transactions button shows only when the active query has a transaction value; if
        // QueryState or Active is null, the comparison with true is false and the button is
        // hidden.
        if (QueryState?.Active?.Transaction.HasValue == true)
        {
            builder.OpenComponent<GarvazoIconButton>(6);
            builder.AddComponentParameter(7, "Tooltip", "Transactions");
            builder.AddComponentParameter(8, "Icon", GarvazoIcons.Transaction);
            builder.AddComponentParameter(9, "OnClick",
                EventCallback.Factory.Create(this, () => ToggleSidePanel("Transactions")));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Splitter events can name any pane, so only the context pane's Id changes the flag.
    /// StateHasChanged re-renders with the open sizes.
    /// </summary>
    protected void HandleExpand(FluentMultiSplitterEventArgs args)
    {
        if(args.Pane.Id == "request-context-panel")
        {
            _sidePanelClosed = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Mirrors HandleExpand: the flag is set to closed and the layout re-renders with the collapsed
    /// sizes and the button column.
    /// </summary>
    protected void HandleCollapse(FluentMultiSplitterEventArgs args)
    {
        if(args.Pane.Id == "request-context-panel")
        {
            _sidePanelClosed = true;
            StateHasChanged();
        }
    }
    
    /// <summary>
    /// Flips the flag rather than setting it, so the same call opens a closed panel or closes an
    /// open one. For example, with the panel closed, ToggleSidePanel("Info") opens it and asks the
    /// panel to show Info. A blank or whitespace tab only changes visibility.
    /// </summary>
    protected void ToggleSidePanel(string selectedTab = "")
    {
        _sidePanelClosed = !_sidePanelClosed;

        if (!string.IsNullOrWhiteSpace(selectedTab))
        {
            _requestContextPanel.Open(selectedTab, null);
        }

        StateHasChanged();
    }

    /// <summary>
    /// The bus delivers the three message types to the Consume methods below. The StateChanged hook
    /// re-renders the page whenever query state changes, which for example keeps the Transactions
    /// button in step with the active query.
    /// </summary>
    protected override void OnInitialized()
    {
        Bus.Subscribe<OpenRequestContextPanel>(this);
        Bus.Subscribe<OpenJsonDetailView>(this);
        Bus.Subscribe<OpenForeignKeyView>(this);

        QueryState.StateChanged += StateHasChanged;
    }

    protected override Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Registered only on the first render, so later renders do not add duplicate
            // listeners; Dispose removes it.
            KeyCodeService.RegisterListener(HandleKeyDown);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Reverses everything OnInitialized and the first render set up, so the bus, QueryState and
    /// the key service no longer hold this component.
    /// </summary>
    public void Dispose()
    {
        _contextPanel?.Dispose();
        Bus.Unsubscribe<OpenRequestContextPanel>(this);
        Bus.Unsubscribe<OpenJsonDetailView>(this);
        Bus.Unsubscribe<OpenForeignKeyView>(this);
        QueryState.StateChanged -= StateHasChanged;
        KeyCodeService.UnregisterListener(HandleKeyDown);
    }

    /// <summary>
    /// Sets the flag to open instead of toggling it, so a message opens the requested view even
    /// when the panel is already open.
    /// </summary>
    public Task Consume(OpenRequestContextPanel message)
    {
        _sidePanelClosed = false;
        _requestContextPanel.Open(message.View, message.Args);
        StateHasChanged();
        
        return Task.CompletedTask;
    }

    public Task Consume(OpenJsonDetailView message)
    {
        _sidePanelClosed = false;
        // Opens the JSON detail view for the column detail carried by the message, again forcing
        // the panel open.
        _requestContextPanel.OpenJsonDetailView(message.ColumnDetail);
        StateHasChanged();
        
        return Task.CompletedTask;
    }

    public Task Consume(OpenForeignKeyView message)
    {
        _sidePanelClosed = false;
        // Passes null as the second argument, so only the foreign key detail from the message
        // reaches the panel.
        _requestContextPanel.OpenForeignKeyDetailView(message.ForeignKeyDetail, null);
        StateHasChanged();

        return Task.CompletedTask;
    }

    public async ValueTask DisposeAsync()
    {
        // The renderer calls only DisposeAsync on a component that has both, so it releases the
        // subscriptions too.
        Dispose();
        if (_module != null)
        {
            await _module.DisposeAsync();
        }
    }

    /// <summary>
    /// Keys pressed without Ctrl or Meta (Cmd on macOS) are ignored. Ctrl+Enter runs the query
    /// whatever has focus. T and N are skipped while a text field or the editor has focus, so those
    /// keys stay with the focused field.
    /// </summary>
    private async Task HandleKeyDown(FluentKeyCodeEventArgs args)
    {
        if (!args.CtrlKey && !args.MetaKey)
        {
            return;
        }

        // Ctrl+Enter: Run query
        if (args.Key == KeyCode.Enter)
        {
            await Bus.PublishAsync(new RunQuery());
        }
        // Ctrl+T: New query tab (skip if input field focused)
        else if (args.Key == KeyCode.KeyT)
        {
            if (!await IsInputFieldFocusedAsync())
            {
                await Bus.PublishAsync(new CreateQuery("Untitled"));
            }
        }
        // Ctrl+N: Show new connection prompt (skip if input field focused)
        else if (args.Key == KeyCode.KeyN)
        {
            if (!await IsInputFieldFocusedAsync())
            {
                await Bus.PublishAsync(new PromptCreateConnection(null));
            }
        }
    }

    /// <summary>
    /// Returns true when the focused element is an input, a textarea, contenteditable or inside the
    /// query editor. A failed JS call counts as not focused, so the shortcut still fires.
    /// </summary>
    private async Task<bool> IsInputFieldFocusedAsync()
    {
        try
        {
            // The script is evaluated in the page. It yields false when nothing has focus, and its
            // leading !! turns the closest() lookup into a strict bool for the interop call.
            return await JS.InvokeAsync<bool>("eval",
                "!!document.activeElement && (document.activeElement.tagName === 'INPUT' || document.activeElement.tagName === 'TEXTAREA' || document.activeElement.isContentEditable || !!document.activeElement.closest('.monaco-editor'))");
        }
        catch
        {
            return false;
        }
    }
}
