/*
 * Shows a JSON string in one of three views picked from a toggle group: a tree built from the
 * parsed nested JSON, a read-only Monaco editor holding re-indented text, or the raw text in a
 * pre/code block. A toolbar above the views offers copy and an optional expand button, which only
 * forwards the click to the parent. The editor reference and an initialized flag are shared by the
 * render tree, the editor's init callback, the mode switch handler and parameter updates. Editor
 * content is pushed only after the editor reports init, and the flag and reference are reset
 * whenever formatted mode is left.
 */
using BlazorMonaco.Editor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using MudBlazor;
using System.Text.Json;
using Garvazo.Components.Shared.JsonTreeView;
using Garvazo.Components.Theme;
using Mythetech.Framework.Infrastructure.Guards;
using Garvazo.Contracts.Extensions;

namespace Garvazo.Components.Shared;

public class JsonViewer : ComponentBase
{
    /// <summary>
    /// Source text for all three views. In formatted mode, a new value reaches the editor through
    /// OnParametersSetAsync rather than through the render tree.
    /// </summary>
    [Parameter]
    public string Json { get; set; } = "";

    /// <summary>
    /// View mode: "pretty" (tree), "formatted" (Monaco with syntax highlighting), or "raw" (plain text)
    /// </summary>
    [Parameter]
    public string ViewMode { get; set; } = "pretty";

    /// <summary>
    /// When false, the toolbar holds only the copy button, still pushed to the right by the spacer.
    /// </summary>
    [Parameter]
    public bool ShowExpandButton { get; set; } = true;

    /// <summary>
    /// Null or empty hides the Column caption block and its spacer, leaving only the toggle group
    /// in the header row.
    /// </summary>
    [Parameter]
    public string? ColumnName { get; set; }

    /// <summary>
    /// Raised by OnViewModeChanged after the local ViewMode is updated, so a parent binding the
    /// mode receives the new value.
    /// </summary>
    [Parameter]
    public EventCallback<string> ViewModeChanged { get; set; }

    [Parameter]
    public EventCallback OnExpandClick { get; set; }

    [Inject]
    public IJsApiService JsApiService { get; set; } = null!;

