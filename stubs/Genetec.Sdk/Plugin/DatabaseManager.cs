// Stand-in of the host SDK (Genetec.Sdk): the part of a plug-in that the host talks to about the plug-in's database.
// The host hands it the database (SetDatabaseInformation) after OnPluginLoaded and asks it to clean up.
using Genetec.Sdk.Plugin.Objects;

namespace Genetec.Sdk.Plugin;

public abstract class DatabaseManager
{
    public abstract string GetSpecificCreationScript(string databaseName);

    public abstract void SetDatabaseInformation(DatabaseConfiguration databaseConfiguration);

    public abstract IEnumerable<DatabaseCleanupThreshold> GetDatabaseCleanupThresholds();

    public abstract void DatabaseCleanup(string name, int retentionPeriod);
}
