// Stand-in replacing the Garvazo messenger server: the HTTP API of the desktop client's ApiService and the hub of its SignalRService.
using Microsoft.AspNetCore.SignalR;

namespace Garvazo.Server;

public record RegisterRequest(string? Email, string? PhoneNumber, string? Username, string? Password, string? UsernameTag);
public record LoginRequest(string? Login, string? Password);
public record CodeRequest(string? Email, string? Code);
public record EmailRequest(string? Email);
public record ResetRequest(string? Email, string? Code, string? NewPassword);
public record ChatRequest(string? Username);
public record ChannelRequest(string? Name, string? Description);
public record ContentRequest(string? Content);

public static class ServerApp
{
    public const string HubPath = "/hubs/chat";

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (builder.Configuration["urls"] == null)
            builder.WebHost.UseUrls("http://127.0.0.1:5080");
        // Keeps the console to the start lines and the mailed codes.
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        builder.Services.AddSingleton<Store>();
        builder.Services.AddSignalR();

        var app = builder.Build();
        var store = app.Services.GetRequiredService<Store>();
        var hub = app.Services.GetRequiredService<IHubContext<ChatHub>>();

        app.Use(async (context, next) =>
        {
            if (context.Request.Path.StartsWithSegments(HubPath) && store.UserFrom(context) == null)
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
            else
                await next();
        });
        app.MapHub<ChatHub>(HubPath);

        var auth = app.MapGroup("/api/auth");
        auth.MapPost("/register", (RegisterRequest r) =>
        {
            var (user, message) = store.Register(r.Email, r.Username, r.UsernameTag, r.Password, r.PhoneNumber);
            return user == null ? Error(400, message) : Results.Ok(new { message, user });
        });
        auth.MapPost("/verify", (CodeRequest r) =>
        {
            var (token, message) = store.Verify(r.Email, r.Code);
            return token == null ? Error(400, message) : Results.Ok(new { message, token });
        });
        auth.MapPost("/resend-code", (EmailRequest r) =>
            store.Resend(r.Email) ? Results.Ok(new { message = "Код отправлен" }) : Error(400, "Код не отправлен"));
        auth.MapPost("/login", (LoginRequest r) =>
        {
            var (user, token, message) = store.Login(r.Login, r.Password);
            return token == null ? Error(401, message) : Results.Ok(new { message, token, user });
        });
        auth.MapPost("/forgot-password", (EmailRequest r) =>
        {
            var (success, message) = store.RequestReset(r.Email);
            return success ? Results.Ok(new { message }) : Error(404, message);
        });
        auth.MapPost("/reset-password", (ResetRequest r) =>
        {
            var (success, message) = store.ResetPassword(r.Email, r.Code, r.NewPassword);
            return success ? Results.Ok(new { message }) : Error(400, message);
        });

        var api = app.MapGroup("/api").AddEndpointFilter(async (context, next) =>
        {
            var user = store.UserFrom(context.HttpContext);
            if (user == null) return Error(401, "Требуется вход");
            context.HttpContext.Items[nameof(User)] = user;
            return await next(context);
        });

        api.MapGet("/chats", (HttpContext c) => store.ChatsOf(Me(c)));
        api.MapPost("/chats", async (HttpContext c, ChatRequest r) =>
        {
            var me = Me(c);
            var (chat, other, created) = store.OpenChat(me, r.Username);
            if (chat == null) return Error(404, "Пользователь не найден");
            if (created)
                await hub.Clients.Group(ChatHub.UserGroup(other!.Id)).SendAsync("NewChatCreated", chat.ViewFor(other));
            return Results.Ok(chat.ViewFor(me));
        });
        api.MapGet("/chats/{id:guid}/messages", (HttpContext c, Guid id) =>
            store.Messages(id, Me(c)) is { } messages ? Results.Ok(messages) : Error(404, "Чат не найден"));
        api.MapPost("/chats/{id:guid}/messages", async (HttpContext c, Guid id, ContentRequest r) =>
        {
            if (string.IsNullOrWhiteSpace(r.Content)) return Error(400, "Пустое сообщение");
            var message = store.AddMessage(id, Me(c), r.Content);
            if (message == null) return Error(404, "Чат не найден");
            await hub.Clients.Group(id.ToString()).SendAsync("ReceiveMessage", id.ToString(), message);
            return Results.Ok(message);
        });

        api.MapGet("/channels", () => store.Channels());
        api.MapPost("/channels", (HttpContext c, ChannelRequest r) =>
            string.IsNullOrWhiteSpace(r.Name) ? Error(400, "Введите название канала") : Results.Ok(store.CreateChannel(Me(c), r.Name, r.Description)));
        api.MapGet("/channels/{id:guid}/posts", (Guid id) =>
            store.Posts(id) is { } posts ? Results.Ok(posts) : Error(404, "Канал не найден"));
        api.MapPost("/channels/{id:guid}/posts", (HttpContext c, Guid id, ContentRequest r) =>
        {
            if (string.IsNullOrWhiteSpace(r.Content)) return Error(400, "Пустой пост");
            return store.AddPost(id, Me(c), r.Content) is { } post ? Results.Ok(post) : Error(403, "Публиковать может только владелец канала");
        });
        api.MapGet("/search", (HttpContext c, string? query) => store.Search(Me(c), query));
        api.MapGet("/posts/{id:guid}/comments", (Guid id) =>
            store.Comments(id) is { } comments ? Results.Ok(comments) : Error(404, "Пост не найден"));
        api.MapPost("/posts/{id:guid}/comments", (HttpContext c, Guid id, ContentRequest r) =>
        {
            if (string.IsNullOrWhiteSpace(r.Content)) return Error(400, "Пустой комментарий");
            return store.AddComment(id, Me(c), r.Content) is { } comment ? Results.Ok(comment) : Error(404, "Пост не найден");
        });

        return app;
    }

    private static User Me(HttpContext context) => (User)context.Items[nameof(User)]!;

    private static IResult Error(int status, string message) => Results.Json(new { message }, statusCode: status);
}
