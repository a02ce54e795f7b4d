// Stand-in of the host SDK (Genetec.Sdk): the engine, i.e. one connection to the host. The plug-in gets one from the
// host (Plugin.Engine); a client program gets one from PluginHost.CreateClientEngine. Only the members the project
// calls, and what a client needs to reach the plug-in and to know whom it is logged on as.
using Genetec.Sdk.Entities;
using Genetec.Sdk.EventsArgs;

namespace Genetec.Sdk;

/// <summary>
/// A connection to the host: entities, reports, requests and entity change notifications.
/// </summary>
public interface IEngine
{
    ReportManager ReportManager { get; }

    RequestManager RequestManager { get; }

    /// <summary>Raised when an entity changes; IsLocalUpdate is true when this engine made the change.</summary>
    event EventHandler<EntitiesInvalidatedEventArgs> EntitiesInvalidated;

    /// <summary>The entity with this guid, or null when the host has none.</summary>
    Entity? GetEntity(Guid entityGuid);

    /// <summary>The entity with this guid when it is a <typeparamref name="TEntity"/>, else null.</summary>
    TEntity? GetEntity<TEntity>(Guid entityGuid) where TEntity : Entity;

    /// <summary>All entities of this type that are <typeparamref name="T"/>, in the order of the data file.</summary>
    IList<T> GetEntities<T>(EntityType entityType) where T : Entity;

    /// <summary>Runs the action away from the caller's thread; the result completes when it has run.</summary>
    IAsyncResult QueueUpdate(Action action);

    /// <summary>The user this engine is logged on as.</summary>
    string UserName { get; }

    /// <summary>True while the engine is logged on to the host.</summary>
    bool IsConnected { get; }

    /// <summary>
    /// Raised when the engine is logged off; here, when the host shuts down (the stand-in's engines are logged on
    /// from their creation).
    /// </summary>
    event EventHandler? LoggedOff;

    /// <summary>Sets a bookmark on the camera's recording at this time, with this text.</summary>
    void AddBookmark(Guid cameraGuid, DateTime timeUtc, string text);
}

/// <summary>
/// The engine of one party (the loaded plug-in or a client) on the shared <see cref="HostSystem"/>.
/// </summary>
internal sealed class Engine : IEngine
{
    internal Engine(HostSystem system, Guid roleGuid, string userName)
    {
        this.System = system;
        this.RoleGuid = roleGuid;
        this.UserName = userName;
        this.ReportManager = new ReportManager(this);
        this.RequestManager = new RequestManager(this);
    }

    internal HostSystem System { get; }

    /// <summary>Identifies this engine as the source of its queries (QuerySource).</summary>
    internal Guid Id { get; } = Guid.NewGuid();

    /// <summary>The role this engine is logged on as (the plug-in's role), Guid.Empty for a client.</summary>
    internal Guid RoleGuid { get; }

    public ReportManager ReportManager { get; }

    public RequestManager RequestManager { get; }

    public event EventHandler<EntitiesInvalidatedEventArgs>? EntitiesInvalidated;

    public event EventHandler? LoggedOff;

    public string UserName { get; }

    public bool IsConnected => !this.System.IsDisposed;

    public Entity? GetEntity(Guid entityGuid) => this.System.CreateEntity(this, entityGuid);

    public TEntity? GetEntity<TEntity>(Guid entityGuid) where TEntity : Entity => this.GetEntity(entityGuid) as TEntity;

    public IList<T> GetEntities<T>(EntityType entityType) where T : Entity =>
        this.System.GetEntities(this, entityType).OfType<T>().ToList();

    public IAsyncResult QueueUpdate(Action action) => Task.Run(action);

    public void AddBookmark(Guid cameraGuid, DateTime timeUtc, string text) => this.System.AddBookmark(this, cameraGuid, timeUtc, text);

    internal void RaiseLoggedOff() => this.LoggedOff?.Invoke(this, EventArgs.Empty);

    internal void RaiseEntitiesInvalidated(EntitiesInvalidatedEventArgs args) => this.EntitiesInvalidated?.Invoke(this, args);

    internal static Engine From(IEngine engine) =>
        engine as Engine ?? throw new ArgumentException("The engine must come from this host", nameof(engine));
}
