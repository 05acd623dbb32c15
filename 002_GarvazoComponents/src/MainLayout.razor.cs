/*
 * Builds the application shell in code: a theme provider and several service providers, a custom
 * title bar holding a search bar, a mini side drawer listing connections plus a History panel, and
 * the routed page body. The shell stays in step with shared state: events from the app, settings,
 * plugin and connection state, plus two message bus subscriptions, trigger re-renders or change
 * which drawer panel is open. After the first render it runs the app initializer, loads the assets
 * of the enabled plugins, applies the system colour mode and hides the splash screen.
 * Right-clicking a connection stores it and opens a context menu whose commands publish bus
 * messages for that connection.
 */
using Garvazo.Components.Infrastructure;
using Garvazo.Components.NativeMenu;
using Garvazo.Components.Querying;
using Garvazo.Components.Shared;
using Garvazo.Components.Theme;
using BlazorMonaco.Editor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Mythetech.Framework.Components.AppContextDrawer;
using Mythetech.Framework.Components.Buttons;
using Mythetech.Framework.Infrastructure.Initialization;
using Mythetech.Framework.Infrastructure.MessageBus;
using Mythetech.Framework.Infrastructure.Plugins;
using MudBlazor;
using Color = MudBlazor.Color;

namespace Garvazo.Components;

/// <summary>
/// Consumes two bus messages, health changes and history requests. Every subscription made in
/// OnInitialized is undone in Dispose.
/// </summary>
public class MainLayout : LayoutComponentBase, IDisposable, IConsumer<Connections.Events.ConnectionHealthChanged>, IConsumer<ViewHistory>
{
    [Inject]
    protected GlobalAppState AppState { get; set; } = null!;

    [Inject]
    protected IJSRuntime JS { get; set; } = null!;

    [Inject]
    protected Settings.SettingsState Settings { get; set; } = null!;
    
    [Inject]
    protected PluginState Plugins { get; set; } = null!;

    [Inject]
    protected IPluginAssetLoader AssetLoader { get; set; } = null!;

    [Inject]
    protected IAsyncInitializationHost AppInitializer { get; set; } = null!;

    [Inject]
    protected Connections.ConnectionState ConnectionState { get; set; } = null!;

    [Inject]
    protected IDialogService DialogService { get; set; } = null!;

    [Inject]
    protected IMessageBus Bus { get; set; } = null!;

    [Inject]
    protected QueryState QueryState { get; set; } = null!;

    /// <summary>
    /// One theme instance lives for the layout's lifetime and is handed to the theme provider on
    /// every render.
    /// </summary>
    private MudTheme Theme { get; } = new GarvazoTheme();

    /// <summary>
    /// Set once plugin assets have loaded and cleared when plugin state changes, so
    /// OnAfterRenderAsync knows to load them again.
    /// </summary>
    private bool _assetsLoaded;
    /// <summary>
    /// Identifier of the open drawer panel. It is either a connection's Id as text or "history",
    /// matching the Id given to each ContextPanelItem.
    /// </summary>
    private string? _activePanelId;

    // Connection context menu
    private MudMenu? _connectionContextMenu;
    /// <summary>
    /// Connection the context menu was last opened for. The menu item handlers read it, and each
    /// returns early while it is null.
    /// </summary>
    private Garvazo.Contracts.Connections.ConnectionModel? _contextMenuConnection;

    /// <summary>
    /// Filled by the reference capture on MudThemeProvider and passed to AppState after the first
    /// render.
    /// </summary>
    protected MudThemeProvider? _themeProvider { get; set; }

    /// <summary>
    /// Maps the boolean mode to the toggle group's values. It never yields "system", so after
    /// "System Default" is chosen the group shows the mode that was actually applied.
    /// </summary>
    private string SelectedColorMode => AppState.IsDarkMode ? "dark" : "light";

