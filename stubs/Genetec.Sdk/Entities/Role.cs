// Stand-in of the host SDK (Genetec.Sdk): a role entity (the plug-in's own role, archiver roles).
namespace Genetec.Sdk.Entities;

public class Role : Entity
{
    private readonly RoleData data;

    internal Role(Engine engine, RoleData data)
        : base(engine, data.Guid, data.Name)
    {
        this.data = data;
    }

    /// <summary>For a plug-in role, the plug-in's type id (its descriptor's PluginGuid).</summary>
    public Guid SubType => this.data.SubType ?? Guid.Empty;

    /// <summary>The server the role runs on.</summary>
    public Guid CurrentServer => this.data.CurrentServer;

    /// <summary>
    /// The role's own configuration text. Setting it changes it in the host: every engine then raises
    /// EntitiesInvalidated for this role, with IsLocalUpdate true only on the engine that set it.
    /// </summary>
    public string SpecificConfiguration
    {
        get => this.data.SpecificConfiguration;
        set => this.Engine.System.SetSpecificConfiguration(this.Engine, this.data, value);
    }
}

/// <summary>A role that records cameras.</summary>
public sealed class ArchiverRole : Role
{
    internal ArchiverRole(Engine engine, RoleData data)
        : base(engine, data)
    {
    }
}

/// <summary>Kind of role, as the data file names it.</summary>
public enum RoleType
{
    Archiver,
    Plugin,
}
