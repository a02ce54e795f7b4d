using Ixdalin.Dralevo.ForensicSearch.Common.Models;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Services;

/// <inheritdoc cref="IDatabaseConnection" />
public interface IStorageDatabaseConnection : IDatabaseConnection
{
    /// <summary>Saves a value to the database</summary>
    /// <param name="key">Key to save under</param>
    /// <param name="requestingUser">User requesting this action</param>
    /// <param name="access">Access level for the entity that the user can see and use</param>
    /// <param name="value">Value to save</param>
    /// <param name="version">Version of entity to save</param>
    /// <returns>Retrieved value at the key</returns>
    Task<string> SaveAsync(StorageKey key, string requestingUser, Access access, string value, Version version);

    /// <summary>Loads a value from the database</summary>
    /// <param name="key">Key to load from</param>
    /// <param name="requestingUser">User requesting this action</param>
    /// <returns>Retrieved value and version at the key</returns>
    Task<(string Value, Version Version)> LoadAsync(StorageKey key, string requestingUser);

    /// <summary>Lists all entities that the requesting user can see along with their access levels</summary>
    /// <param name="requestingUser">User requesting this action</param>
    /// <returns>List of keys and access levels that the user can see (public, or the user's own entities)</returns>
    Task<IEnumerable<(StorageKey Key, Access Access)>> GetKeysAsync(string requestingUser);

    /// <summary>Deletes a value from the database</summary>
    /// <param name="key">Key to delete at</param>
    /// <param name="requestingUser">User requesting this action</param>
    /// <returns>Retrieved value at the key (that was deleted)</returns>
    Task<string> DeleteAsync(StorageKey key, string requestingUser);
}
