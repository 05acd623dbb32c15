using Garvazo.Desktop.Services;
using Xunit;

namespace Garvazo.Desktop.Tests;

[Collection("server")]
public class AuthTests(ServerFixture server)
{
    private static string NewTag() => "user" + Guid.NewGuid().ToString("N")[..8];

    [Fact]
    public async Task Registration_is_verified_by_the_mailed_code_then_logs_in_by_email_or_username()
    {
        var tag = NewTag();
        var email = $"{tag}@example.com";
        var api = new ApiService();

        var (registered, token, user, message) = await api.RegisterAsync(email, null, "Alice", "secret1", null, null, "@" + tag);
        Assert.True(registered, message);
        Assert.Null(token);
        Assert.Equal("Alice", user!.Username);

        var (verified, verifyToken, _) = await api.VerifyCodeAsync(email, server.Store.VerifyCodes[email].Code);
        Assert.True(verified);
        Assert.False(string.IsNullOrEmpty(verifyToken));

        var byEmail = await api.LoginAsync(email, "secret1", true);
        Assert.True(byEmail.success, byEmail.message);
        Assert.Equal(user.Id, byEmail.user!.Id);
        Assert.NotNull(byEmail.token);
        Assert.True((await api.LoginAsync("@" + tag, "secret1", false)).success);
    }

    [Fact]
    public async Task Wrong_password_returns_the_server_message()
    {
        var (tag, _, api) = await server.SignUpAsync("Alice");

        var (success, token, user, message) = await api.LoginAsync("@" + tag, "wrong-password", false);

        Assert.False(success);
        Assert.Null(token);
        Assert.Null(user);
        Assert.Equal("Неверный логин или пароль", message);
    }

    [Fact]
    public async Task Password_reset_by_code_replaces_the_password()
    {
        var (tag, _, api) = await server.SignUpAsync("Alice");
        var email = $"{tag}@example.com";

        var (requested, message) = await api.ForgotPasswordAsync(email);
        Assert.True(requested, message);
        var wrongCode = await api.ResetPasswordAsync(email, "abcdef", "newpass1");
        Assert.False(wrongCode.success);
        var (reset, _) = await api.ResetPasswordAsync(email, server.Store.ResetCodes[email].Code, "newpass1");
        Assert.True(reset);

        Assert.False((await api.LoginAsync(email, "secret1", false)).success);
        Assert.True((await api.LoginAsync(email, "newpass1", false)).success);
    }
}
