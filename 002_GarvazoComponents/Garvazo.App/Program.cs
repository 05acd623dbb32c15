using Garvazo.App;
using Garvazo.Components;
using Garvazo.Components.NativeMenu;
using Mythetech.Framework.Infrastructure.MessageBus;
using Mythetech.Framework.Infrastructure.Plugins;

var builder = WebApplication.CreateBuilder(args);
// Serves _framework/ and the packages' _content/ files from a plain build in any environment.
builder.WebHost.UseStaticWebAssets();

// Like the desktop's single web view, a page that goes away ends its circuit at once, so its
// components stop listening to the shared state.
builder.Services.AddRazorComponents().AddInteractiveServerComponents(o => o.DisconnectedCircuitMaxRetained = 0);
builder.Services.AddGarvazoComponents<ConnectionService>();
builder.Services.AddMessageBus(typeof(RegistrationExtensions).Assembly);

var menu = new NativeMenuService();
builder.Services.AddSingleton(menu);
builder.Services.AddSingleton<INativeMenuService>(menu);
builder.Services.AddSingleton<INativeMenuCommandDispatcher, NativeMenuCommandDispatcher>();

var app = builder.Build();

app.UseStaticFiles();
// Routing after the static files, so the plugin assets' route below only sees what no file answers.
app.UseRouting();
app.UseAntiforgery();

// The browser host's menu bar: POST /menu/file.new.query clicks File → New Query.
app.MapPost("/menu/{id}", (string id) =>
{
    menu.Click(id);
    return Results.Accepted();
});

// A plugin loaded from a file has no static web assets: its _content/{AssemblyName}/ files are the
// resources its assembly embeds under their path there.
app.MapGet("/_content/{name}/{**path}", (string name, string path, PluginState plugins) =>
    plugins.Plugins.FirstOrDefault(p => p.Assembly.GetName().Name == name)?.Assembly.GetManifestResourceStream(path) is { } asset
        ? Results.Stream(asset, path.EndsWith(".css") ? "text/css" : "text/javascript")
        : Results.NotFound());

app.MapRazorComponents<HostPage>()
    .AddInteractiveServerRenderMode()
    .AddAdditionalAssemblies(typeof(App).Assembly);

app.Run();