    /// <summary>
    /// Stays null until pretty mode first renders the tree. ReInitializeTree tolerates that with a
    /// null-conditional call.
    /// </summary>
    private JsonTreeView.JsonTreeView _tree = null!;
    /// <summary>
    /// Cleared when formatted mode is left, since the editor is disposed then; copy then uses Json.
    /// </summary>
    private StandaloneCodeEditor? _editor;
    /// <summary>
    /// Reset with _editor, so a new editor loads its content through HandleEditorInit.
    /// </summary>
    private bool _editorInitialized;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "AlignItems", AlignItems.Center);
        builder.AddComponentParameter(2, "Row", true);
        builder.AddComponentParameter(3, "Spacing", 0);
        builder.AddComponentParameter(4, "Class", "px-4 overflow-y-auto mud-width-full");
        // The spacer comes first so the copy and expand buttons sit at the right end of the row.
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(toolbar =>
        {
            toolbar.OpenComponent<MudSpacer>(6);
            toolbar.CloseComponent();

            toolbar.OpenComponent<GarvazoIconButton>(7);
            toolbar.AddComponentParameter(8, "Tooltip", "Copy");
            toolbar.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create(this, CopyJsonToClipboardAsync));
            toolbar.AddComponentParameter(10, "Icon", GarvazoIcons.Copy);
            toolbar.CloseComponent();

            if (ShowExpandButton)
            {
                toolbar.OpenComponent<GarvazoIconButton>(11);
                toolbar.AddComponentParameter(12, "Tooltip", "Expand");
                toolbar.AddComponentParameter(13, "OnClick", EventCallback.Factory.Create(this, OnExpand));
                toolbar.AddComponentParameter(14, "Icon", GarvazoIcons.ExpandContent);
                toolbar.CloseComponent();
            }
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudStack>(15);
        builder.AddComponentParameter(16, "AlignItems", AlignItems.Center);
        builder.AddComponentParameter(17, "Row", true);
        builder.AddComponentParameter(18, "Spacing", 3);
        builder.AddComponentParameter(19, "Class", "px-4 overflow-y-auto mud-width-full");
        builder.AddAttribute(20, "ChildContent", (RenderFragment)(header =>
        {
            if (!string.IsNullOrEmpty(ColumnName))
            {
                header.OpenComponent<MudStack>(21);
                header.AddComponentParameter(22, "Spacing", 0);
                header.AddAttribute(23, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<MudText>(24);
                    column.AddComponentParameter(25, "Typo", Typo.caption);
                    column.AddAttribute(26, "ChildContent", (RenderFragment)(text => text.AddContent(27, "Column")));
                    column.CloseComponent();

                    column.OpenComponent<MudText>(28);
                    column.AddComponentParameter(29, "Class", "mud-text-secondary");
                    column.AddAttribute(30, "ChildContent", (RenderFragment)(text => text.AddContent(31, ColumnName)));
                    column.CloseComponent();
                }));
                header.CloseComponent();

                header.OpenComponent<MudSpacer>(32);
                header.CloseComponent();
            }

            // Each toggle item's Value string matches one of the mode checks in the body below.
            // Selecting an item goes through OnViewModeChanged, not straight into ViewMode.
            header.OpenComponent<MudToggleGroup<string>>(33);
            header.AddComponentParameter(34, "Value", ViewMode);
            header.AddComponentParameter(35, "ValueChanged", EventCallback.Factory.Create<string>(this, OnViewModeChanged));
            header.AddComponentParameter(36, "Outlined", true);
            header.AddComponentParameter(37, "Color", Color.Primary);
            header.AddComponentParameter(38, "Delimiters", true);
            header.AddComponentParameter(39, "Size", Size.Small);
            header.AddAttribute(40, "ChildContent", (RenderFragment)(items =>
            {
                items.OpenComponent<MudToggleItem<string>>(41);
                items.AddComponentParameter(42, "Value", "pretty");
                items.AddAttribute(43, "ChildContent", (RenderFragment<bool>)(context => item =>
                {
                    item.OpenComponent<TooltipIcon>(44);
                    item.AddComponentParameter(45, "Text", "JSON (Tree)");
                    item.AddComponentParameter(46, "Icon", GarvazoIcons.TreeJson);
                    item.CloseComponent();
                }));
                items.CloseComponent();

                items.OpenComponent<MudToggleItem<string>>(47);
                items.AddComponentParameter(48, "Value", "formatted");
                items.AddAttribute(49, "ChildContent", (RenderFragment<bool>)(context => item =>
                {
                    item.OpenComponent<TooltipIcon>(50);
                    item.AddComponentParameter(51, "Text", "JSON (Formatted)");
                    item.AddComponentParameter(52, "Icon", GarvazoIcons.PrettyJson);
                    item.CloseComponent();
                }));
                items.CloseComponent();

                items.OpenComponent<MudToggleItem<string>>(53);
                items.AddComponentParameter(54, "Value", "raw");
                items.AddAttribute(55, "ChildContent", (RenderFragment<bool>)(context => item =>
                {
                    item.OpenComponent<TooltipIcon>(56);
                    item.AddComponentParameter(57, "Text", "JSON (Raw)");
                    item.AddComponentParameter(58, "Icon", GarvazoIcons.RawJson);
                    item.CloseComponent();
                }));
                items.CloseComponent();
            }));
            header.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudStack>(59);
        builder.AddComponentParameter(60, "Class", "pa-2 h-100 w-100");
        builder.AddAttribute(61, "ChildContent", (RenderFragment)(body =>
        {
            // These mode tests ignore case, while OnViewModeChanged and OnParametersSetAsync
            // compare with exact-case equality. A mode matching none of the three renders an empty
            // body.
            if (ViewMode.Equals("raw", StringComparison.OrdinalIgnoreCase))
            {
                body.OpenElement(62, "pre");
                body.OpenElement(63, "code");
                body.AddContent(64, Json);
                body.CloseElement();
                body.CloseElement();
                return;
            }

            if (ViewMode.Equals("pretty", StringComparison.OrdinalIgnoreCase))
            {
                body.OpenComponent<JsonTreeView.JsonTreeView>(65);
                // The tree receives the result of ParseNestedJson, the same input SetEditorJson
                // parses, rather than Json itself.
                body.AddComponentParameter(66, "Json", Json.ParseNestedJson());
                body.AddComponentParameter(67, "Dense", true);
                body.AddComponentParameter(68, "Hover", true);
                body.AddComponentReferenceCapture(69, reference => _tree = (JsonTreeView.JsonTreeView)reference);
                body.CloseComponent();
                return;
            }

            if (ViewMode.Equals("formatted", StringComparison.OrdinalIgnoreCase))
            {
                body.OpenComponent<JsGuard>(70);
                body.AddComponentParameter(71, "Name", "monaco");
                body.AddAttribute(72, "ChildContent", (RenderFragment)(guarded =>
                {
                    guarded.OpenComponent<StandaloneCodeEditor>(73);
                    guarded.AddComponentParameter(75, "CssClass", "h-100 w-100 flex-grow-1");
                    guarded.AddComponentParameter(76, "ConstructionOptions", new Func<StandaloneCodeEditor, StandaloneEditorConstructionOptions>(EditorConstructionOptions));
                    guarded.AddComponentParameter(77, "OnDidInit", EventCallback.Factory.Create(this, HandleEditorInit));
                    // The reference is set when the editor component is created, before OnDidInit
                    // fires. That is why SetEditorJson also waits on _editorInitialized before
                    // calling into it.
                    guarded.AddComponentReferenceCapture(78, reference => _editor = (StandaloneCodeEditor)reference);
                    guarded.CloseComponent();
                }));
                body.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds a read-only JSON display with no minimap, line numbers, glyph margin or line
    /// highlight, but keeps folding so nested objects can be collapsed. AutomaticLayout lets the
    /// editor resize with its h-100 w-100 container.
    /// </summary>
    private StandaloneEditorConstructionOptions EditorConstructionOptions(StandaloneCodeEditor editor)
    {
        var options = new StandaloneEditorConstructionOptions
        {
            AutomaticLayout = true,
            Language = "json",
            ReadOnly = true,  // Read-only view
            RenderLineHighlight = "none",
            Minimap = new EditorMinimapOptions { Enabled = false },
            ScrollBeyondLastLine = false,
            FontSize = 13,
            LineNumbers = "off",  // Clean look for query results
            GlyphMargin = false,
            Folding = true,
            LineDecorationsWidth = 0,
            LineNumbersMinChars = 0
        };
        return options;
    }

    private async Task HandleEditorInit()
    {
        // The flag is set before loading content, so later mode switches and parameter updates
        // know the editor can accept SetValue.
        _editorInitialized = true;
        // Set initial content
        await SetEditorJson();
    }

    /// <summary>
    /// Does nothing while no editor reference exists. For example, Json of {"a":1} is written as
    /// three lines, with "a": 1 indented on the middle line.
    /// </summary>
    private async Task SetEditorJson()
    {
        if (_editor != null)
        {
            // Parse and re-serialize with indentation to pretty-print; invalid JSON is shown as
            // given.
            try
            {
                var jsonDocument = JsonDocument.Parse(Json.ParseNestedJson());
                var prettyJson = JsonSerializer.Serialize(jsonDocument, new JsonSerializerOptions { WriteIndented = true });
                await _editor.SetValue(prettyJson);
            }
            catch (JsonException)
            {
                // Only JsonException is caught, and the fallback writes the original Json rather
                // than the ParseNestedJson result.
                await _editor.SetValue(Json);
            }
        }
    }

    /// <summary>
    /// Copies the editor's current text when an editor reference exists, which is the indented form
    /// in formatted mode. Otherwise it copies Json as given. Because _editor is cleared on leaving
    /// formatted mode, the pretty and raw views copy Json.
    /// </summary>
    private async Task CopyJsonToClipboardAsync()
    {
        string? jsonToCopy = null;

        // Get current content from editor
        if (_editor != null)
        {
            jsonToCopy = await _editor.GetValue();
        }

        await JsApiService.CopyToClipboardAsync(jsonToCopy ?? Json);
    }

    private async Task OnViewModeChanged(string newMode)
    {
        // Leaving formatted mode removes the editor from the render tree, so its reference and
        // flag are dropped. A later editor then loads its content through HandleEditorInit.
        if (newMode != "formatted")
        {
            _editor = null;
            _editorInitialized = false;
        }
        ViewMode = newMode;

        // True only when formatted is chosen while a live, initialized editor already exists.
        // Coming from another mode, the flag is false here, so content arrives later through
        // HandleEditorInit.
        if (newMode == "formatted" && _editorInitialized && _editor != null)
        {
            await SetEditorJson();
        }

        // Raised last, after local state is settled, so a parent reacting to the new mode sees it
        // already applied.
        await ViewModeChanged.InvokeAsync(newMode);
    }

    private async Task OnExpand()
    {
        await OnExpandClick.InvokeAsync();
    }

    /// <summary>
    /// Lets a parent holding a reference rebuild the tree. It does nothing if no tree has been
    /// captured.
    /// </summary>
    public void ReInitializeTree()
    {
        _tree?.ReInitialize();
    }

    /// <summary>
    /// Runs on every parameter update, not only when Json changes, so in formatted mode the editor
    /// text is reset to the re-indented current Json each time.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // Update editor content if JSON changed and we're in formatted mode
        if (ViewMode == "formatted" && _editorInitialized && _editor != null)
        {
            await SetEditorJson();
        }
        
        // The base call comes after the editor update.
        await base.OnParametersSetAsync();
    }
}
