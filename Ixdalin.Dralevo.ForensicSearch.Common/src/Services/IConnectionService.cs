using System.Collections.ObjectModel;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Services;

/// <summary>Service that manages access to connections</summary>
/// <typeparam name="TConnection">Connection type to manage</typeparam>
public interface IConnectionService<TConnection>
    where TConnection : class
{
    /// <summary>Currently managed connections</summary>
    ReadOnlyDictionary<Guid, TConnection> Connections { get; }

    /// <summary>Connects to all managed connections</summary>
    void Connect();

    /// <summary>Reconnects on all managed connections</summary>
    void Reconnect();
}
