using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Garvazo.Desktop.Models;
using Garvazo.Properties;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Garvazo.Desktop.Services;

/// <summary>
/// JSON over HTTP to the server at Settings.ServerUrl. A server refusal comes back as a false
/// success or a null result with the server's message; a server that cannot be reached throws
/// HttpRequestException, which the windows catch.
/// </summary>
public class ApiService
{
    private static readonly JsonSerializerSettings ParseSettings = new() { DateParseHandling = DateParseHandling.None };

    private readonly HttpClient _httpClient;

    public ApiService()
    {
        _httpClient = new HttpClient { BaseAddress = new Uri(Settings.Default.ServerUrl.TrimEnd('/') + "/") };
    }

    public void SetToken(string? token)
    {
        _httpClient.DefaultRequestHeaders.Authorization =
            string.IsNullOrEmpty(token) ? null : new AuthenticationHeaderValue("Bearer", token);
    }

    /// <summary>
    /// The account stays unconfirmed, and the token null, until VerifyCodeAsync accepts the
    /// e-mailed code.
    /// </summary>
    public async Task<(bool success, string? token, UserDto? user, string message)> RegisterAsync(
        string email, string? phoneNumber, string username, string password, string? avatarUrl, string? bio, string usernameTag)
    {
        var (success, result, message) = await SendAsync<AuthResult>(HttpMethod.Post, "api/auth/register",
            new { email, phoneNumber, username, password, avatarUrl, bio, usernameTag });
        return (success, result?.Token, result?.User, message);
    }

    /// <summary>
    /// The login is an e-mail or a @username.
    /// </summary>
    public async Task<(bool success, string? token, UserDto? user, string message)> LoginAsync(string login, string password, bool rememberMe)
    {
        var (success, result, message) = await SendAsync<AuthResult>(HttpMethod.Post, "api/auth/login", new { login, password, rememberMe });
        return (success, result?.Token, result?.User, message);
    }

    public async Task<(bool success, string? token, string message)> VerifyCodeAsync(string email, string code)
    {
        var (success, result, message) = await SendAsync<AuthResult>(HttpMethod.Post, "api/auth/verify", new { email, code });
        return (success, result?.Token, message);
    }

    public async Task<bool> ResendCodeAsync(string email, string method)
    {
        return (await SendAsync<JObject>(HttpMethod.Post, "api/auth/resend-code", new { email, method })).success;
    }

    public async Task<(bool success, string message)> ForgotPasswordAsync(string email)
    {
        var (success, _, message) = await SendAsync<JObject>(HttpMethod.Post, "api/auth/forgot-password", new { email });
        return (success, message);
    }

    public async Task<(bool success, string message)> ResetPasswordAsync(string email, string code, string newPassword)
    {
        var (success, _, message) = await SendAsync<JObject>(HttpMethod.Post, "api/auth/reset-password", new { email, code, newPassword });
        return (success, message);
    }

    public async Task<List<ChatDto>?> GetChatsAsync()
    {
        return (await SendAsync<List<ChatDto>>(HttpMethod.Get, "api/chats")).result;
    }

    /// <summary>
    /// The private chat with the user of that @username; the server reuses one the two already have.
    /// </summary>
    public async Task<ChatDto?> CreateChatAsync(string username)
    {
        return (await SendAsync<ChatDto>(HttpMethod.Post, "api/chats", new { username })).result;
    }

    public async Task<List<MessageDto>?> GetMessagesAsync(Guid chatId)
    {
        return (await SendAsync<List<MessageDto>>(HttpMethod.Get, $"api/chats/{chatId}/messages")).result;
    }

    public async Task<MessageDto?> SendMessageAsync(Guid chatId, string content)
    {
        return (await SendAsync<MessageDto>(HttpMethod.Post, $"api/chats/{chatId}/messages", new { content })).result;
    }

    public async Task<List<ChannelDto>?> GetChannelsAsync()
    {
        return (await SendAsync<List<ChannelDto>>(HttpMethod.Get, "api/channels")).result;
    }

    public async Task<List<ChannelPostDto>?> GetChannelPostsAsync(Guid channelId)
    {
        return (await SendAsync<List<ChannelPostDto>>(HttpMethod.Get, $"api/channels/{channelId}/posts")).result;
    }

    public async Task<GlobalSearchResponse?> SearchAsync(string query)
    {
        return (await SendAsync<GlobalSearchResponse>(HttpMethod.Get, $"api/search?query={Uri.EscapeDataString(query)}")).result;
    }

    public async Task<List<PostCommentDto>?> GetPostCommentsAsync(Guid postId)
    {
        return (await SendAsync<List<PostCommentDto>>(HttpMethod.Get, $"api/posts/{postId}/comments")).result;
    }

    /// <summary>
    /// CommentsWindow sends without a try, so an unreachable server also gives null here.
    /// </summary>
    public async Task<PostCommentDto?> AddPostCommentAsync(Guid postId, string content)
    {
        try
        {
            return (await SendAsync<PostCommentDto>(HttpMethod.Post, $"api/posts/{postId}/comments", new { content })).result;
        }
        catch (HttpRequestException)
        {
            return null;
        }
    }

    private async Task<(bool success, T? result, string message)> SendAsync<T>(HttpMethod method, string path, object? body = null)
        where T : class
    {
        using var request = new HttpRequestMessage(method, path);
        if (body != null)
            request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

        using var response = await _httpClient.SendAsync(request);
        var text = await response.Content.ReadAsStringAsync();
        // Dates stay strings until ToObject, so a message text that looks like a date is kept as typed.
        var json = string.IsNullOrWhiteSpace(text) ? null : JsonConvert.DeserializeObject<JToken>(text, ParseSettings);
        // Errors carry {"message": ...}; an empty error body falls back to the HTTP reason.
        var message = (json as JObject)?.Value<string>("message") ?? response.ReasonPhrase ?? "";
        return response.IsSuccessStatusCode ? (true, json?.ToObject<T>(), message) : (false, null, message);
    }

    private class AuthResult
    {
        public string? Token { get; set; }
        public UserDto? User { get; set; }
    }
}
