using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using System.Security.Cryptography;

namespace Garvazo.Desktop.Services;

// Локальное хранилище данных (черновики, кэш)
public class StorageService
{
    private readonly string _appDataPath;
    private readonly string _draftsPath;
    private readonly string _cachePath;
    private readonly string _settingsPath;

    public StorageService()
    {
        _appDataPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Garvazo");
        _draftsPath = Path.Combine(_appDataPath, "Drafts");
        _cachePath = Path.Combine(_appDataPath, "Cache");
        _settingsPath = Path.Combine(_appDataPath, "Settings");

        EnsureDirectories();
    }

    private void EnsureDirectories()
    {
        Directory.CreateDirectory(_draftsPath);
        Directory.CreateDirectory(_cachePath);
        Directory.CreateDirectory(_settingsPath);
    }

    // Черновики
    public void SaveDraft(Guid chatId, string content)
    {
        try
        {
            // Each chat has one draft file named after its id, so saving overwrites the previous
            // draft.
            var path = Path.Combine(_draftsPath, $"{chatId}.txt");
            // An empty or whitespace-only draft deletes the file instead of storing blanks.
            if (string.IsNullOrWhiteSpace(content))
            {
                if (File.Exists(path)) File.Delete(path);
            }
            else
            {
                File.WriteAllText(path, content);
            }
        }
        catch { }
    }

    public string? LoadDraft(Guid chatId)
    {
        try
        {
            var path = Path.Combine(_draftsPath, $"{chatId}.txt");
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }
        catch { return null; }
    }

    public void DeleteDraft(Guid chatId)
    {
        try
        {
            var path = Path.Combine(_draftsPath, $"{chatId}.txt");
            if (File.Exists(path)) File.Delete(path);
        }
        catch { }
    }

    // Кэширование изображений
    public async Task<BitmapImage?> GetCachedImageAsync(string url)
    {
        try
        {
            // The file name comes from the URL hash, so the same URL always maps to the same cache
            // file.
            var hash = ComputeHash(url);
            // The .png extension is only a name; the bytes are stored as given, whatever their
            // format.
            var cachedPath = Path.Combine(_cachePath, $"{hash}.png");

            if (!File.Exists(cachedPath))
                return null;

            // Decoding runs off the caller's thread; the frozen bitmap can then be used from any
            // thread.
            return await Task.Run(() => LoadImageFromBytes(File.ReadAllBytes(cachedPath)));
        }
        catch { return null; }
    }

    public async Task SaveImageToCacheAsync(string url, byte[] imageData)
    {
        try
        {
            var hash = ComputeHash(url);
            var path = Path.Combine(_cachePath, $"{hash}.png");
            await File.WriteAllBytesAsync(path, imageData);
        }
        catch { }
    }

    public void ClearImageCache()
    {
        try
        {
            var files = Directory.GetFiles(_cachePath, "*.png");
            foreach (var file in files)
                File.Delete(file);
        }
        catch { }
    }

    public long GetCacheSize()
    {
        try
        {
            var files = Directory.GetFiles(_cachePath, "*.png");
            long total = 0;
            foreach (var file in files)
                total += new FileInfo(file).Length;
            return total;
        }
        catch { return 0; }
    }

    // Настройки
    public void SaveSetting<T>(string key, T value)
    {
        try
        {
            var path = Path.Combine(_settingsPath, $"{key}.json");
            var json = JsonSerializer.Serialize(value);
            File.WriteAllText(path, json);
        }
        catch { }
    }

    public T? LoadSetting<T>(string key, T? defaultValue = default)
    {
        try
        {
            var path = Path.Combine(_settingsPath, $"{key}.json");
            // A missing file returns the supplied default, but a file holding JSON null
            // deserializes to null.
            if (!File.Exists(path)) return defaultValue;

            var json = File.ReadAllText(path);
            return JsonSerializer.Deserialize<T>(json);
        }
        catch { return defaultValue; }
    }

    // Кэширование истории ИИ
    public void SaveAiHistory(Guid userId, List<object> history)
    {
        try
        {
            // AI history sits in the app data root, outside Drafts and Cache, so ClearImageCache
            // never deletes it.
            var path = Path.Combine(_appDataPath, $"ai_history_{userId}.json");
            var json = JsonSerializer.Serialize(history);
            File.WriteAllText(path, json);
        }
        catch { }
    }

    public List<object>? LoadAiHistory(Guid userId)
    {
        try
        {
            var path = Path.Combine(_appDataPath, $"ai_history_{userId}.json");
            if (!File.Exists(path)) return null;

            var json = File.ReadAllText(path);
            // Items come back as JsonElement values, not their original types.
            return JsonSerializer.Deserialize<List<object>>(json);
        }
        catch { return null; }
    }

    // Вспомогательные
    private static string ComputeHash(string input)
    {
        // MD5 serves only to make a short, file-safe name; it is not a security measure.
        var bytes = MD5.HashData(Encoding.UTF8.GetBytes(input));
        // Sixteen hash bytes give a 32-character lowercase hex name.
        return Convert.ToHexString(bytes).ToLower();
    }

    private static BitmapImage LoadImageFromBytes(byte[] bytes)
    {
        var bitmap = new BitmapImage();
        using var stream = new MemoryStream(bytes);
        bitmap.BeginInit();
        bitmap.StreamSource = stream;
        // OnLoad reads the whole stream during EndInit, so disposing the MemoryStream afterwards
        // is allowed.
        bitmap.CacheOption = BitmapCacheOption.OnLoad;
        // Only the width is set, so height scales with the aspect ratio.
        bitmap.DecodePixelWidth = 300; // Оптимизация памяти
        bitmap.EndInit();
        // Freezing makes the bitmap usable on the UI thread after it was built inside Task.Run.
        bitmap.Freeze();
        return bitmap;
    }
}
