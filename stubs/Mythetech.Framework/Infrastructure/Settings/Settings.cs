// Stand-in for the maker's Mythetech.Framework: settings kept as JSON in the user's application-data folder.
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Mythetech.Framework.Infrastructure.Initialization;

namespace Mythetech.Framework.Infrastructure.Settings;

/// <summary>
/// Base of every settings type; each concrete type is stored under its type name.
/// </summary>
public abstract class SettingsBase
{
}

/// <summary>
/// Hands out the one instance of each settings type and saves it.
/// </summary>
public interface ISettingsProvider
{
    T GetSettings<T>() where T : SettingsBase;

    Task SaveSettingsAsync(SettingsBase settings);
}

/// <summary>
/// Reads settings.json once and writes the whole file on every save.
/// </summary>
public class SettingsProvider : ISettingsProvider
{
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };
    private readonly Dictionary<Type, SettingsBase> _settings = new();
    private readonly SemaphoreSlim _writeLock = new(1, 1);
    private JsonObject? _file;

    /// <summary>
    /// The application's folder in the user's application-data folder, read from the environment on each call.
    /// </summary>
    public static string AppDataFolder =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), "Garvazo");

    public static string SettingsFilePath => Path.Combine(AppDataFolder, "settings.json");

    public T GetSettings<T>() where T : SettingsBase => (T)GetSettings(typeof(T));

    public SettingsBase GetSettings(Type type)
    {
        lock (_settings)
        {
            if (_settings.TryGetValue(type, out var cached))
            {
                return cached;
            }

            var node = Load()[type.Name];
            var settings = (node?.Deserialize(type, JsonOptions) ?? Activator.CreateInstance(type))!;
            return _settings[type] = (SettingsBase)settings;
        }
    }

    public async Task SaveSettingsAsync(SettingsBase settings)
    {
        string text;
        lock (_settings)
        {
            _settings[settings.GetType()] = settings;
            var file = Load();
            file[settings.GetType().Name] = JsonSerializer.SerializeToNode(settings, settings.GetType(), JsonOptions);
            text = file.ToJsonString(JsonOptions);
        }

        await _writeLock.WaitAsync();
        try
        {
            var path = SettingsFilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            await File.WriteAllTextAsync(path + ".tmp", text);
            File.Move(path + ".tmp", path, true);
        }
        finally
        {
            _writeLock.Release();
        }
    }

    /// <summary>
    /// Reads the file on the first call only; a missing or unreadable file gives empty settings.
    /// </summary>
    internal JsonObject Load()
    {
        lock (_settings)
        {
            if (_file is not null)
            {
                return _file;
            }

            try
            {
                _file = File.Exists(SettingsFilePath) ? JsonNode.Parse(File.ReadAllText(SettingsFilePath)) as JsonObject : null;
            }
            catch (JsonException ex)
            {
                Console.Error.WriteLine($"Settings file {SettingsFilePath} is not valid JSON: {ex.Message}");
            }

            return _file ??= new JsonObject();
        }
    }
}

/// <summary>
/// Registers the settings framework and settings types.
/// </summary>
public static class SettingsRegistrationExtensions
{
    /// <summary>
    /// Registers <see cref="ISettingsProvider"/> and the <see cref="IAsyncInitializationHost"/> that loads it.
    /// </summary>
    public static IServiceCollection AddSettingsFramework(this IServiceCollection services)
    {
        services.TryAddSingleton<SettingsProvider>();
        services.TryAddSingleton<ISettingsProvider>(sp => sp.GetRequiredService<SettingsProvider>());
        services.TryAddSingleton<IAsyncInitializationHost, AsyncInitializationHost>();
        return services;
    }

    /// <summary>
    /// Registers every concrete <see cref="SettingsBase"/> type in <paramref name="assemblies"/> as a
    /// singleton obtained from the settings provider.
    /// </summary>
    public static IServiceCollection RegisterSettingsFromAssemblies(this IServiceCollection services, params Assembly[] assemblies)
    {
        var types = assemblies.Distinct().SelectMany(a => a.GetTypes())
            .Where(t => t is { IsClass: true, IsAbstract: false, IsGenericTypeDefinition: false } && t.IsSubclassOf(typeof(SettingsBase)));

        foreach (var type in types)
        {
            services.TryAddSingleton(type, sp => sp.GetRequiredService<SettingsProvider>().GetSettings(type));
        }

        return services;
    }
}
