using Garvazo.Desktop.Models;
using Garvazo.Desktop.Services;
using Garvazo.Properties;
using Xunit;

namespace Garvazo.Desktop.Tests;

[Collection("server")]
public class ChatTests(ServerFixture server)
{
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

    [Fact]
    public async Task A_new_chat_and_its_message_reach_the_other_user_through_the_hub()
    {
        var (_, _, alice) = await server.SignUpAsync("Alice");
        var (bobTag, bobToken, bob) = await server.SignUpAsync("Bob");
        await using var bobHub = new SignalRService(Settings.Default.HubUrl, bobToken);
        var newChat = new TaskCompletionSource<ChatDto>();
        var received = new TaskCompletionSource<(string chatId, MessageDto message)>();
        bobHub.OnNewChatCreated += chat => newChat.TrySetResult(chat);
        bobHub.OnMessageReceived += (chatId, message) => received.TrySetResult((chatId, message));
        await bobHub.StartAsync();

        await alice.CreateChatAsync("@" + bobTag);
        var chat = await newChat.Task.WaitAsync(Timeout);
        Assert.Equal("Alice", chat.Name);
        await bobHub.JoinChatAsync(chat.Id);
        var sent = await alice.SendMessageAsync(chat.Id, "Привет, Bob");

        var (chatId, message) = await received.Task.WaitAsync(Timeout);
        Assert.Equal(chat.Id.ToString(), chatId);
        Assert.Equal(sent!.Id, message.Id);
        Assert.Equal("Привет, Bob", message.Content);
        Assert.Equal("Alice", message.SenderName);
        Assert.Equal(chat.Id, Assert.Single((await bob.GetChatsAsync())!).Id);
        Assert.Equal(sent.Id, Assert.Single((await bob.GetMessagesAsync(chat.Id))!).Id);
    }

    [Fact]
    public async Task A_user_found_by_search_gets_a_chat_with_the_searcher()
    {
        var (aliceTag, _, alice) = await server.SignUpAsync("Alice");
        var (_, _, bob) = await server.SignUpAsync("Bob");

        var found = Assert.Single((await bob.SearchAsync("@" + aliceTag))!.Users);
        Assert.Equal("👤 Alice", $"{found.TypeIcon} {found.Name}");
        var chat = await bob.CreateChatAsync(found.Username);

        Assert.Equal("Alice", chat!.Name);
        Assert.Equal(chat.Id, Assert.Single((await alice.GetChatsAsync())!).Id);
        Assert.Equal(chat.Id, (await bob.CreateChatAsync(found.Username))!.Id);
    }

    [Fact]
    public async Task Comments_added_to_a_post_are_listed_and_counted()
    {
        var (_, aliceToken, alice) = await server.SignUpAsync("Alice");
        var (_, _, bob) = await server.SignUpAsync("Bob");
        var channel = await server.PostAsync(aliceToken, "api/channels", new { name = "Новости" });
        var channelId = channel.GetProperty("id").GetGuid();
        await server.PostAsync(aliceToken, $"api/channels/{channelId}/posts", new { content = "Первый пост" });

        Assert.Contains((await bob.GetChannelsAsync())!, c => c.Id == channelId);
        var post = Assert.Single((await bob.GetChannelPostsAsync(channelId))!);
        Assert.NotNull(await bob.AddPostCommentAsync(post.Id, "Отлично"));

        var comment = Assert.Single((await alice.GetPostCommentsAsync(post.Id))!);
        Assert.Equal("Отлично", comment.Content);
        Assert.Equal("Bob", comment.UserName);
        Assert.Equal(1, Assert.Single((await alice.GetChannelPostsAsync(channelId))!).CommentsCount);
        Assert.Null(await bob.AddPostCommentAsync(Guid.NewGuid(), "lost"));
    }
}
