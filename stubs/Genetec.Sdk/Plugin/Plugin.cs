// Stand-in of the host SDK (Genetec.Sdk): the base class of a plug-in role. The host (PluginHost) sets Engine and
// PluginGuid, calls OnPluginLoaded and OnPluginStart, hands it the clients' queries, and disposes it.
using Genetec.Sdk.Enums;
using Genetec.Sdk.EventsArgs;
using Genetec.Sdk.Plugin.Objects;

namespace Genetec.Sdk.Plugin;

public abstract class Plugin : IDisposable
{
    /// <summary>The plug-in's connection to the host; set by the host before OnPluginLoaded.</summary>
    public IEngine Engine { get; internal set; } = null!;

    /// <summary>The guid of the plug-in's own role; set by the host before OnPluginLoaded.</summary>
    public Guid PluginGuid { get; internal set; }

    public virtual List<Guid> SupportedCustomReports => [];

    /// <summary>The host hands the plug-in only the kinds of query listed here.</summary>
    public virtual List<ReportQueryType> SupportedQueries => [];

    public virtual List<EventType> SupportedEventSubscription => [];

    /// <summary>Set by the host: receives each state the plug-in reports.</summary>
    internal Action<PluginStateEntry>? StateModified { get; set; }

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    internal void Load() => this.OnPluginLoaded();

    internal void Start() => this.OnPluginStart();

    internal void ReceiveQuery(ReportQueryReceivedEventArgs args) => this.OnQueryReceived(args);

    internal void CancelQuery(ReportQueryCancelledEventArgs args) => this.OnQueryCancelled(args);

    /// <summary>Reports the plug-in's state to the host.</summary>
    protected void ModifyPluginState(PluginStateEntry state)
    {
        ArgumentNullException.ThrowIfNull(state);
        this.StateModified?.Invoke(state);
    }

    protected virtual void OnPluginLoaded()
    {
    }

    protected virtual void OnPluginStart()
    {
    }

    protected virtual void OnQueryReceived(ReportQueryReceivedEventArgs args)
    {
    }

    protected virtual void OnQueryCancelled(ReportQueryCancelledEventArgs args)
    {
    }

    protected virtual void Dispose(bool disposing)
    {
    }
}
