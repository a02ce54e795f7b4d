using Ixdalin.Dralevo.ForensicSearch.Common.Models;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Services;

/// <summary>Service that provides access to a strongly-typed dictionary that reads from and writes to a database</summary>
public interface IStorageService
{
    /// <summary>Inserts a strongly-typed value into the table, overwriting what's currently there</summary>
    /// <typeparam name="TValue">Type of value to insert</typeparam>
    /// <param name="key">Key to place the value under</param>
    /// <param name="requestingUser">User requesting this action</param>
    /// <param name="access">Access level to set the value to</param>
    /// <param name="value">Value to place at the key</param>
    /// <returns>Response from the query that represents inserting the value</returns>
    Task<StorageResult<TValue>> SaveAsync<TValue>(StorageKey key, string requestingUser, Access access, TValue value);

    /// <summary>Retrieves a strongly-typed value from the table</summary>
    /// <typeparam name="TValue">Type of value</typeparam>
    /// <param name="key">Key to load from</param>
    /// <param name="requestingUser">User requesting this action</param>
    /// <returns>Response from the query, including whether it succeeded and any exceptions, along with the retrieved value</returns>
    Task<StorageResult<TValue>> LoadAsync<TValue>(StorageKey key, string requestingUser);

    /// <summary>Lists all entities that the requesting user can see along with their access levels</summary>
    /// <param name="requestingUser">User requesting this action</param>
    /// <returns>List of keys and access levels that the user can see (public, or the user's own entities)</returns>
    Task<StorageResult<IEnumerable<(StorageKey Key, Access Access)>>> GetKeysAsync(string requestingUser);

    /// <summary>Deletes a value from the table and returns it</summary>
    /// <typeparam name="TValue">Type of value to delete and return</typeparam>
    /// <param name="key">Key to delete at</param>
    /// <param name="requestingUser">User requesting this action</param>
    /// <returns>Response from the query, including whether it succeeded and any exceptions, along with the retrieved value</returns>
    Task<StorageResult<TValue>> DeleteAsync<TValue>(StorageKey key, string requestingUser);
}
