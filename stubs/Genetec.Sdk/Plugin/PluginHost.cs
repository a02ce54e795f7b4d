// Stand-in of the host SDK (Genetec.Sdk): the host's own part, as a small entry point for host programs
// (examples/ServerHost) and tests. It reads the data file, loads one plug-in into its role, hands it its SQLite
// database, and gives out client engines that query the plug-in, send it requests and change entities.
using System.Data.Common;
using System.Reflection;
using Genetec.Sdk.Diagnostics.Logging.Core;
using Genetec.Sdk.Plugin.Interfaces;
using Genetec.Sdk.Plugin.Objects;

namespace Genetec.Sdk.Plugin;

public sealed class PluginHost : IDisposable
{
    /// <summary>The setting (environment variable) that names the plug-in's SQLite database file.</summary>
    private const string DatabaseFileVariable = "PLUGIN_HOST_DATABASE_FILE";

    private readonly HostSystem system;
    private readonly string databaseFile;
    private readonly Logger logger = Logger.CreateClassLogger(typeof(PluginHost));
    private Plugin? plugin;

    /// <summary>
    /// A host with the roles, cameras and recordings of <paramref name="dataFile"/> (see ArchiveData for its format).
    /// The plug-in's database is <paramref name="databaseFile"/>, else the file the setting
    /// <see cref="DatabaseFileVariable"/> names, else plugin-host/plugin.db in the temporary folder.
    /// </summary>
    public PluginHost(string dataFile, string? databaseFile = null)
    {
        this.system = new HostSystem(ArchiveData.Load(dataFile));
        if (string.IsNullOrWhiteSpace(databaseFile))
        {
            databaseFile = Environment.GetEnvironmentVariable(DatabaseFileVariable);
        }

        if (string.IsNullOrWhiteSpace(databaseFile))
        {
            databaseFile = Path.Combine(Path.GetTempPath(), "plugin-host", "plugin.db");
        }

        this.databaseFile = Path.GetFullPath(databaseFile);
    }

    /// <summary>The guid of the loaded plug-in's role (its PluginGuid); requests are sent to it.</summary>
    public Guid RoleGuid { get; private set; }

    /// <summary>The state the plug-in last reported (a copy), or null.</summary>
    public PluginStateEntry? State { get; private set; }

    /// <summary>
    /// Loads the plug-in: gives it its role (see the data file's plug-in role) and an engine, calls OnPluginLoaded,
    /// hands its DatabaseManager the database when it has one (IPluginDatabaseSupport), then calls OnPluginStart.
    /// An exception of the plug-in reaches the caller.
    /// </summary>
    public void Load(Plugin plugin)
    {
        ArgumentNullException.ThrowIfNull(plugin);
        if (this.plugin is not null)
        {
            throw new InvalidOperationException("A plug-in is already loaded");
        }

        var attribute = plugin.GetType().GetCustomAttribute<PluginPropertyAttribute>()
            ?? throw new ArgumentException($"{plugin.GetType()} names no descriptor with [PluginProperty]", nameof(plugin));
        var descriptor = (PluginDescriptor)Activator.CreateInstance(attribute.DescriptorType)!;
        var role = this.system.TakePluginRole(descriptor);

        plugin.Engine = this.system.CreateEngine(role.Guid, role.Name);
        plugin.PluginGuid = role.Guid;
        plugin.StateModified = this.OnStateModified;
        this.plugin = plugin;
        this.RoleGuid = role.Guid;
        this.system.SetPlugin(plugin);
        this.logger.TraceInformation(null, $"Loading plug-in {descriptor.Name} into role {role.Name} ({role.Guid})");

        this.system.Context.Invoke(plugin.Load);
        if (plugin is IPluginDatabaseSupport databaseSupport)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(this.databaseFile)!);
            var configuration = new DatabaseConfiguration(new DbConnectionStringBuilder { ["Data Source"] = this.databaseFile }.ConnectionString);
            this.system.Context.Invoke(() => databaseSupport.DatabaseManager.SetDatabaseInformation(configuration));
        }

        this.system.Context.Invoke(plugin.Start);
    }

    /// <summary>
    /// A client's engine: its ReportManager sends custom queries to the plug-in (CreateReportQuery(ReportType.Custom),
    /// BeginQuery / EndQuery, CancelQuery), its RequestManager sends requests to the role (SendRequestAsync with
    /// <see cref="RoleGuid"/>), and entities changed through it (Role.SpecificConfiguration) are remote changes for
    /// the plug-in. It is logged on at once, as <paramref name="userName"/> (by default the user running this
    /// process), and logged off when the host shuts down.
    /// </summary>
    public IEngine CreateClientEngine(string? userName = null) =>
        this.system.CreateEngine(Guid.Empty, string.IsNullOrEmpty(userName) ? Environment.UserName : userName);

    /// <summary>Asks the plug-in's DatabaseManager to clean up under the threshold name with this retention period.</summary>
    public void CleanUpDatabase(string thresholdName, int retentionPeriod)
    {
        if (this.plugin is not IPluginDatabaseSupport databaseSupport)
        {
            throw new InvalidOperationException("No plug-in with a database is loaded");
        }

        this.system.Context.Invoke(() => databaseSupport.DatabaseManager.DatabaseCleanup(thresholdName, retentionPeriod));
    }

    /// <summary>Disposes the plug-in; queries still running then fail and archive readers lose their connection.</summary>
    public void Dispose()
    {
        try
        {
            if (this.plugin is { } loaded)
            {
                this.system.Context.Invoke(loaded.Dispose);
            }
        }
        finally
        {
            this.system.Dispose();
        }
    }

    private void OnStateModified(PluginStateEntry state)
    {
        this.State = new PluginStateEntry(state.Name, state.Message) { IsError = state.IsError };
        var text = $"Plug-in state {state.Name}: {state.Message}";
        if (state.IsError)
        {
            this.logger.TraceWarning(null, text);
        }
        else
        {
            this.logger.TraceInformation(null, text);
        }
    }
}
