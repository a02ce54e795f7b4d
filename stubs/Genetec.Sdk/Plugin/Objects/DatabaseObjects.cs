// Stand-in of the host SDK (Genetec.Sdk): the database the host hands a plug-in, and a cleanup threshold a plug-in
// declares.
namespace Genetec.Sdk.Plugin.Objects;

public sealed class DatabaseConfiguration
{
    public DatabaseConfiguration(string connectionString)
    {
        this.ConnectionString = connectionString;
    }

    /// <summary>Connection string of the plug-in's database (here a SQLite file, see PluginHost).</summary>
    public string ConnectionString { get; }
}

/// <summary>
/// A cleanup threshold: its name is the one the host passes back to DatabaseCleanup. The plug-in only declares it;
/// the stand-in host reads none of it (PluginHost.CleanUpDatabase is given the name).
/// </summary>
public sealed class DatabaseCleanupThreshold
{
    public DatabaseCleanupThreshold(string name, string description, bool isEnabled, int retentionPeriod)
    {
    }
}
