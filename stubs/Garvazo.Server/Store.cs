// Stand-in replacing the Garvazo messenger server: accounts, mailed codes, tokens, chats and channels, in memory.
using System.Security.Cryptography;

namespace Garvazo.Server;

public class Store
{
    private readonly object _gate = new();
    private readonly List<User> _users = new();
    private readonly Dictionary<string, User> _tokens = new();
    private readonly List<Chat> _chats = new();
    private readonly List<Channel> _channels = new();

    /// <summary>
    /// Registration codes by e-mail; the code is written to the console in place of a mail.
    /// </summary>
    public Dictionary<string, PendingCode> VerifyCodes { get; } = new(StringComparer.OrdinalIgnoreCase);
    public Dictionary<string, PendingCode> ResetCodes { get; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// An unconfirmed account of the same e-mail is replaced, so a closed verification window is
    /// no dead end.
    /// </summary>
    public (User? user, string message) Register(string? email, string? username, string? usernameTag, string? password, string? phoneNumber)
    {
        if (string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(usernameTag) || string.IsNullOrEmpty(password))
            return (null, "Заполните email, имя, @username и пароль");
        var tag = usernameTag.Trim().TrimStart('@').ToLowerInvariant();
        lock (_gate)
        {
            var existing = FindByEmail(email);
            if (existing?.Verified == true) return (null, "Этот email уже зарегистрирован");
            if (_users.Any(u => u.UsernameTag == tag && u != existing)) return (null, $"@{tag} уже занят");
            if (existing != null) _users.Remove(existing);
            var user = new User { Email = email.Trim(), Username = username.Trim(), UsernameTag = tag, Password = password, PhoneNumber = phoneNumber };
            _users.Add(user);
            IssueCode(VerifyCodes, user.Email);
            return (user, "Код подтверждения отправлен на email");
        }
    }

    public (string? token, string message) Verify(string? email, string? code)
    {
        lock (_gate)
        {
            var user = FindByEmail(email);
            var error = user == null ? "Пользователь не найден" : CheckCode(VerifyCodes, user.Email, code);
            if (error != null) return (null, error);
            user!.Verified = true;
            return (NewToken(user), "Email подтверждён");
        }
    }

    public bool Resend(string? email)
    {
        lock (_gate)
        {
            var user = FindByEmail(email);
            if (user == null || user.Verified) return false;
            IssueCode(VerifyCodes, user.Email);
            return true;
        }
    }

    /// <summary>
    /// The login is an e-mail or a @username, with or without the @.
    /// </summary>
    public (User? user, string? token, string message) Login(string? login, string? password)
    {
        var key = (login ?? "").Trim().ToLowerInvariant();
        lock (_gate)
        {
            var user = _users.FirstOrDefault(u => u.Email.ToLowerInvariant() == key || u.UsernameTag == key.TrimStart('@'));
            if (user == null || user.Password != password) return (null, null, "Неверный логин или пароль");
            if (!user.Verified) return (null, null, "Email не подтверждён");
            return (user, NewToken(user), "Вход выполнен");
        }
    }

    public (bool success, string message) RequestReset(string? email)
    {
        lock (_gate)
        {
            var user = FindByEmail(email);
            if (user == null) return (false, "Пользователь с таким email не найден");
            IssueCode(ResetCodes, user.Email);
            return (true, "Код для сброса пароля отправлен на email");
        }
    }

    public (bool success, string message) ResetPassword(string? email, string? code, string? newPassword)
    {
        if (string.IsNullOrEmpty(newPassword)) return (false, "Введите новый пароль");
        lock (_gate)
        {
            var user = FindByEmail(email);
            var error = user == null ? "Пользователь с таким email не найден" : CheckCode(ResetCodes, user.Email, code);
            if (error != null) return (false, error);
            user!.Password = newPassword;
            return (true, "Пароль изменён");
        }
    }

    /// <summary>
    /// The bearer token of the Authorization header, or the access_token query value that SignalR
    /// sends over WebSockets.
    /// </summary>
    public User? UserFrom(HttpContext context)
    {
        var header = context.Request.Headers.Authorization.ToString();
        var token = header.StartsWith("Bearer ") ? header[7..] : context.Request.Query["access_token"].ToString();
        lock (_gate) return _tokens.GetValueOrDefault(token);
    }

    public List<object> ChatsOf(User user)
    {
        lock (_gate) return _chats.Where(c => c.Members.Contains(user)).Select(c => c.ViewFor(user)).ToList();
    }

    /// <summary>
    /// Opens a private chat with the user named by @username; an existing chat of the two is reused.
    /// </summary>
    public (Chat? chat, User? other, bool created) OpenChat(User user, string? usernameTag)
    {
        var tag = (usernameTag ?? "").Trim().TrimStart('@').ToLowerInvariant();
        lock (_gate)
        {
            var other = _users.FirstOrDefault(u => u.UsernameTag == tag && u.Verified);
            if (other == null || other == user) return (null, null, false);
            var chat = _chats.FirstOrDefault(c => c.Members.Count == 2 && c.Members.Contains(user) && c.Members.Contains(other));
            if (chat != null) return (chat, other, false);
            chat = new Chat();
            chat.Members.AddRange(new[] { user, other });
            _chats.Add(chat);
            return (chat, other, true);
        }
    }

    public bool IsMember(Guid chatId, User user)
    {
        lock (_gate) return _chats.Any(c => c.Id == chatId && c.Members.Contains(user));
    }

    public List<Message>? Messages(Guid chatId, User user)
    {
        lock (_gate) return _chats.FirstOrDefault(c => c.Id == chatId && c.Members.Contains(user))?.Messages.ToList();
    }

    public Message? AddMessage(Guid chatId, User user, string content)
    {
        lock (_gate)
        {
            var chat = _chats.FirstOrDefault(c => c.Id == chatId && c.Members.Contains(user));
            if (chat == null) return null;
            var message = new Message(Guid.NewGuid(), chat.Id, user.Id, user.Username, content, DateTime.UtcNow);
            chat.Messages.Add(message);
            return message;
        }
    }

    public Message? FindMessage(Guid messageId)
    {
        lock (_gate) return _chats.SelectMany(c => c.Messages).FirstOrDefault(m => m.Id == messageId);
    }

    public List<Channel> Channels()
    {
        lock (_gate) return _channels.ToList();
    }

    public Channel CreateChannel(User user, string name, string? description)
    {
        var channel = new Channel { Name = name, Description = description, CreatedBy = user.Id, CreatorName = user.Username };
        lock (_gate) _channels.Add(channel);
        return channel;
    }

    /// <summary>
    /// Confirmed users other than the searcher by name or @username, and channels by name; an
    /// empty query finds nothing.
    /// </summary>
    public object Search(User user, string? query)
    {
        var text = (query ?? "").Trim();
        bool Has(string value, string part) => part.Length > 0 && value.Contains(part, StringComparison.OrdinalIgnoreCase);
        lock (_gate)
            return new
            {
                Users = _users.Where(u => u.Verified && u != user && (Has(u.Username, text) || Has(u.UsernameTag, text.TrimStart('@'))))
                    .Select(u => new { u.Id, Name = u.Username, Username = u.UsernameTag, Type = "user", u.AvatarUrl }).ToList(),
                Channels = _channels.Where(c => Has(c.Name, text)).Select(c => new { c.Id, c.Name, Type = "channel" }).ToList()
            };
    }

    public List<Post>? Posts(Guid channelId)
    {
        lock (_gate) return _channels.FirstOrDefault(c => c.Id == channelId)?.Posts.ToList();
    }

    /// <summary>
    /// Only the channel's owner posts in it.
    /// </summary>
    public Post? AddPost(Guid channelId, User user, string content)
    {
        lock (_gate)
        {
            var channel = _channels.FirstOrDefault(c => c.Id == channelId && c.CreatedBy == user.Id);
            if (channel == null) return null;
            var post = new Post { ChannelId = channel.Id, ChannelName = channel.Name, Content = content, AuthorName = user.Username };
            channel.Posts.Add(post);
            return post;
        }
    }

    public List<Comment>? Comments(Guid postId)
    {
        lock (_gate) return FindPost(postId)?.Comments.ToList();
    }

    public Comment? AddComment(Guid postId, User user, string content)
    {
        lock (_gate)
        {
            var post = FindPost(postId);
            if (post == null) return null;
            var comment = new Comment(Guid.NewGuid(), post.Id, user.Id, user.Username, user.AvatarUrl, content, DateTime.UtcNow);
            post.Comments.Add(comment);
            return comment;
        }
    }

    private Post? FindPost(Guid postId) => _channels.SelectMany(c => c.Posts).FirstOrDefault(p => p.Id == postId);

    private User? FindByEmail(string? email) =>
        _users.FirstOrDefault(u => string.Equals(u.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase));

    private string NewToken(User user)
    {
        var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
        _tokens[token] = user;
        return token;
    }

    private static void IssueCode(Dictionary<string, PendingCode> codes, string email)
    {
        var code = RandomNumberGenerator.GetInt32(1_000_000).ToString("D6");
        codes[email] = new PendingCode(code);
        Console.WriteLine($"Код для {email}: {code}");
    }

    /// <summary>
    /// Null when the code is right, which uses it up; else the message for the user. The fifth
    /// wrong try voids the code.
    /// </summary>
    private static string? CheckCode(Dictionary<string, PendingCode> codes, string email, string? code)
    {
        if (!codes.TryGetValue(email, out var pending) || pending.ExpiresAt < DateTime.UtcNow)
            return "Код истёк или не запрошен, запросите новый";
        if (pending.Code != code?.Trim())
        {
            if (--pending.AttemptsLeft == 0) codes.Remove(email);
            return $"Неверный код. Осталось попыток: {pending.AttemptsLeft}";
        }
        codes.Remove(email);
        return null;
    }
}
