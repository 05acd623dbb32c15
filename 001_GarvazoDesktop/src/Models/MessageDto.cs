using Newtonsoft.Json;

namespace Garvazo.Desktop.Models;

public class MessageDto
{
    [JsonProperty("id")]
    public Guid Id { get; set; }

    [JsonProperty("chatId")]
    public Guid ChatId { get; set; }

    [JsonProperty("senderId")]
    public Guid SenderId { get; set; }

    [JsonProperty("senderName")]
    public string SenderName { get; set; } = "";

    [JsonProperty("content")]
    public string Content { get; set; } = "";

    /// <summary>
    /// UTC, as the server sends it; the message list groups by the local day.
    /// </summary>
    [JsonProperty("createdAt")]
    public DateTime CreatedAt { get; set; }

    public string DisplayTime => CreatedAt.ToLocalTime().ToString("HH:mm");
}
