namespace Garvazo.Desktop.Models;

/// <summary>
/// Result of an AI request: either Success with Response set, or Error set.
/// </summary>
public class AiResponse
{
    public bool Success { get; set; }
    public string? Response { get; set; }
    public string? Error { get; set; }
}
