using Garvazo.Desktop.Models;
using Garvazo.Desktop.Services;
using Xunit;

namespace Garvazo.Desktop.Tests;

public class StorageTests : IDisposable
{
    private readonly string _home = Directory.CreateTempSubdirectory("garvazo-").FullName;

    /// <summary>
    /// StorageService keeps its files under LocalApplicationData, which is $XDG_DATA_HOME here.
    /// </summary>
    public StorageTests() => Environment.SetEnvironmentVariable("XDG_DATA_HOME", _home);

    public void Dispose() => Directory.Delete(_home, true);

    [Fact]
    public void A_draft_outlives_the_instance_until_it_is_deleted()
    {
        var chatId = Guid.NewGuid();
        new StorageService().SaveDraft(chatId, "не отправлено");

        var storage = new StorageService();
        Assert.Equal("не отправлено", storage.LoadDraft(chatId));
        storage.DeleteDraft(chatId);
        Assert.Null(new StorageService().LoadDraft(chatId));
        Assert.True(Directory.Exists(Path.Combine(_home, "Garvazo", "Drafts")));
    }

    [Fact]
    public void The_chat_background_setting_outlives_the_instance()
    {
        var settings = new CustomSettings();
        settings.ChatBackground.Type = "image";
        settings.ChatBackground.ImagePath = "data:image/png;base64,AAAA";
        new StorageService().SaveSetting("CustomSettings", settings);

        var loaded = new StorageService().LoadSetting<CustomSettings>("CustomSettings");

        Assert.Equal("image", loaded!.ChatBackground.Type);
        Assert.Equal("data:image/png;base64,AAAA", loaded.ChatBackground.ImagePath);
        Assert.Equal("#0E1621", loaded.ChatBackground.Color);
    }
}
