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

public sealed class DatabaseCleanupThreshold
{
    public DatabaseCleanupThreshold(string name, string description, bool isEnabled, int retentionPeriod)
    {
        this.Name = name;
        this.Description = description;
        this.IsEnabled = isEnabled;
        this.RetentionPeriod = retentionPeriod;
    }

    /// <summary>The name the host passes back to DatabaseCleanup.</summary>
    public string Name { get; }

    public string Description { get; }

    public bool IsEnabled { get; }

    /// <summary>The default retention period.</summary>
    public int RetentionPeriod { get; }
}
