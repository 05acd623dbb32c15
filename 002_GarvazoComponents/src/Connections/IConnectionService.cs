using Garvazo.Contracts.Connections;

namespace Garvazo.Components.Connections;

/// <summary>
/// Keeps the user's connections between runs; the host program supplies it.
/// </summary>
public interface IConnectionService
{
    Task<List<ConnectionModel>> LoadConnectionsAsync();

    Task SaveConnectionsAsync(IEnumerable<ConnectionModel> connections);
}
