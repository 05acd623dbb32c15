using Garvazo.App;
using Garvazo.Components;
using Garvazo.Components.NativeMenu;
using Mythetech.Framework.Infrastructure.MessageBus;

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
