// Stand-in of the host SDK (Genetec.Sdk): a camera entity with its manufacturer, owner role and metadata streams, from
// the data file.
namespace Genetec.Sdk.Entities;

public sealed class Camera : Entity
{
    internal Camera(Engine engine, CameraData data, RoleType ownerRoleType)
        : base(engine, data.Guid, data.Name)
    {
        this.Manufacturer = data.Manufacturer ?? string.Empty;
        this.OwnerRole = data.OwnerRole;
        this.OwnerRoleType = ownerRoleType;
        this.MetadataStreams = data.MetadataStreams
            .Select(s => new MetadataStreamInfo(s.StreamId, s.Name, s.MediaType))
            .ToList();
    }

    /// <summary>The camera's manufacturer; empty when the host does not know it.</summary>
    public string Manufacturer { get; }

    /// <summary>The role that owns (records) the camera.</summary>
    public Guid OwnerRole { get; }

    public RoleType OwnerRoleType { get; }

    public IReadOnlyList<MetadataStreamInfo> MetadataStreams { get; }
}

/// <summary>A metadata stream of a camera; MediaType says what kind of metadata it carries.</summary>
public sealed class MetadataStreamInfo
{
    internal MetadataStreamInfo(Guid streamId, string name, Guid mediaType)
    {
        this.StreamId = streamId;
        this.Name = name;
        this.MediaType = mediaType;
    }

    public Guid StreamId { get; }

    public string Name { get; }

    public Guid MediaType { get; }
}
