// Stand-in of the host SDK (Genetec.Sdk): the host itself, shared by all engines of one PluginHost. It holds the
// entities and the archive of the data file (ArchiveData), carries a client's custom query to the loaded plug-in and
// the plug-in's results and completion back, carries requests to the role's handlers, and tells every engine when an
// entity changes.
using System.Collections.Concurrent;
using System.Data;
using Genetec.Sdk.Diagnostics.Logging.Core;
using Genetec.Sdk.Entities;
using Genetec.Sdk.EventsArgs;
using Genetec.Sdk.Queries;

namespace Genetec.Sdk;

internal sealed class HostSystem : IDisposable
{
    private readonly object gate = new();
    private readonly ArchiveData data;
    private readonly Dictionary<(Guid Camera, Guid Stream), List<ArchiveSequence>> sequences = [];
    private readonly List<Engine> engines = [];
    private readonly ConcurrentDictionary<int, PendingQuery> pending = new();
    private Plugin.Plugin? plugin;
    private int lastMessageId;
    private volatile bool disposed;

    internal HostSystem(ArchiveData data)
    {
        this.data = data;
        this.Logger = Logger.CreateClassLogger(typeof(HostSystem));
        this.Context = new PluginSynchronizationContext(this.Logger);
        foreach (var recording in data.Recordings)
        {
            var encoding = data.Cameras.First(c => c.Guid == recording.Camera)
                .MetadataStreams.First(s => s.StreamId == recording.Stream).Encoding;
            var frames = recording.Frames
                .Select(f => new ArchiveFrame(ArchiveData.ToUtc(f.Time), f.Data, encoding))
                .OrderBy(f => f.Time)
                .ToList();
            if (frames.Count == 0)
            {
                continue;
            }

            var key = (recording.Camera, recording.Stream);
            if (!this.sequences.TryGetValue(key, out var list))
            {
                this.sequences[key] = list = [];
            }

            list.Add(new ArchiveSequence(frames[0].Time, frames[^1].Time, frames));
        }
    }

    internal Logger Logger { get; }

    internal PluginSynchronizationContext Context { get; }

    internal bool IsDisposed => this.disposed;

    internal Engine CreateEngine(Guid roleGuid, string userName)
    {
        ObjectDisposedException.ThrowIf(this.disposed, this);
        var engine = new Engine(this, roleGuid, userName);
        lock (this.engines)
        {
            this.engines.Add(engine);
        }

        return engine;
    }

    internal void SetPlugin(Plugin.Plugin loaded) => this.plugin = loaded;

    /// <summary>
    /// The role of the plug-in described by <paramref name="descriptor"/>: the plug-in role of the data file with its
    /// SubType, else the first plug-in role without SubType (which then gets it), else a new role made from the
    /// descriptor.
    /// </summary>
    internal RoleData TakePluginRole(Plugin.PluginDescriptor descriptor)
    {
        lock (this.gate)
        {
            var role = this.data.Roles.FirstOrDefault(r => r.Type == RoleType.Plugin && r.SubType == descriptor.PluginGuid)
                ?? this.data.Roles.FirstOrDefault(r => r.Type == RoleType.Plugin && r.SubType is null);
            if (role is null)
            {
                role = new RoleData
                {
                    Guid = Guid.NewGuid(),
                    Name = descriptor.Name,
                    Type = RoleType.Plugin,
                    SpecificConfiguration = descriptor.SpecificDefaultConfig,
                };
                this.data.Roles.Add(role);
                this.Logger.TraceInformation(null, $"Created role {role.Name} ({role.Guid}) for plug-in {descriptor.Name}");
            }

            role.SubType = descriptor.PluginGuid;
            return role;
        }
    }

