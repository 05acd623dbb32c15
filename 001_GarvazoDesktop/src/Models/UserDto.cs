using Newtonsoft.Json;

namespace Garvazo.Desktop.Models;

public class UserDto
{
    [JsonProperty("id")]
    public Guid Id { get; set; }

    [JsonProperty("username")]
    public string? Username { get; set; }

    [JsonProperty("email")]
    public string? Email { get; set; }

    [JsonProperty("phoneNumber")]
    public string? PhoneNumber { get; set; }

    [JsonProperty("bio")]
    public string? Bio { get; set; }

    /// <summary>
    /// "online", "away" or "offline", as AvatarHelper.GetStatusText reads it.
    /// </summary>
    [JsonProperty("status")]
    public string? Status { get; set; }

    /// <summary>
    /// A "data:image/...;base64," URL, decoded by AvatarHelper.LoadFromBase64.
    /// </summary>
    [JsonProperty("avatarUrl")]
    public string? AvatarUrl { get; set; }
}
