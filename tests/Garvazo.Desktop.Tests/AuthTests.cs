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
    public async Task Login_before_verification_is_refused()
    {
        var tag = NewTag();
        var api = new ApiService();
        await api.RegisterAsync($"{tag}@example.com", null, "Alice", "secret1", null, null, tag);

        var (success, _, _, message) = await api.LoginAsync($"{tag}@example.com", "secret1", false);

        Assert.False(success);
        Assert.Equal("Email не подтверждён", message);
    }

    [Fact]
    public async Task Taken_email_or_username_is_refused()
    {
        var (tag, _, api) = await server.SignUpAsync("Alice");

        var sameEmail = await api.RegisterAsync($"{tag}@example.com", null, "Other", "secret1", null, null, NewTag());
        var sameTag = await api.RegisterAsync($"{NewTag()}@example.com", null, "Other", "secret1", null, null, "@" + tag.ToUpperInvariant());

        Assert.False(sameEmail.success);
        Assert.Equal("Этот email уже зарегистрирован", sameEmail.message);
        Assert.False(sameTag.success);
        Assert.Equal($"@{tag} уже занят", sameTag.message);
    }

    [Fact]
    public async Task Wrong_codes_count_down_and_the_fifth_voids_the_code_until_resent()
    {
        var tag = NewTag();
        var email = $"{tag}@example.com";
        var api = new ApiService();
        await api.RegisterAsync(email, null, "Alice", "secret1", null, null, tag);
        var code = server.Store.VerifyCodes[email].Code;
        var wrong = code == "000000" ? "111111" : "000000";

        var first = await api.VerifyCodeAsync(email, wrong);
        Assert.False(first.success);
        Assert.Equal("Неверный код. Осталось попыток: 4", first.message);
        for (var i = 0; i < 4; i++)
            await api.VerifyCodeAsync(email, wrong);
        Assert.False((await api.VerifyCodeAsync(email, code)).success);

        Assert.True(await api.ResendCodeAsync(email, "email"));
        var (verified, token, _) = await api.VerifyCodeAsync(email, server.Store.VerifyCodes[email].Code);
        Assert.True(verified);
        Assert.NotNull(token);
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

    [Fact]
    public async Task Reset_code_for_an_unknown_email_is_refused_with_the_server_message()
    {
        var (success, message) = await new ApiService().ForgotPasswordAsync($"{NewTag()}@example.com");

        Assert.False(success);
        Assert.Equal("Пользователь с таким email не найден", message);
    }
}
