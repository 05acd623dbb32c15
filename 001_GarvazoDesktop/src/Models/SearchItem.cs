/*
 * One search hit of any kind, with an icon chosen by its Type string and an unread badge.
 */
namespace Garvazo.Desktop.Models;

public class SearchItem
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    public string Username { get; set; } = "";
    public string Type { get; set; } = ""; // user, channel, group, bot
    public string? AvatarUrl { get; set; }
    public int UnreadCount { get; set; }
    
    public string Initial => !string.IsNullOrEmpty(Name) ? Name[0].ToString().ToUpper() : "?";
    
    /// <summary>
    /// Matching is exact and case-sensitive; any other Type gives "?".
    /// </summary>
    public string TypeIcon => Type switch
    {
        "user" => "👤",
        "channel" => "📢",
        "group" => "👥",
        "bot" => "🤖",
        _ => "?"
    };
    
    /// <summary>
    /// Counts above 99 are capped in the label, so 150 shows "99+", while 0 still shows "0";
    /// HasUnread is true only for positive counts.
    /// </summary>
    public string UnreadBadge => UnreadCount > 99 ? "99+" : UnreadCount.ToString();
    public bool HasUnread => UnreadCount > 0;
}
