// Stand-in replacing the Garvazo messenger server: the records it keeps in memory, serialized as its API answers.
using System.Text.Json.Serialization;

namespace Garvazo.Server;

public class User
{
    public Guid Id { get; } = Guid.NewGuid();
    public string Username { get; init; } = "";
    public string Email { get; init; } = "";
    public string UsernameTag { get; init; } = "";
    public string? PhoneNumber { get; init; }
    public string? Bio { get; init; }
    public string? AvatarUrl { get; init; }
    public string Status { get; set; } = "offline";
    [JsonIgnore] public string Password { get; set; } = "";
    [JsonIgnore] public bool Verified { get; set; }
}

/// <summary>
/// A 6-digit code mailed to an address; it lasts ten minutes and allows five wrong tries.
/// </summary>
public class PendingCode(string code)
{
    public string Code { get; } = code;
    public DateTime ExpiresAt { get; } = DateTime.UtcNow.AddMinutes(10);
    public int AttemptsLeft { get; set; } = 5;
}

public record Message(Guid Id, Guid ChatId, Guid SenderId, string SenderName, string Content, DateTime CreatedAt);

public class Chat
{
    public Guid Id { get; } = Guid.NewGuid();
    public List<User> Members { get; } = new();
    public List<Message> Messages { get; } = new();

    /// <summary>
    /// A chat is named after its other members, as each member sees it.
    /// </summary>
    public object ViewFor(User viewer) =>
        new { Id, Name = string.Join(", ", Members.Where(m => m != viewer).Select(m => m.Username)) };
}

public record Comment(Guid Id, Guid PostId, Guid UserId, string UserName, string? UserAvatar, string Content, DateTime CreatedAt);

public class Post
{
    public Guid Id { get; } = Guid.NewGuid();
    public Guid ChannelId { get; init; }
    public string ChannelName { get; init; } = "";
    public string Content { get; init; } = "";
    public string ContentType { get; } = "text";
    public string AuthorName { get; init; } = "";
    public DateTime CreatedAt { get; } = DateTime.UtcNow;
    [JsonIgnore] public List<Comment> Comments { get; } = new();
    public int CommentsCount => Comments.Count;
}

public class Channel
{
    public Guid Id { get; } = Guid.NewGuid();
    public string Name { get; init; } = "";
    public string? Description { get; init; }
    public bool IsPublic { get; } = true;
    public Guid CreatedBy { get; init; }
    public string CreatorName { get; init; } = "";
    public DateTime CreatedAt { get; } = DateTime.UtcNow;
    [JsonIgnore] public List<Post> Posts { get; } = new();
}
