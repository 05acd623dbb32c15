namespace Garvazo.Desktop.Models;

/// <summary>
/// Avatar crops to a 300x300 PNG; Background edits the chat background picture.
/// </summary>
public enum ImageEditorMode
{
    Avatar,
    Background
}
