using Mythetech.Framework.Infrastructure.Settings;

namespace Garvazo.Components.Settings.Domains;

/// <summary>
/// How the schema browser shows a database.
/// </summary>
public class BrowserSettings : SettingsBase
{
    /// <summary>
    /// Shows tables of the provider's system schemas (e.g. pg_catalog) too.
    /// </summary>
    public bool ShowSystemTables { get; set; }
}
