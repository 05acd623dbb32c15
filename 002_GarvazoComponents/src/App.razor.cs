/*
 * Renders the HTML document shell: a head with meta tags, a base href, the title and a HeadOutlet,
 * and a body that hosts Routes. On initialization it starts services in a fixed order: the
 * initialization host, connection state, query state, then the connection health monitor. If
 * settings show the privacy dialog has not been seen yet, it then shows a modal consent dialog and
 * waits for it to close. Each step is awaited before the next begins, so an exception in one step
 * stops every later step, including the dialog.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Mythetech.Framework.Infrastructure.Initialization;
using Mythetech.Framework.Infrastructure.Privacy;
using Mythetech.Framework.Infrastructure.Settings;
using MudBlazor;
using Garvazo.Components.Connections;
using Garvazo.Components.Connections.Services;
using Garvazo.Components.Querying;

namespace Garvazo.Components;

public class App : ComponentBase
{
    [Inject]
    protected NavigationManager Navigation { get; set; } = default!;

    [Inject]
    protected ConnectionState ConnectionState { get; set; } = default!;

    [Inject]
    protected QueryState QueryState { get; set; } = default!;
    
    [Inject]
    protected IConnectionHealthMonitor HealthMonitor { get; set; } = default!;

    [Inject]
    protected IAsyncInitializationHost InitHost { get; set; } = default!;

    [Inject]
    protected ISettingsProvider SettingsProvider { get; set; } = default!;

    [Inject]
    protected IDialogService DialogService { get; set; } = default!;

    /// <summary>
    /// Sequence numbers are literal constants so the renderer can match frames between renders, so
    /// keep them unique and increasing within this method when adding frames.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<!DOCTYPE html>\r\n");
        builder.OpenElement(1, "html");
        builder.AddAttribute(2, "lang", "en");

        builder.OpenElement(3, "head");
        builder.AddMarkupContent(4,
            "<meta charset=\"utf-8\">\r\n" +
            "    <meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0, maximum-scale=1.0, user-scalable=no\">\r\n" +
            "    <base href=\"/\">\r\n    ");
        builder.AddMarkupContent(5, "<title>Garvazo Desktop</title>\r\n    ");
        // HeadOutlet is where content that pages supply through HeadContent or PageTitle ends up
        // inside the head element.
        builder.OpenComponent<HeadOutlet>(6);
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(7, "\r\n\r\n");
        builder.OpenElement(8, "body");
        builder.OpenComponent<Routes>(9);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        await InitHost.InitializeAsync();
        // Runs only after the initialization host has finished, and query state in turn waits for
        // connection state, so the health monitor starts last.
        await ConnectionState.InitializeAsync();
        await QueryState.InitializeAsync();
        await HealthMonitor.StartAsync();

        // Show privacy dialog on first launch
        if (!SettingsProvider.HasSeenPrivacyDialog())
        {
            var parameters = new DialogParameters<PrivacyConsentDialog>
            {
                { x => x.AppName, "Garvazo" }
            };

            // Escape, backdrop click and the close button are all turned off, so the dialog can
            // only be closed by its own controls.
            var options = new DialogOptions
            {
                CloseOnEscapeKey = false,
                BackdropClick = false,
                CloseButton = false,
                MaxWidth = MaxWidth.Small,
                FullWidth = true
            };

            var dialog = await DialogService.ShowAsync<PrivacyConsentDialog>("Privacy", parameters, options);
            // Awaiting the result keeps OnInitializedAsync pending until the user closes the
            // dialog, so the base call below runs only after consent is handled.
            await dialog.Result;
        }

        await base.OnInitializedAsync();
    }
}
