using Mythetech.Framework.Infrastructure.Settings;

namespace Garvazo.Components.Settings.Domains;

/// <summary>
/// Settings of the connections.
/// </summary>
public class ConnectionSettings : SettingsBase
{
}
