/*
 * Carries one comment on a channel post as mapped from JSON, with a local-time label and an avatar
 * initial for display.
 */
using Newtonsoft.Json;

namespace Garvazo.Desktop.Models;

public class PostCommentDto
{
    [JsonProperty("id")]
    public Guid Id { get; set; }

    [JsonProperty("postId")]
    public Guid PostId { get; set; }

    [JsonProperty("userId")]
    public Guid UserId { get; set; }

    [JsonProperty("userName")]
    public string UserName { get; set; }

    [JsonProperty("userAvatar")]
    public string? UserAvatar { get; set; }

    [JsonProperty("content")]
    public string Content { get; set; } = "";

    [JsonProperty("createdAt")]
    public DateTime CreatedAt { get; set; }

    public string DisplayTime
    {
        get
        {
            var local = CreatedAt.ToLocalTime();
            // Unlike ChannelPostDto, this format includes a two-digit year.
            return local.ToString("dd.MM.yy HH:mm");
        }
    }
    /// <summary>
    /// Upper-cases the first character, so "user1" gives "U"; a null or empty name gives "?".
    /// </summary>
    public string Initial => !string.IsNullOrEmpty(UserName) ? UserName[0].ToString().ToUpper() : "?";
}
