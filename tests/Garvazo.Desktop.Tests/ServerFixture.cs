using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Garvazo.Desktop.Services;
using Garvazo.Properties;
using Garvazo.Server;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Garvazo.Desktop.Tests;

/// <summary>
/// The server stand-in on a free loopback port, with the desktop settings pointed at it.
/// </summary>
public sealed class ServerFixture : IAsyncLifetime
{
    private WebApplication _app = null!;

    public Store Store => _app.Services.GetRequiredService<Store>();

    public async Task InitializeAsync()
    {
        _app = ServerApp.Build(new[] { "--urls", "http://127.0.0.1:0" });
        await _app.StartAsync();
        Settings.Default.ServerUrl = _app.Urls.Single();
    }

    public Task DisposeAsync() => _app.DisposeAsync().AsTask();

    /// <summary>
    /// Registers and verifies a new account; returns its @username and a signed-in ApiService.
    /// </summary>
    public async Task<(string tag, string token, ApiService api)> SignUpAsync(string name)
    {
        var tag = name.ToLowerInvariant() + Guid.NewGuid().ToString("N")[..8];
        var email = $"{tag}@example.com";
        var api = new ApiService();
        var (registered, _, _, message) = await api.RegisterAsync(email, null, name, "secret1", null, null, "@" + tag);
        Assert.True(registered, message);
        var (verified, token, _) = await api.VerifyCodeAsync(email, Store.VerifyCodes[email].Code);
        Assert.True(verified);
        api.SetToken(token);
        return (tag, token!, api);
    }

    /// <summary>
    /// Calls the server directly, for what the desktop program only reads: channels and posts.
    /// </summary>
    public async Task<JsonElement> PostAsync(string token, string path, object body)
    {
        using var http = new HttpClient { BaseAddress = new Uri(Settings.Default.ServerUrl) };
        http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        var response = await http.PostAsJsonAsync(path, body);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<JsonElement>();
    }
}

[CollectionDefinition("server")]
public class ServerCollection : ICollectionFixture<ServerFixture>
{
}
