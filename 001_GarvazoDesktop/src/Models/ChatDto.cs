using Newtonsoft.Json;

namespace Garvazo.Desktop.Models;

public class ChatDto
{
    [JsonProperty("id")]
    public Guid Id { get; set; }

    /// <summary>
    /// The server names a private chat after the other member.
    /// </summary>
    [JsonProperty("name")]
    public string Name { get; set; } = "";
}
