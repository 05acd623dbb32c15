using System;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;

namespace Garvazo.Desktop.Helpers;

public static class AvatarHelper
{
    public static string GetStatusText(string? status) => status switch
    {
        "online" => "в сети",
        "away" => "отошёл",
        _ => "не в сети"
    };

    /// <summary>
    /// First letters of the first two words, upper-cased: "Anna Petrova" gives "AP"; an empty
    /// name gives "?".
    /// </summary>
    public static string GetInitials(string? name)
    {
        var words = (name ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
        return words.Length == 0 ? "?" : string.Concat(words.Take(2).Select(w => char.ToUpper(w[0])));
    }

    /// <summary>
    /// Decodes a "data:image/...;base64," URL (or bare Base64); null when empty or undecodable.
    /// The bitmap is frozen, so it can be used from any thread.
    /// </summary>
    public static BitmapSource? LoadFromBase64(string? dataUrl)
    {
        if (string.IsNullOrEmpty(dataUrl)) return null;
        try
        {
            var bytes = Convert.FromBase64String(dataUrl[(dataUrl.IndexOf(',') + 1)..]);
            var bitmap = new BitmapImage();
            using var stream = new MemoryStream(bytes);
            bitmap.BeginInit();
            bitmap.StreamSource = stream;
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.EndInit();
            bitmap.Freeze();
            return bitmap;
        }
        catch
        {
            return null;
        }
    }
}
