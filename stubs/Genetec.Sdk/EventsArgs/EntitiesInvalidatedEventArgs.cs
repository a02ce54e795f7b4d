// Stand-in of the host SDK (Genetec.Sdk): the arguments of IEngine.EntitiesInvalidated.
namespace Genetec.Sdk.EventsArgs;

public sealed class EntitiesInvalidatedEventArgs : EventArgs
{
    internal EntitiesInvalidatedEventArgs(bool isLocalUpdate, IReadOnlyList<EntityUpdateInfo> entities)
    {
        this.IsLocalUpdate = isLocalUpdate;
        this.Entities = entities;
    }

    /// <summary>True when the engine that raises the event made the change itself.</summary>
    public bool IsLocalUpdate { get; }

    public IEnumerable<EntityUpdateInfo> Entities { get; }
}

/// <summary>One changed entity.</summary>
public sealed class EntityUpdateInfo
{
    internal EntityUpdateInfo(Guid entityGuid)
    {
        this.EntityGuid = entityGuid;
    }

    public Guid EntityGuid { get; }
}