    internal Entity? CreateEntity(Engine engine, Guid guid)
    {
        lock (this.gate)
        {
            if (this.data.Roles.FirstOrDefault(r => r.Guid == guid) is { } role)
            {
                return role.Type == RoleType.Archiver ? new ArchiverRole(engine, role) : new Role(engine, role);
            }

            if (this.data.Cameras.FirstOrDefault(c => c.Guid == guid) is { } camera)
            {
                var ownerType = this.data.Roles.First(r => r.Guid == camera.OwnerRole).Type;
                return new Camera(engine, camera, ownerType);
            }

            return null;
        }
    }

    internal IEnumerable<Entity> GetEntities(Engine engine, EntityType type)
    {
        List<Guid> guids;
        lock (this.gate)
        {
            guids = type switch
            {
                EntityType.Role => this.data.Roles.Select(r => r.Guid).ToList(),
                EntityType.Camera => this.data.Cameras.Select(c => c.Guid).ToList(),
                _ => [],
            };
        }

        return guids.Select(g => this.CreateEntity(engine, g)!).ToList();
    }

    /// <summary>Stores the role's configuration and raises EntitiesInvalidated on every engine.</summary>
    internal void SetSpecificConfiguration(Engine changer, RoleData role, string value)
    {
        lock (this.gate)
        {
            role.SpecificConfiguration = value;
        }

        Engine[] targets;
        lock (this.engines)
        {
            targets = [.. this.engines];
        }

        IReadOnlyList<EntityUpdateInfo> changed = [new EntityUpdateInfo(role.Guid)];
        foreach (var engine in targets)
        {
            var args = new EntitiesInvalidatedEventArgs(engine == changer, changed);
            this.Context.Run(_ => engine.RaiseEntitiesInvalidated(args), null);
        }
    }

    /// <summary>Writes a bookmark set through an engine to the host's log.</summary>
    internal void AddBookmark(Engine engine, Guid camera, DateTime timeUtc, string text)
    {
        lock (this.gate)
        {
            if (!this.data.Cameras.Any(c => c.Guid == camera))
            {
                throw new ArgumentException($"The host has no camera {camera}", nameof(camera));
            }
        }

        this.Logger.TraceInformation(null, $"{engine.UserName} set a bookmark on camera {camera} at {timeUtc:O}: {text}");
    }

    /// <summary>All frames of the camera's metadata streams in time order; none for an unknown camera.</summary>
    internal IReadOnlyList<ArchiveFrame> GetCameraFrames(Guid camera) =>
        this.CameraSequences(camera).SelectMany(s => s.Frames).OrderBy(f => f.Time).ToList();

    /// <summary>All frames of the stream in time order, or null when the camera or its stream is unknown.</summary>
    internal IReadOnlyList<ArchiveFrame>? GetFrames(Guid camera, Guid stream)
    {
        var known = this.data.Cameras.Any(c => c.Guid == camera && c.MetadataStreams.Any(s => s.StreamId == stream));
        return known ? this.GetSequences(camera, stream).SelectMany(s => s.Frames).OrderBy(f => f.Time).ToList() : null;
    }

    /// <summary>Whether a recorded sequence of one of the camera's streams holds the time, its ends included.</summary>
    internal bool IsRecorded(Guid camera, DateTime timeUtc) =>
        this.CameraSequences(camera).Any(s => s.Start <= timeUtc && timeUtc <= s.End);

    internal IReadOnlyList<ArchiveSequence> GetSequences(Guid camera, Guid stream) =>
        this.sequences.TryGetValue((camera, stream), out var list) ? list : [];

    /// <summary>The recorded sequences of all the camera's streams.</summary>
    private IEnumerable<ArchiveSequence> CameraSequences(Guid camera) =>
        this.sequences.Where(s => s.Key.Camera == camera).SelectMany(s => s.Value);

    internal int NextMessageId() => Interlocked.Increment(ref this.lastMessageId);

