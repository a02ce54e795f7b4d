using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.Common.Services;
using Microsoft.Data.Sqlite;

namespace Ixdalin.Dralevo.ForensicSearch.Infrastructure.Data;

/// <summary>
/// Saved entries (the client's saved searches) in SQLite, one row per StorageKey (name and owner).
/// A public entry may be seen, loaded, overwritten and deleted by every user; a private one only by
/// the user named as its owner. The client stores a public entry under the public form of the
/// user's name and deletes it as the current user, so ownership is checked for private entries only.
/// Every refusal, a missing key and a missing connection throw InvalidOperationException, which
/// GenetecStorageHandler answers with Success = false.
/// </summary>
public sealed class SqliteStorageDatabaseConnection : SqliteDatabaseConnection, IStorageDatabaseConnection
{
    protected override string Schema => """
        CREATE TABLE IF NOT EXISTS storage_entries (
            name    TEXT    NOT NULL,
            owner   TEXT    NOT NULL,
            access  INTEGER NOT NULL,
            value   TEXT    NOT NULL,
            version TEXT    NOT NULL,
            PRIMARY KEY (name, owner)
        );
        """;

    /// <inheritdoc />
    public async Task<string> SaveAsync(StorageKey key, string requestingUser, Access access, string value, Version version)
    {
        ArgumentNullException.ThrowIfNull(key);
        ArgumentNullException.ThrowIfNull(value);
        ArgumentNullException.ThrowIfNull(version);

        using var connection = this.Open();
        using var transaction = connection.BeginTransaction();

        // Neither a new private entry nor an existing private one may be written under another
        // user's name.
        var existing = await ReadAccessAsync(connection, key).ConfigureAwait(false);
        if (key.Owner != requestingUser && (access == Access.Private || existing == Access.Private))
        {
            throw new InvalidOperationException($"{requestingUser} may not save the private entry {key}");
        }

        using var command = connection.CreateCommand();
        command.CommandText = """
            INSERT INTO storage_entries (name, owner, access, value, version)
            VALUES ($name, $owner, $access, $value, $version)
            ON CONFLICT (name, owner) DO UPDATE
            SET access = excluded.access, value = excluded.value, version = excluded.version;
            """;
        AddKey(command, key);
        command.Parameters.AddWithValue("$access", (int)access);
        command.Parameters.AddWithValue("$value", value);
        command.Parameters.AddWithValue("$version", version.ToString());
        await command.ExecuteNonQueryAsync().ConfigureAwait(false);
        transaction.Commit();

        return value;
    }

    /// <inheritdoc />
    public async Task<(string Value, Version Version)> LoadAsync(StorageKey key, string requestingUser)
    {
        ArgumentNullException.ThrowIfNull(key);

        using var connection = this.Open();
        return await ReadEntryAsync(connection, key, requestingUser).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<IEnumerable<(StorageKey Key, Access Access)>> GetKeysAsync(string requestingUser)
    {
        using var connection = this.Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
            SELECT name, owner, access FROM storage_entries
            WHERE access = $public OR owner = $user
            ORDER BY name, owner;
            """;
        command.Parameters.AddWithValue("$public", (int)Access.Public);
        command.Parameters.AddWithValue("$user", requestingUser);

        var keys = new List<(StorageKey Key, Access Access)>();
        using var reader = await command.ExecuteReaderAsync().ConfigureAwait(false);
        while (await reader.ReadAsync().ConfigureAwait(false))
        {
            keys.Add((new StorageKey(reader.GetString(0), reader.GetString(1)), (Access)reader.GetInt32(2)));
        }

        return keys;
    }

    /// <inheritdoc />
    public async Task<string> DeleteAsync(StorageKey key, string requestingUser)
    {
        ArgumentNullException.ThrowIfNull(key);

        using var connection = this.Open();
        using var transaction = connection.BeginTransaction();

        var (value, _) = await ReadEntryAsync(connection, key, requestingUser).ConfigureAwait(false);

        using var delete = connection.CreateCommand();
        delete.CommandText = "DELETE FROM storage_entries WHERE name = $name AND owner = $owner;";
        AddKey(delete, key);
        await delete.ExecuteNonQueryAsync().ConfigureAwait(false);
        transaction.Commit();

        return value;
    }

    /// <summary>
    /// Saved entries are the users' own settings, not recorded data: they have no retention period,
    /// so the host's cleanup leaves them.
    /// </summary>
    public override void CleanUp(TimeSpan retentionPeriod)
    {
    }

    /// <summary>The value and version of the entry, which must exist and which the user may use.</summary>
    private static async Task<(string Value, Version Version)> ReadEntryAsync(SqliteConnection connection, StorageKey key, string requestingUser)
    {
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT access, value, version FROM storage_entries WHERE name = $name AND owner = $owner;";
        AddKey(command, key);
        using var reader = await command.ExecuteReaderAsync().ConfigureAwait(false);
        if (!await reader.ReadAsync().ConfigureAwait(false))
        {
            throw new InvalidOperationException($"No entry {key}");
        }

        if ((Access)reader.GetInt32(0) == Access.Private && key.Owner != requestingUser)
        {
            throw new InvalidOperationException($"{requestingUser} may not use the private entry {key}");
        }

        return (reader.GetString(1), Version.Parse(reader.GetString(2)));
    }

    private static async Task<Access?> ReadAccessAsync(SqliteConnection connection, StorageKey key)
    {
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT access FROM storage_entries WHERE name = $name AND owner = $owner;";
        AddKey(command, key);
        var access = await command.ExecuteScalarAsync().ConfigureAwait(false);
        return access is null ? null : (Access)Convert.ToInt32(access, System.Globalization.CultureInfo.InvariantCulture);
    }

    private static void AddKey(SqliteCommand command, StorageKey key)
    {
        command.Parameters.AddWithValue("$name", key.Name);
        command.Parameters.AddWithValue("$owner", key.Owner);
    }
}