    /// <summary>
    /// Sequence numbers are fixed literals that the renderer uses to match frames between renders.
    /// Each call site keeps its own number, and numbers must not be computed.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudThemeProvider>(0);
        builder.AddComponentParameter(1, "Theme", Theme);
        builder.AddComponentParameter(2, "IsDarkMode", AppState.IsDarkMode);
        // Writes changes from the provider back into AppState, so the provider and the app state
        // share one dark-mode value.
        builder.AddComponentParameter(3, "IsDarkModeChanged", EventCallback.Factory.Create<bool>(this, value => AppState.IsDarkMode = value));
        // The reference is only available after rendering, which is why OnAfterRender passes it on
        // rather than OnInitialized.
        builder.AddComponentReferenceCapture(4, provider => _themeProvider = (MudThemeProvider)provider);
        builder.CloseComponent();
        builder.AddMarkupContent(5, "\r\n");
        builder.OpenComponent<MudPopoverProvider>(6);
        builder.CloseComponent();
        builder.AddMarkupContent(7, "\r\n");
        builder.OpenComponent<MudDialogProvider>(8);
        builder.CloseComponent();
        builder.AddMarkupContent(9, "\r\n");
        builder.OpenComponent<MudSnackbarProvider>(10);
        builder.CloseComponent();
        builder.AddMarkupContent(11, "\r\n");
        builder.OpenComponent<Shared.Snackbar.GlobalCommandSnackbarProvider>(12);
        builder.CloseComponent();
        builder.AddMarkupContent(13, "\r\n");
        builder.OpenComponent<Shared.Dialogs.DialogCommandProvider>(14);
        builder.CloseComponent();
        builder.AddMarkupContent(15, "\r\n");
        builder.OpenComponent<JsApiCommandProvider>(16);
        builder.CloseComponent();
        builder.AddMarkupContent(17, "\r\n");
        builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentKeyCodeProvider>(18);
        builder.CloseComponent();
        builder.AddMarkupContent(19, "\r\n\r\n");
        builder.OpenComponent<MudLayout>(20);
        builder.AddComponentParameter(21, "Class", "custom-title-bar-layout");
        // The layout content is a method group. It runs again on every render of this component
        // and reads the current AppState each time.
        builder.AddAttribute(22, "ChildContent", (RenderFragment)RenderLayoutContent);
        builder.CloseComponent();
    }

    private void RenderLayoutContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(23, "Hermes.Blazor.Components.HermesTitleBar");
        builder.AddAttribute(24, "Height", "38");
        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "garvazo-title-bar-content");
        // The parent div carries data-hermes-drag. The search wrapper below carries the no-drag
        // classes and sits between two spacer divs.
        builder.AddAttribute(27, "data-hermes-drag");
        builder.AddMarkupContent(28, "<div class=\"garvazo-title-bar-spacer\"></div>\r\n            ");
        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "no-drag hermes-no-drag garvazo-title-bar-search");
        builder.OpenComponent<Search.SearchBar>(31);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(32, "\r\n            <div class=\"garvazo-title-bar-spacer\"></div>");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(33, "\r\n    ");

        builder.OpenComponent<MudDrawer>(34);
        builder.AddComponentParameter(35, "Variant", DrawerVariant.Mini);
        builder.AddComponentParameter(36, "Style", "overflow: hidden;");
        // Both the MudDrawer and the AppContextDrawer inside it bind to AppState.SideBarOpen, so
        // they open and close together.
        builder.AddComponentParameter(37, "Open", AppState.SideBarOpen);
        builder.AddComponentParameter(38, "OpenChanged", EventCallback.Factory.Create<bool>(this, value => AppState.SideBarOpen = value));
        builder.AddAttribute(39, "ChildContent", (RenderFragment)RenderDrawerContent);
        builder.CloseComponent();
        // Numbers 40 to 157 belong to the drawer fragments, so the main content continues at 158.
        builder.AddMarkupContent(158, "\r\n    ");

        builder.OpenComponent<MudMainContent>(159);
        builder.AddComponentParameter(160, "Class", "pl-2 pr-0 pt-0");
        builder.AddComponentParameter(161, "Style", "max-height:100dvh;max-width:100vw;overflow:hidden;");
        builder.AddAttribute(162, "ChildContent", (RenderFragment)(main =>
        {
            main.OpenComponent<MudContainer>(163);
            main.AddComponentParameter(164, "Class", "px-0 mud-width-full");
            main.AddComponentParameter(165, "MaxWidth", MaxWidth.ExtraSmall);
            main.AddComponentParameter(166, "Style", "height:100%;overflow:hidden;");
            // Body is the routed page. It renders inside a full-width container whose overflow is
            // hidden.
            main.AddAttribute(167, "ChildContent", (RenderFragment)(container => container.AddContent(168, Body)));
            main.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(169, "\r\n    ");
        // NativeMenuDispatcher and MenuCommandProvider are rendered last, after the page content.
        builder.OpenComponent<NativeMenuDispatcher>(170);
        builder.CloseComponent();
        builder.AddMarkupContent(171, "\r\n    ");
        builder.OpenComponent<MenuCommandProvider>(172);
        builder.CloseComponent();
    }

    private void RenderDrawerContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<AppContextDrawer>(40);
        builder.AddComponentParameter(41, "ShowPluginPanels", true);
        builder.AddComponentParameter(42, "MaxWidth", 800);
        builder.AddComponentParameter(43, "IsOpen", AppState.SideBarOpen);
        builder.AddComponentParameter(44, "IsOpenChanged", EventCallback.Factory.Create<bool>(this, value => AppState.SideBarOpen = value));
        // ActivePanelId is bound both ways. Consume(ViewHistory) and HandleConnectionStateChanged
        // also write _activePanelId, and the next render pushes the new value in here.
        builder.AddComponentParameter(45, "ActivePanelId", _activePanelId);
        builder.AddComponentParameter(46, "ActivePanelIdChanged", EventCallback.Factory.Create<string>(this, value => _activePanelId = value));
        builder.AddAttribute(47, "IconBarHeader", (RenderFragment)RenderIconBarHeader);
        builder.AddAttribute(58, "PanelNavContent", (RenderFragment)RenderPanelNavContent);
        builder.AddAttribute(81, "PanelFooterContent", (RenderFragment)RenderPanelFooterContent);
        builder.CloseComponent();
        builder.AddMarkupContent(127, "\r\n\r\n        ");

        // This menu has no activator. It opens only through the captured reference in
        // ShowConnectionContextMenu, at the cursor position.
        builder.OpenComponent<MudMenu>(128);
        builder.AddComponentParameter(129, "Dense", true);
        builder.AddComponentParameter(130, "AnchorOrigin", MudBlazor.Origin.BottomLeft);
        builder.AddComponentParameter(131, "TransformOrigin", MudBlazor.Origin.TopLeft);
        builder.AddComponentParameter(132, "PositionAtCursor", true);
        builder.AddAttribute(133, "ChildContent", (RenderFragment)RenderConnectionContextMenu);
        builder.AddComponentReferenceCapture(157, menu => _connectionContextMenu = (MudMenu)menu);
        builder.CloseComponent();
    }

    private void RenderIconBarHeader(RenderTreeBuilder builder)
    {
        builder.OpenComponent<GarvazoIconButton>(48);
        builder.AddComponentParameter(49, "Class", "p-2 ml-1");
        builder.AddComponentParameter(50, "Icon", "garvazo-icon");
        // The first button opens the About dialog and the second asks, over the bus, to create a
        // connection.
        builder.AddComponentParameter(51, "OnClick", EventCallback.Factory.Create(this, OpenAboutGarvazo));
        builder.CloseComponent();
        builder.AddMarkupContent(52, "\r\n                ");
        builder.OpenComponent<GarvazoIconButton>(53);
        builder.AddComponentParameter(54, "Class", "p-2 ml-1");
        builder.AddComponentParameter(55, "Icon", GarvazoIcons.Add);
        builder.AddComponentParameter(56, "OnClick", EventCallback.Factory.Create(this, AddConnection));
        builder.AddComponentParameter(57, "Tooltip", "Create Connection");
        builder.CloseComponent();
    }

    private void RenderPanelNavContent(RenderTreeBuilder builder)
    {
        // Renders one drawer entry per connection, in the order that ConnectionState.Connections
        // yields them. An empty list leaves only the divider and History.
        foreach (var connection in ConnectionState.Connections)
        {
            builder.OpenElement(59, "div");
            // Each iteration declares a fresh connection variable, so every entry's handler
            // captures its own connection rather than the last one.
            builder.AddAttribute(60, "oncontextmenu", EventCallback.Factory.Create<MouseEventArgs>(this, e => ShowConnectionContextMenu(e, connection)));
            // Stops the browser's own context menu so that only the MudMenu appears.
            builder.AddEventPreventDefaultAttribute(61, "oncontextmenu", true);
            builder.OpenComponent<ContextPanelItem>(62);
            // The Id is the connection's Id as text. HandleConnectionStateChanged uses the same
            // conversion to check whether the open panel still exists.
            builder.AddComponentParameter(63, "Id", connection.Id.ToString());
            builder.AddComponentParameter(64, "Icon", GarvazoIcons.Connection);
            builder.AddComponentParameter(65, "Title", connection.Name);
            // The badge is green for an active connection and red otherwise. It is recomputed on
            // each render, which health messages trigger.
            builder.AddComponentParameter(66, "BadgeColor", connection.Active ? Color.Success : Color.Error);
            builder.AddAttribute(67, "PanelContent", (RenderFragment)(panel =>
            {
                panel.OpenComponent<Connections.ConnectionPanel>(68);
                panel.AddComponentParameter(69, "Connection", connection);
                panel.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.OpenComponent<MudDivider>(70);
        builder.AddComponentParameter(71, "DividerType", DividerType.Middle);
        builder.AddComponentParameter(72, "Class", "ml-3");
        builder.AddComponentParameter(73, "Style", "width:60%");
        builder.CloseComponent();
        builder.AddMarkupContent(74, "\r\n\r\n                ");

        builder.OpenComponent<ContextPanelItem>(75);
        // Consume(ViewHistory) sets _activePanelId to this same literal "history" to open this
        // panel.
        builder.AddComponentParameter(76, "Id", "history");
        builder.AddComponentParameter(77, "Icon", GarvazoIcons.History);
        builder.AddComponentParameter(78, "Title", "History");
        builder.AddAttribute(79, "PanelContent", (RenderFragment)(panel =>
        {
            panel.OpenComponent<History.HistoryPanel>(80);
            panel.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderPanelFooterContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudMenu>(82);
        // Hovering opens the colour mode menu. Clicking the icon itself bypasses the menu and
        // flips dark mode directly.
        builder.AddComponentParameter(83, "ActivationEvent", MudBlazor.MouseEvent.MouseOver);
        builder.AddComponentParameter(84, "AnchorOrigin", MudBlazor.Origin.TopRight);
        builder.AddAttribute(85, "ActivatorContent", (RenderFragment<MenuContext>)(context => activator =>
        {
            activator.OpenComponent<MudIconButton>(86);
            activator.AddComponentParameter(87, "Class", "ml-1");
            // The icon shows the current mode, for example the DarkMode icon while IsDarkMode is
            // true.
            activator.AddComponentParameter(88, "Icon", AppState.IsDarkMode ? GarvazoIcons.DarkMode : GarvazoIcons.LightMode);
            activator.AddComponentParameter(89, "Color", Color.Primary);
            activator.AddComponentParameter(90, "Variant", MudBlazor.Variant.Text);
            activator.AddComponentParameter(91, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AppState.IsDarkMode = !AppState.IsDarkMode));
            activator.CloseComponent();
        }));
        builder.AddAttribute(92, "ChildContent", (RenderFragment)RenderColorModeToggle);
        builder.CloseComponent();
        builder.AddMarkupContent(113, "\r\n                ");

        builder.OpenComponent<MtIconButton>(114);
        builder.AddComponentParameter(115, "Class", "ml-1");
        builder.AddComponentParameter(116, "Color", Color.Primary);
        builder.AddComponentParameter(117, "Icon", GarvazoIcons.Settings);
        builder.AddComponentParameter(118, "OnClick", EventCallback.Factory.Create(this, OpenSettingsDialog));
        builder.AddComponentParameter(119, "Tooltip", "Settings");
        builder.AddComponentParameter(120, "TooltipPlacement", MudBlazor.Placement.Right);
        builder.CloseComponent();
        builder.AddMarkupContent(121, "\r\n                ");

        builder.OpenComponent<MudIconButton>(122);
        builder.AddComponentParameter(123, "Class", "ml-1");
        // The icon follows SideBarOpen: CollapseLeft while open, ExpandRight while closed.
        builder.AddComponentParameter(124, "Icon", AppState.SideBarOpen ? GarvazoIcons.CollapseLeft : GarvazoIcons.ExpandRight);
        builder.AddComponentParameter(125, "Color", Color.Inherit);
        // ToggleSideBar changes the same flag that both drawers bind to.
        builder.AddComponentParameter(126, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AppState.ToggleSideBar()));
        builder.CloseComponent();
    }

    private void RenderColorModeToggle(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudToggleGroup<string>>(93);
        builder.AddComponentParameter(94, "Size", MudBlazor.Size.Small);
        builder.AddComponentParameter(95, "Value", SelectedColorMode);
        // A choice goes through HandleColorModeChanged, which decides between setting the mode and
        // following the system.
        builder.AddComponentParameter(96, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleColorModeChanged));
        builder.AddComponentParameter(97, "Style", "align-items: center");
        builder.AddAttribute(98, "ChildContent", (RenderFragment)(toggles =>
        {
            toggles.OpenComponent<ToggleIcon>(99);
            // The three values "light", "dark" and "system" are the strings HandleColorModeChanged
            // compares against.
            toggles.AddComponentParameter(100, "Value", "light");
            toggles.AddComponentParameter(101, "Icon", GarvazoIcons.LightMode);
            toggles.AddComponentParameter(102, "Text", "Light Mode");
            toggles.CloseComponent();
            toggles.AddMarkupContent(103, "\r\n                            ");
            toggles.OpenComponent<ToggleIcon>(104);
            toggles.AddComponentParameter(105, "Value", "dark");
            toggles.AddComponentParameter(106, "Icon", GarvazoIcons.DarkMode);
            toggles.AddComponentParameter(107, "Text", "Dark Mode");
            toggles.CloseComponent();
            toggles.AddMarkupContent(108, "\r\n                            ");
            toggles.OpenComponent<ToggleIcon>(109);
            toggles.AddComponentParameter(110, "Value", "system");
            toggles.AddComponentParameter(111, "Icon", GarvazoIcons.Round("laptop"));
            toggles.AddComponentParameter(112, "Text", "System Default");
            toggles.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderConnectionContextMenu(RenderTreeBuilder builder)
    {
        // Each item's handler reads _contextMenuConnection, which ShowConnectionContextMenu sets
        // just before the menu opens.
        builder.OpenComponent<MudMenuItem>(134);
        builder.AddComponentParameter(135, "Icon", GarvazoIcons.Query);
        builder.AddComponentParameter(136, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ContextMenu_NewQuery));
        builder.AddAttribute(137, "ChildContent", (RenderFragment)(text => text.AddContent(138, "New Query")));
        builder.CloseComponent();
        builder.AddMarkupContent(139, "\r\n                ");
        builder.OpenComponent<MudMenuItem>(140);
        builder.AddComponentParameter(141, "Icon", GarvazoIcons.Edit);
        builder.AddComponentParameter(142, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ContextMenu_EditConnection));
        builder.AddAttribute(143, "ChildContent", (RenderFragment)(text => text.AddContent(144, "Edit Connection")));
        builder.CloseComponent();
        builder.AddMarkupContent(145, "\r\n                ");
        builder.OpenComponent<MudDivider>(146);
        builder.CloseComponent();
        builder.AddMarkupContent(147, "\r\n                ");
        builder.OpenComponent<MudMenuItem>(148);
        builder.AddComponentParameter(149, "Icon", GarvazoIcons.Delete);
        builder.AddComponentParameter(150, "IconColor", Color.Error);
        builder.AddComponentParameter(151, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ContextMenu_DeleteConnection));
        builder.AddAttribute(152, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudText>(153);
            item.AddComponentParameter(154, "Color", Color.Error);
            item.AddAttribute(155, "ChildContent", (RenderFragment)(text => text.AddContent(156, "Delete Connection")));
            item.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        // Each of the four event handlers and two bus subscriptions added here has a matching
        // removal in Dispose. A new subscription needs a matching removal there too.
        AppState.OnDarkModeChanged += HandleDarkModeChange;
        Settings.SettingsChanged += HandleSettingsChanged;
        Plugins.StateChanged += OnPluginStateChanged;
        ConnectionState.ConnectionStateChanged += HandleConnectionStateChanged;
        Bus.Subscribe<Connections.Events.ConnectionHealthChanged>(this);
        Bus.Subscribe<ViewHistory>(this);

        // Copies the setting into plugin state once, at startup. HandleSettingsChanged only
        // re-renders and does not copy it again.
        Plugins.PluginsActive = Settings.PluginsActive;
    }

    /// <summary>
    /// Any settings change re-renders the layout, so markup that reads settings picks up the new
    /// values.
    /// </summary>
    private void HandleSettingsChanged(Settings.SettingsState s)
    {
        StateHasChanged();
    }

    protected override void OnAfterRender(bool firstRender)
    {
        // The renderer calls OnAfterRender before OnAfterRenderAsync, so AppState has the provider
        // before the system colour mode is applied there.
        if (firstRender)
        {
            AppState.SetThemeProvider(_themeProvider);
        }

        base.OnAfterRender(firstRender);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // The initializer runs once and is awaited before any plugin assets load.
            await AppInitializer.InitializeAsync();
        }

        // Load plugin assets after render
        if (firstRender || !_assetsLoaded)
        {
            // StateHasChanged after loading starts one more render. On that render firstRender is
            // false and _assetsLoaded is true, so loading is skipped and the loop ends.
            await LoadAllPluginAssetsAsync();
            _assetsLoaded = true;
            StateHasChanged();
        }
        // Hide splash screen after everything is loaded and rendered
        if (firstRender || !_garvazoInitialized)
        {
            try
            {
                // The colour mode is applied before the splash is hidden. If either call throws,
                // _garvazoInitialized stays false and both are tried again on the next render.
                await AppState.SetSystemColorMode();

                // garvazoSplash.hide is a JavaScript function looked up on the page by name.
                await JS.InvokeVoidAsync("garvazoSplash.hide");
                _garvazoInitialized = true;
            }
            catch
            {
                // Ignore errors if splash screen doesn't exist
            }
        }
        await base.OnAfterRenderAsync(firstRender);
    }

    /// <summary>
    /// Runs whenever AppState reports a dark-mode change. It switches the editor theme between
    /// "vs-dark" and "vs" through BlazorMonaco's Global.SetTheme, then re-renders. Exceptions are
    /// swallowed.
    /// </summary>
    protected async void HandleDarkModeChange(bool isDarkMode)
    {
        // Yield to explicitly make async - allows Main thread to continue
        await Task.Yield();
        try
        {
            await Global.SetTheme(JS, isDarkMode ? "vs-dark" : "vs");
            StateHasChanged();
        }
        catch
        {
        }
    }

    /// <summary>
    /// Becomes true only after the colour mode was applied and the splash hide call returned.
    /// </summary>
    private bool _garvazoInitialized;

    /// <summary>
    /// Detaches from the shared state objects and the bus. Those can outlive this layout, and a
    /// handler left attached would keep calling StateHasChanged on a disposed component.
    /// </summary>
    public void Dispose()
    {
        AppState.OnDarkModeChanged -= HandleDarkModeChange; 
        Settings.SettingsChanged -= HandleSettingsChanged;
        Plugins.StateChanged -= OnPluginStateChanged;
        ConnectionState.ConnectionStateChanged -= HandleConnectionStateChanged;
        Bus.Unsubscribe<Connections.Events.ConnectionHealthChanged>(this);
        Bus.Unsubscribe<ViewHistory>(this);
    }

    /// <summary>
    /// Opens the History panel: it selects the "history" Id and opens the sidebar. InvokeAsync puts
    /// the render request on the renderer's context, whichever thread delivers the message.
    /// </summary>
    public Task Consume(ViewHistory message)
    {
        _activePanelId = "history";
        AppState.SideBarOpen = true;
        return InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Example: a plugin is enabled, the flag drops to false, and the render it triggers reaches
    /// OnAfterRenderAsync, which loads assets for every enabled plugin again.
    /// </summary>
    private void OnPluginStateChanged(object? sender, EventArgs e)
    {
        // Reset flag so assets get reloaded when plugin state changes
        _assetsLoaded = false;

        // InvokeAsync ensures StateHasChanged runs on Blazor's sync context
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Plugins load one at a time in EnabledPlugins order, each awaited before the next. A throw
    /// stops the loop and escapes to OnAfterRenderAsync.
    /// </summary>
    private async Task LoadAllPluginAssetsAsync()
    {
        foreach (var plugin in Plugins.EnabledPlugins)
        {
            await AssetLoader.LoadPluginAssetsAsync(plugin);
        }
    }

    /// <summary>
    /// The open panel Id is compared as text with each remaining connection's Id. For example, if
    /// the selected connection is deleted and no match remains, the panel selection becomes null.
    /// </summary>
    private void HandleConnectionStateChanged()
    {
        // If the active panel was removed, clear the selection
        if (_activePanelId != null &&
            !ConnectionState.Connections.Any(c => c.Id.ToString() == _activePanelId))
        {
            _activePanelId = null;
        }

        // StateHasChanged is called directly, without InvokeAsync.
        StateHasChanged();
    }

    /// <summary>
    /// A connection's badge follows its health; the monitor reports from its timer, off the renderer's context.
    /// </summary>
    public Task Consume(Connections.Events.ConnectionHealthChanged message) => InvokeAsync(StateHasChanged);


    /// <summary>
    /// Example: in light mode, choosing "light" returns at once with no render. In dark mode,
    /// choosing "light" sets IsDarkMode to false, and choosing "dark" sets it to true again.
    /// </summary>
    protected async Task HandleColorModeChanged(string s)
    {
        if (!AppState.IsDarkMode && s.Equals("light", StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        // "system" follows the browser's colour preference; any value other than "dark" or
        // "system" sets light mode. Comparison ignores case.
        if (s.Equals("system", StringComparison.OrdinalIgnoreCase))
            await AppState.SetSystemColorMode();
        else
            AppState.IsDarkMode = s.Equals("dark", StringComparison.OrdinalIgnoreCase);

        StateHasChanged();
    }

    protected async Task OpenAboutGarvazo()
    {
        // Awaiting dialog.Result means this task finishes only when the About dialog is closed.
        var options = Shared.Dialogs.GarvazoDialogs.CreateDefaultOptions(MaxWidth.Small);
        var dialog = await DialogService.ShowAsync<AppContextPanel.AboutGarvazo>("About", options);
        await dialog.Result;
    }

    protected async Task AddConnection()
    {
        await Bus.PublishAsync(new Connections.Commands.PromptCreateConnection());
    }


    protected async Task OpenSettingsDialog()
    {
        // Settings opens full width up to the large breakpoint and closes with Escape. It has no
        // close button, and its result is not awaited.
        var options = new DialogOptions
        {
            CloseOnEscapeKey = true,
            BackgroundClass = "garvazo-dialog",
            MaxWidth = MaxWidth.Large,
            FullWidth = true,
            CloseButton = false
        };
        await DialogService.ShowAsync<Settings.SettingsDialog>("Settings", options);
    }

    /// <summary>
    /// The connection is stored before the menu opens, so the item handlers see it. If the menu
    /// reference has not been captured yet, only the connection is stored.
    /// </summary>
    private async Task ShowConnectionContextMenu(MouseEventArgs e, Garvazo.Contracts.Connections.ConnectionModel connection)
    {
        _contextMenuConnection = connection;
        if (_connectionContextMenu != null)
        {
            await _connectionContextMenu.OpenMenuAsync(e, false);
        }
    }

    private async Task ContextMenu_NewQuery()
    {
        if (_contextMenuConnection == null) return;

        // A new query titled "Untitled" is bound to the clicked connection's Id before FocusQuery
        // is published for it.
        var query = QueryState.AddQuery("Untitled"); 
        query.ConnectionId = _contextMenuConnection.Id;
        await Bus.PublishAsync(new Querying.Commands.FocusQuery(query));
    }

    private async Task ContextMenu_EditConnection()
    {
        if (_contextMenuConnection == null) return;

        // The same PromptCreateConnection command that AddConnection sends without arguments is
        // sent here with a prefilled model. EditingConnectionId marks it as an edit of the
        // existing connection.
        var editModel = new Connections.ConnectionDialogModel
        {
            EditingConnectionId = _contextMenuConnection.Id,
            Name = _contextMenuConnection.Name,
            Type = _contextMenuConnection.Type,
            ConnectionString = _contextMenuConnection.ConnectionString,
            SaveCredentials = _contextMenuConnection.SaveCredentials
        };

        await Bus.PublishAsync(new Connections.Commands.PromptCreateConnection(editModel));
    }

    private async Task ContextMenu_DeleteConnection()
    {
        if (_contextMenuConnection == null) return;
        // This only publishes the delete command by Id and does not touch ConnectionState. If
        // ConnectionStateChanged is raised later, HandleConnectionStateChanged clears a panel
        // selection that points at the removed connection.
        await Bus.PublishAsync(new Connections.Commands.DeleteConnection(_contextMenuConnection.Id));
    }
}