    /// <summary>Hands the query to the loaded plug-in's OnQueryReceived; the task completes with its answer.</summary>
    internal (int MessageId, Task<QueryCompletedEventArgs> Completion) SubmitCustomQuery(Engine client, CustomQuery query)
    {
        ObjectDisposedException.ThrowIf(this.disposed, this);
        var loaded = this.plugin ?? throw new InvalidOperationException("No plug-in is loaded in this host");
        if (!loaded.SupportedQueries.Contains(ReportQueryType.CustomReport))
        {
            throw new InvalidOperationException("The loaded plug-in answers no custom report queries");
        }

        int messageId = this.NextMessageId();
        var pendingQuery = new PendingQuery();
        this.pending[messageId] = pendingQuery;
        var args = new ReportQueryReceivedEventArgs(messageId, client.Id, query);
        this.Context.Post(_ => loaded.ReceiveQuery(args), null);
        return (messageId, pendingQuery.Completion.Task);
    }

    internal void AddQueryResult(int messageId, ReportQueryResults results)
    {
        if (!this.pending.TryGetValue(messageId, out var query))
        {
            this.Logger.TraceWarning(null, $"Result for query {messageId}, which is not running, dropped");
            return;
        }

        lock (query.Results)
        {
            query.Results.Add(results);
        }
    }

    internal void CompleteQuery(int messageId, Guid querySource, Guid pluginGuid, bool succeeded, ReportError error, string? errorDetails)
    {
        if (!this.pending.TryRemove(messageId, out var query))
        {
            this.Logger.TraceWarning(null, $"Completion of query {messageId} from {pluginGuid} for {querySource}, which is not running, dropped");
            return;
        }

        List<ReportQueryResults> results;
        lock (query.Results)
        {
            results = [.. query.Results];
        }

        var rows = new DataTable();
        foreach (var set in results.Select(r => r.Results).OfType<DataSet>())
        {
            foreach (DataTable table in set.Tables)
            {
                rows.Merge(table, false, MissingSchemaAction.Add);
            }
        }

        query.Completion.TrySetResult(new QueryCompletedEventArgs(rows, succeeded, error, errorDetails));
    }

    /// <summary>Ends the running query for its client and hands the cancellation to the plug-in.</summary>
    internal bool CancelQuery(int messageId)
    {
        if (!this.pending.TryRemove(messageId, out var query))
        {
            return false;
        }

        query.Completion.TrySetCanceled();
        if (this.plugin is { } loaded)
        {
            var args = new ReportQueryCancelledEventArgs(messageId);
            this.Context.Post(_ => loaded.CancelQuery(args), null);
        }

        return true;
    }

    /// <summary>Hands the request to the handler that the engine of role <paramref name="recipient"/> registered.</summary>
    internal async Task<TResponse> SendRequestAsync<TRequest, TResponse>(Guid recipient, TRequest request)
    {
        ObjectDisposedException.ThrowIf(this.disposed, this);
        Engine? target;
        lock (this.engines)
        {
            target = this.engines.FirstOrDefault(e => e.RoleGuid != Guid.Empty && e.RoleGuid == recipient);
        }

        if (target is null)
        {
            throw new InvalidOperationException($"No role {recipient} runs in this host");
        }

        var response = await target.RequestManager.HandleAsync(typeof(TRequest), typeof(TResponse), request).ConfigureAwait(false);
        return (TResponse)response!;
    }

    /// <summary>
    /// Queries still running fail with ObjectDisposedException; readers lose their connection; every engine is logged
    /// off.
    /// </summary>
    public void Dispose()
    {
        if (this.disposed)
        {
            return;
        }

        this.disposed = true;
        Engine[] loggedOff;
        lock (this.engines)
        {
            loggedOff = [.. this.engines];
        }

        foreach (var engine in loggedOff)
        {
            engine.RaiseLoggedOff();
        }

        foreach (var messageId in this.pending.Keys)
        {
            if (this.pending.TryRemove(messageId, out var query))
            {
                query.Completion.TrySetException(new ObjectDisposedException("The host has shut down"));
            }
        }
    }

    private sealed class PendingQuery
    {
        public List<ReportQueryResults> Results { get; } = [];

        public TaskCompletionSource<QueryCompletedEventArgs> Completion { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);
    }
}
