/*
 * Carries one channel post as received in JSON. Newtonsoft maps each camelCase key onto a
 * property, and read-only values derived from those fields are added for binding.
 */
using Newtonsoft.Json;

namespace Garvazo.Desktop.Models;

public class ChannelPostDto
{
    [JsonProperty("id")]
    public Guid Id { get; set; }

    [JsonProperty("channelId")]
    public Guid ChannelId { get; set; }

    [JsonProperty("channelName")]
    public string ChannelName { get; set; } = null!;

    [JsonProperty("channelAvatar")]
    public string? ChannelAvatar { get; set; }

    [JsonProperty("content")]
    public string Content { get; set; } = null!;

    [JsonProperty("contentType")]
    public string ContentType { get; set; } = null!;

    /// <summary>
    /// A view count of zero or below makes ViewsText an empty string, so the eye label disappears.
    /// </summary>
    [JsonProperty("views")]
    public int Views { get; set; }

    [JsonProperty("repostCount")]
    public int RepostCount { get; set; }

    [JsonProperty("attachments")]
    public List<AttachmentDto> Attachments { get; set; } = new();

    [JsonProperty("reactions")]
    public List<MessageReactionDto> Reactions { get; set; } = new();

    [JsonProperty("authorName")]
    public string AuthorName { get; set; } = null!;

    [JsonProperty("isPinned")]
    public bool IsPinned { get; set; }

    /// <summary>
    /// ToLocalTime treats an Unspecified-kind value as UTC and leaves a Local-kind value unchanged,
    /// which decides the clock time DisplayTime shows.
    /// </summary>
    [JsonProperty("createdAt")]
    public DateTime CreatedAt { get; set; }

    // Для отображения
    public string ViewsText => Views > 0 ? $"👁 {Views}" : "";
    /// <summary>
    /// Formats CreatedAt in local time, as PostCommentDto does. A post at 5 March 14:07 local time
    /// shows as "05.03 14:07", with no year.
    /// </summary>
    public string DisplayTime => CreatedAt.ToLocalTime().ToString("dd.MM HH:mm");
    /// <summary>
    /// True once Attachments holds at least one item; the list starts empty, so a post without an
    /// attachments key reports false.
    /// </summary>
    public bool HasAttachments => Attachments.Count > 0;

    [JsonProperty("commentsCount")]
    public int CommentsCount { get; set; }
}
