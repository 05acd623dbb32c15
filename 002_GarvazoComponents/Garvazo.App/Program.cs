using Garvazo.App;
using Garvazo.Components;
using Garvazo.Components.NativeMenu;
using Mythetech.Framework.Infrastructure.MessageBus;

var builder = WebApplication.CreateBuilder(args);
// Serves _framework/ and the packages' _content/ files from a plain build in any environment.
builder.WebHost.UseStaticWebAssets();

builder.Services.AddSingleton<Mythetech.Framework.Infrastructure.Initialization.IAsyncInitializationHost, YieldingHost>();
builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddGarvazoComponents<ConnectionService>();
builder.Services.AddMessageBus(typeof(RegistrationExtensions).Assembly);

var menu = new NativeMenuService();
builder.Services.AddSingleton(menu);
builder.Services.AddSingleton<INativeMenuService>(menu);
builder.Services.AddSingleton<INativeMenuCommandDispatcher, NativeMenuCommandDispatcher>();

var app = builder.Build();

app.UseStaticFiles();
app.UseAntiforgery();

// The browser host's menu bar: POST /menu/file.new.query clicks File → New Query.
app.MapPost("/menu/{id}", (string id) =>
{
    menu.Click(id);
    return Results.Accepted();
});

app.MapRazorComponents<HostPage>()
    .AddInteractiveServerRenderMode()
    .AddAdditionalAssemblies(typeof(App).Assembly);

app.Run();

class YieldingHost(Mythetech.Framework.Infrastructure.Settings.SettingsProvider s) : Mythetech.Framework.Infrastructure.Initialization.IAsyncInitializationHost
{
    public async Task InitializeAsync() { await Task.Yield(); s.Load(); }
}
