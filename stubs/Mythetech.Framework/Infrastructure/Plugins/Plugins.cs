// Stand-in for the maker's Mythetech.Framework: plugin loading, state and registration.
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.JSInterop;
using Mythetech.Framework.Infrastructure.Files;
using Mythetech.Framework.Infrastructure.Settings;

namespace Mythetech.Framework.Infrastructure.Plugins;

/// <summary>
/// The plugin framework's settings: ids of the enabled plugins.
/// </summary>
public class PluginSettings : SettingsBase
{
    public List<string> EnabledPlugins { get; set; } = [];
}

/// <summary>
/// Describes a plugin. A plugin assembly carries it as a public, non-abstract subclass with a
/// parameterless constructor.
/// </summary>
public class PluginManifest
{
    public string Id { get; set; } = "";

    public string Name { get; set; } = "";

    public string Version { get; set; } = "";

    public string Description { get; set; } = "";

    /// <summary>
    /// Stylesheets (.css) and scripts (.js) relative to the plugin's <c>_content/{AssemblyName}/</c> folder.
    /// </summary>
    public string[] Assets { get; set; } = [];
}

/// <summary>
/// A loaded plugin assembly and its manifest.
/// </summary>
public class PluginInfo(Assembly assembly, PluginManifest? manifest)
{
    public Assembly Assembly { get; } = assembly;

    public PluginManifest? Manifest { get; } = manifest;

    public bool IsEnabled { get; internal set; }
}

/// <summary>
/// Loads plugin assemblies from files.
/// </summary>
public class PluginLoader
{
    /// <summary>
    /// Loads the assembly at <paramref name="path"/>; null when it is not an assembly or carries no manifest.
    /// </summary>
    public PluginInfo? LoadPlugin(string path)
    {
        try
        {
            var assembly = Assembly.LoadFrom(Path.GetFullPath(path));
            var manifestType = assembly.GetExportedTypes().FirstOrDefault(t =>
                !t.IsAbstract && t.IsSubclassOf(typeof(PluginManifest)) && t.GetConstructor(Type.EmptyTypes) is not null);
            return manifestType is null ? null : new PluginInfo(assembly, (PluginManifest)Activator.CreateInstance(manifestType)!);
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine($"{path} is not a plugin: {ex.Message}");
            return null;
        }
    }
}

/// <summary>
/// The registered plugins and which of them are enabled; enabled ids are saved in <see cref="PluginSettings"/>.
/// </summary>
public class PluginState(ISettingsProvider settingsProvider)
{
    private readonly List<PluginInfo> _plugins = [];
    private bool _pluginsActive = true;

    public event EventHandler? StateChanged;

    /// <summary>
    /// When false no plugin counts as enabled.
    /// </summary>
    public bool PluginsActive
    {
        get => _pluginsActive;
        set
        {
            if (_pluginsActive == value) return;
            _pluginsActive = value;
            StateChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public IEnumerable<PluginInfo> Plugins
    {
        get { lock (_plugins) return _plugins.ToArray(); }
    }

    public IEnumerable<PluginInfo> EnabledPlugins => PluginsActive ? Plugins.Where(p => p.IsEnabled) : [];

    public string? PluginDirectory => Path.Combine(SettingsProvider.AppDataFolder, "plugins");

    /// <summary>
    /// Adds the plugin, replacing one with the same id, and enables it. Its file is kept in the
    /// plugins folder, to be loaded again at the next start; the copy is moved into place, so a
    /// file already loaded from there is replaced, not overwritten.
    /// </summary>
    public async Task RegisterPluginAsync(PluginInfo plugin)
    {
        var kept = Path.Combine(PluginDirectory!, Path.GetFileName(plugin.Assembly.Location));
        Directory.CreateDirectory(PluginDirectory!);
        File.Copy(plugin.Assembly.Location, kept + ".tmp", true);
        File.Move(kept + ".tmp", kept, true);

        lock (_plugins)
        {
            _plugins.RemoveAll(p => p.Manifest is not null && p.Manifest.Id == plugin.Manifest?.Id);
            _plugins.Add(plugin);
        }

        await SetEnabledAsync(plugin, true);
    }

    /// <summary>
    /// Adds each plugin kept in the plugins folder, enabled when its id is saved as enabled.
    /// </summary>
    internal void LoadPluginFolder(PluginLoader loader)
    {
        var enabled = settingsProvider.GetSettings<PluginSettings>().EnabledPlugins;
        var found = Directory.Exists(PluginDirectory) ? Directory.GetFiles(PluginDirectory, "*.dll") : [];
        foreach (var plugin in found.Select(loader.LoadPlugin).OfType<PluginInfo>())
        {
            plugin.IsEnabled = enabled.Contains(plugin.Manifest!.Id);
            lock (_plugins) _plugins.Add(plugin);
        }
    }

    public Task EnablePluginAsync(string pluginId) => SetEnabledAsync(Find(pluginId), true);

    public Task DisablePluginAsync(string pluginId) => SetEnabledAsync(Find(pluginId), false);

    private PluginInfo? Find(string pluginId) => Plugins.FirstOrDefault(p => p.Manifest?.Id == pluginId);

    private async Task SetEnabledAsync(PluginInfo? plugin, bool enabled)
    {
        if (plugin is null) return;

        plugin.IsEnabled = enabled;
        if (plugin.Manifest is { } manifest)
        {
            var settings = settingsProvider.GetSettings<PluginSettings>();
            settings.EnabledPlugins.Remove(manifest.Id);
            if (enabled) settings.EnabledPlugins.Add(manifest.Id);
            await settingsProvider.SaveSettingsAsync(settings);
        }

        StateChanged?.Invoke(this, EventArgs.Empty);
    }
}

/// <summary>
/// Adds a plugin's static assets to the page.
/// </summary>
public interface IPluginAssetLoader
{
    Task LoadPluginAssetsAsync(PluginInfo plugin);
}

/// <summary>
/// Adds each asset the manifest lists, from <c>_content/{AssemblyName}/</c>, once per page.
/// </summary>
public class PluginAssetLoader(IJSRuntime js) : IPluginAssetLoader
{
    private readonly HashSet<string> _loaded = [];

    public async Task LoadPluginAssetsAsync(PluginInfo plugin)
    {
        var urls = (plugin.Manifest?.Assets ?? [])
            .Select(asset => $"_content/{plugin.Assembly.GetName().Name}/{asset.TrimStart('/')}")
            .Where(_loaded.Add)
            .ToList();
        if (urls.Count == 0) return;

        await using var module = await js.InvokeAsync<IJSObjectReference>("import", "./_content/Mythetech.Framework/plugin-assets.js");
        foreach (var url in urls)
        {
            await module.InvokeVoidAsync("addAsset", url);
        }
    }
}

/// <summary>
/// Registers the plugin framework and the host file services it uses.
/// </summary>
public static class PluginRegistrationExtensions
{
    /// <summary>
    /// Registers <see cref="PluginState"/>, <see cref="PluginLoader"/>, <see cref="IPluginAssetLoader"/>
    /// and <see cref="IFileOpenService"/> (scoped, they talk to the page) and <see cref="IShowFileService"/>.
    /// </summary>
    public static IServiceCollection AddPluginFramework(this IServiceCollection services)
    {
        services.TryAddSingleton<PluginState>();
        services.TryAddSingleton<PluginLoader>();
        services.TryAddScoped<IPluginAssetLoader, PluginAssetLoader>();
        services.TryAddScoped<IFileOpenService, PathDialogFileOpenService>();
        services.TryAddSingleton<IShowFileService, LoggingShowFileService>();
        return services;
    }
}
