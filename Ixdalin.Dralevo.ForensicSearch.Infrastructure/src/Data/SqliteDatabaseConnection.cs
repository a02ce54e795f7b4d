using Ixdalin.Dralevo.ForensicSearch.Common.Services;
using Microsoft.Data.Sqlite;

namespace Ixdalin.Dralevo.ForensicSearch.Infrastructure.Data;

/// <summary>
/// What the SQLite connections share: the connection string the host hands over in Connect, the
/// schema each one creates there, and opening a connection per call (Microsoft.Data.Sqlite pools
/// them). Until Connect has run, every call throws InvalidOperationException.
/// </summary>
public abstract class SqliteDatabaseConnection : IDatabaseConnection
{
    private volatile string? connectionString;

    /// <summary>CREATE ... IF NOT EXISTS statements of this connection's tables.</summary>
    protected abstract string Schema { get; }

    /// <summary>True once Connect has run.</summary>
    protected bool IsConnected => this.connectionString is not null;

    /// <inheritdoc />
    public void Connect(string connectionString)
    {
        using (var connection = new SqliteConnection(connectionString))
        {
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = this.Schema;
            command.ExecuteNonQuery();
        }

        this.connectionString = connectionString;
    }

    /// <inheritdoc />
    public abstract void CleanUp(TimeSpan retentionPeriod);

    /// <summary>Opens a new connection to the database handed over in Connect.</summary>
    /// <exception cref="InvalidOperationException">Connect has not run yet.</exception>
    protected SqliteConnection Open()
    {
        var connection = new SqliteConnection(this.connectionString
            ?? throw new InvalidOperationException(this.GetType().Name + " is not connected to a database"));
        connection.Open();
        return connection;
    }

    /// <summary>Times are stored as UTC ticks; a local time is converted, any other is taken as UTC.</summary>
    protected static long ToTicks(DateTime time) =>
        (time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : time).Ticks;

    protected static DateTime FromTicks(long ticks) => new(ticks, DateTimeKind.Utc);
}
