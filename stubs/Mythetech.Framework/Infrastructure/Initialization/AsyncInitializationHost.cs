// Stand-in for the maker's Mythetech.Framework: one-time start-up work of the framework.
using Mythetech.Framework.Infrastructure.Plugins;
using Mythetech.Framework.Infrastructure.Settings;

namespace Mythetech.Framework.Infrastructure.Initialization;

/// <summary>
/// Runs the framework's start-up work; calls after the first return at once.
/// </summary>
public interface IAsyncInitializationHost
{
    Task InitializeAsync();
}

/// <summary>
/// Loads the settings file and, once, the plugins kept in the plugins folder.
/// </summary>
public class AsyncInitializationHost(SettingsProvider settings, PluginState plugins, PluginLoader loader) : IAsyncInitializationHost
{
    private readonly Lazy<Task> _pluginsLoaded = new(() => Task.Run(() => plugins.LoadPluginFolder(loader)));

    /// <summary>
    /// Yields first, as the host's own start-up does, so the page renders its dialog host before
    /// the caller goes on.
    /// </summary>
    public async Task InitializeAsync()
    {
        await Task.Yield();
        settings.Load();
        await _pluginsLoaded.Value;
    }
}
