/*
 * Holds the user's chat appearance choices (background, bubble colours and corner radius, font
 * size) as a JSON-mapped object tree whose initializers supply the defaults.
 */
using Newtonsoft.Json;

namespace Garvazo.Desktop.Models;

public class CustomSettings
{
    /// <summary>
    /// Nested objects are created up front, so when the JSON omits a section Newtonsoft leaves
    /// these defaults in place.
    /// </summary>
    [JsonProperty("chatBackground")]
    public ChatBackgroundSettings ChatBackground { get; set; } = new();
    
    [JsonProperty("bubbles")]
    public BubbleSettings Bubbles { get; set; } = new();
    
    [JsonProperty("fontSize")]
    public int FontSize { get; set; } = 14;
}

public class ChatBackgroundSettings
{
    [JsonProperty("type")]
    public string Type { get; set; } = "color"; // "color" или "image"
    
    [JsonProperty("color")]
    public string Color { get; set; } = "#0E1621";
    
    [JsonProperty("imagePath")]
    public string? ImagePath { get; set; }
    
    /// <summary>
    /// Defaults to 1.0, fully opaque; no range is enforced here.
    /// </summary>
    [JsonProperty("opacity")]
    public double Opacity { get; set; } = 1.0;
}

public class BubbleSettings
{
    [JsonProperty("ownColor")]
    public string OwnColor { get; set; } = "#2B5278";
    
    [JsonProperty("otherColor")]
    public string OtherColor { get; set; } = "#242F3D";
    
    [JsonProperty("cornerRadius")]
    public int CornerRadius { get; set; } = 12;
}
