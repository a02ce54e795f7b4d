/*
 * Connects the Genetec role database to the host's data layer. ServerPlugin calls Init with all
 * registered IDatabaseConnection instances; the SDK then supplies a connection string, which is
 * passed to each of them, and requests cleanups by threshold name. SetDatabaseInformation and
 * DatabaseCleanup throw until Init has run.
 */
using Ixdalin.Dralevo.ForensicSearch.Common.Services;
using Genetec.Sdk.Plugin;
using Genetec.Sdk.Plugin.Objects;

namespace Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Server.Services;

public class DatabaseManagerCore : DatabaseManager
{
    private IEnumerable<IDatabaseConnection>? databaseConnections;

    public void Init(IEnumerable<IDatabaseConnection> databaseConnections)
    {
        this.databaseConnections = databaseConnections;
    }

    public override string GetSpecificCreationScript(string databaseName)
    {
        return string.Empty;
    }

    public override void SetDatabaseInformation(DatabaseConfiguration databaseConfiguration)
    {
        if (databaseConfiguration is null)
        {
            throw new ArgumentNullException(nameof(databaseConfiguration));
        }

        if (this.databaseConnections is null)
        {
            throw new InvalidOperationException(nameof(DatabaseManagerCore) + " has to be Init first");
        }

        foreach (var dc in this.databaseConnections)
        {
            // Every connection receives the same connection string from the role's database
            // configuration.
            dc.Connect(databaseConfiguration.ConnectionString);
        }
    }

    public override IEnumerable<DatabaseCleanupThreshold> GetDatabaseCleanupThresholds()
    {
        // The name "Regular" must match the check in DatabaseCleanup, or cleanups requested under
        // it do nothing.
        yield return new DatabaseCleanupThreshold(
            "Regular",
            "Regular Cleanup",
            true,
            90);
    }

    public override void DatabaseCleanup(string name, int retentionPeriod)
    {
        if (this.databaseConnections is null)
        {
            throw new InvalidOperationException(nameof(DatabaseManagerCore) + " has to be Init first");
        }

        // Any other threshold name is ignored without error.
        if (name == "Regular")
        {
            foreach (var dc in this.databaseConnections)
            {
                // The retention period is read as days. For example, 90 becomes a 90-day TimeSpan
                // that is passed to each connection's CleanUp.
                dc.CleanUp(TimeSpan.FromDays(retentionPeriod));
            }
        }
    }
}
