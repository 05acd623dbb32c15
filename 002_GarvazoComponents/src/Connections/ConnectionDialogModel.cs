/*
 * Mutable form state for a database connection dialog; most text properties start as empty
 * strings, while Name and Instance start null.
 */
using Garvazo.Contracts.Database;

namespace Garvazo.Components.Connections;

public class ConnectionDialogModel
{
    public string Name { get; set; }
    
    public DatabaseType Type { get; set; }
    
    public string Host { get; set; } = string.Empty;
    
    public string Port { get; set; } = string.Empty;
    
    public string Instance { get; set; }
    
    public string Username { get; set; } = string.Empty;
    
    public string Password { get; set; } = string.Empty;
    
    public bool UseWindowsAuth { get; set; }
    
    //this is not ideal, but will do for the interim
    public string ConnectionString { get; set; } = string.Empty;
    
    public bool SaveCredentials { get; set; }
    
    /// <summary>
    /// Nullable, so an unset id stays distinguishable from every real Guid value.
    /// </summary>
    public Guid? EditingConnectionId { get; set; }
}
