// Stand-in replacing the Garvazo messenger server: the real-time hub that the desktop client's SignalRService talks to.
using Microsoft.AspNetCore.SignalR;

namespace Garvazo.Server;

/// <summary>
/// Each connection sits in its user's group, for new chats and delivery receipts, and in the
/// group of every chat it joined, for messages and typing.
/// </summary>
public class ChatHub(Store store) : Hub
{
    public static string UserGroup(Guid userId) => $"user:{userId}";

    private User Me => (User)Context.Items[nameof(User)]!;

    public override async Task OnConnectedAsync()
    {
        Context.Items[nameof(User)] = store.UserFrom(Context.GetHttpContext()!);
        await Groups.AddToGroupAsync(Context.ConnectionId, UserGroup(Me.Id));
        await UpdateStatus("online");
    }

    public override Task OnDisconnectedAsync(Exception? exception) => UpdateStatus("offline");

    public async Task JoinChat(string chatId)
    {
        if (Guid.TryParse(chatId, out var id) && store.IsMember(id, Me))
            await Groups.AddToGroupAsync(Context.ConnectionId, id.ToString());
    }

    public Task LeaveChat(string chatId) => Groups.RemoveFromGroupAsync(Context.ConnectionId, chatId);

    public Task SendTypingStatus(string chatId, bool isTyping) =>
        Clients.OthersInGroup(chatId).SendAsync("TypingStatus", chatId, Me.Username, isTyping);

    public Task UpdateStatus(string status)
    {
        Me.Status = status;
        return Clients.Others.SendAsync("UserStatusChanged", Me.Id.ToString(), status);
    }

    public Task MarkMessageDelivered(string messageId) => TellSender("MessageDelivered", messageId);

    public Task MarkMessageRead(string messageId) => TellSender("MessageRead", messageId);

    private Task TellSender(string method, string messageId)
    {
        var message = Guid.TryParse(messageId, out var id) ? store.FindMessage(id) : null;
        return message == null ? Task.CompletedTask : Clients.Group(UserGroup(message.SenderId)).SendAsync(method, messageId);
    }
}
