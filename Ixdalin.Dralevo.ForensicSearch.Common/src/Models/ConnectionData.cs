using System.Collections.ObjectModel;
using Ixdalin.Dralevo.Common.Exceptions;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Models;

/// <summary>
/// This class represents a view on connections and their connectivity states.
/// </summary>
public class ConnectionData
{
    /// <summary>
    /// Keyed by connection id. Names may repeat here, but ConnectionsStatus then throws because it
    /// keys by name.
    /// </summary>
    private readonly Dictionary<Guid, ConnectionInfo> statuses = [];

    /// <summary>
    /// Returns connections.
    /// </summary>
    public ReadOnlyDictionary<string, bool> ConnectionsStatus =>
        new(statuses.Values.ToDictionary(s => s.Name, s => s.IsConnected));

    /// <summary>
    /// Returns IDs of connected connections.
    /// </summary>
    // ReSharper disable once CommentTypo
    // ReSharper disable once PossiblyImpureMethodCallOnReadonlyVariable
    public IEnumerable<Guid> ConnectedConnections =>
        statuses.Where(s => s.Value.IsConnected).Select(s => s.Key);

    /// <summary>
    /// Returns connected connections count.
    /// </summary>
    // ReSharper disable once CommentTypo
    // ReSharper disable once PossiblyImpureMethodCallOnReadonlyVariable
    public int ConnectedConnectionsCount => statuses.Values.Count(s => s.IsConnected);

    /// <summary>
    /// Returns all connections count.
    /// </summary>
    public int AllConnectionsCount => statuses.Count;

    /// <summary>
    /// Adds connections.
    /// </summary>
    /// <param name="connections">Connections to add.</param>
    public void AddConnections(IReadOnlyCollection<(Guid id, string name)> connections)
    {
        ArgumentNullHelper.ThrowIfNull(connections);

        foreach (var (id, name) in connections)
        {
            // Throws on an id already present, and ids added earlier in the loop stay. New entries
            // start disconnected.
            statuses.Add(id, new ConnectionInfo(name));
        }
    }

    /// <summary>
    /// Updates a connection status.
    /// </summary>
    /// <param name="connectionId">Connection ID.</param>
    /// <param name="isConnected">Is connected?.</param>
    public void UpdateConnectionStatus(Guid connectionId, bool isConnected)
    {
        // Unknown ids are ignored rather than added.
        if (statuses.TryGetValue(connectionId, out _))
        {
            // The stored ConnectionInfo is changed in place, so no reinsert is needed.
            statuses[connectionId].IsConnected = isConnected;
        }
    }
}
