using Garvazo.Components.Connections;
using Garvazo.Components.Connections.Services;
using Mythetech.Framework.Infrastructure.MessageBus;
using Microsoft.Extensions.DependencyInjection;
using Mythetech.Framework.Infrastructure.Plugins;
using Mythetech.Framework.Infrastructure.Settings;
using Garvazo.Components.Settings;
using Garvazo.Components.Settings.Domains;
using Garvazo.Components.History;
using Garvazo.Components.Querying;
using Garvazo.Components.ForeignKeys;
using Garvazo.Components.Search;
using Garvazo.Contracts.Database;
using Microsoft.FluentUI.AspNetCore.Components;
using MudBlazor;
using MudBlazor.Services;

namespace Garvazo.Components;

/// <summary>
/// Extension methods for registering Garvazo services.
/// </summary>
public static class RegistrationExtensions
{
    /// <summary>
    /// Registers the Garvazo UI services and the framework pieces they rely on. TConnectionService is
    /// bound as the single IConnectionService for the whole app.
    /// </summary>
    public static IServiceCollection AddGarvazoComponents<TConnectionService>(
        this IServiceCollection services)
        where TConnectionService : class, IConnectionService
    {
        // Add MudBlazor services
        services.AddMudServices(config =>
        {
            config.SnackbarConfiguration.PositionClass = Defaults.Classes.Position.TopRight;
            config.SnackbarConfiguration.PreventDuplicates = true;
            config.SnackbarConfiguration.NewestOnTop = true;
            config.SnackbarConfiguration.ShowCloseIcon = true;
            config.SnackbarConfiguration.MaximumOpacity = 80;
            config.SnackbarConfiguration.VisibleStateDuration = 3000;
            config.SnackbarConfiguration.HideTransitionDuration = 200;
            config.SnackbarConfiguration.ShowTransitionDuration = 100;
            // Popovers keep their placement and are never flipped to the opposite side when they
            // would overflow.
            config.PopoverOptions.OverflowBehavior = OverflowBehavior.FlipNever;
        });

        // Core state
        services.AddSingleton<GlobalAppState>();
        // State holders are singletons so every component and page sees the same connections,
        // queries and history.
        services.AddSingleton<ConnectionState>();
        services.AddSingleton<QueryState>();
        services.AddSingleton<IQuerySaveService, QuerySaveService>();

        // History state
        services.AddSingleton<HistoryState>();

        // Framework services
        services.AddSettingsFramework();
        // Settings types are discovered in both the Garvazo assembly and the framework assembly, so
        // settings defined in either show up.
        services.RegisterSettingsFromAssemblies(
            typeof(ConnectionSettings).Assembly,                         // Garvazo settings
            typeof(PluginSettings).Assembly                              // Framework settings
        );
        services.AddPluginFramework();
        services.AddSingleton<SettingsState>();

        // Connection services
        services.AddSingleton<IConnectionService, TConnectionService>();
        // The health monitor is a singleton because it is started once from App and keeps running
        // for the app's lifetime.
        services.AddSingleton<IConnectionHealthMonitor, ConnectionHealthMonitor>();

        // Database services
        services.AddScoped<IDatabaseProviderFactory, DatabaseProviderFactory>();

        // Foreign key services
        services.AddScoped<IForeignKeyService, ForeignKeyService>();

        // Search service (transient to avoid circular DI with handler resolution)
        services.AddTransient<SearchService>();

        // SQL completion service
        services.AddSingleton<SqlCompletionService>();

        // Fluent UI is registered alongside MudBlazor because the main page mixes components from
        // both libraries.
        services.AddFluentUIComponents();

        return services;
    }
}
