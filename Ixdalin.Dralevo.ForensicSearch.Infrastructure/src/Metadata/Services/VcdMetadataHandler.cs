using System.Collections.Concurrent;
using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.Common.Services;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Dralevo.ForensicSearch.Infrastructure.Metadata.Services;

/// <summary>
/// Stores the objects of VCD frames as observations. An object (by its id) that was in the camera's
/// previous frame updates its observation: Start and End widen to the frame time, the trajectory
/// grows by the frame's points, the attributes take the frame's values, category and box are the
/// frame's. An object that was not is a new observation. A frame that carries only configuration
/// holds no object information and leaves the camera's objects as they were.
/// </summary>
public sealed class VcdMetadataHandler : IMetadataHandler
{
    private readonly ILogger<VcdMetadataHandler> logger;
    private readonly IObservationDatabaseConnection database;

    /// <summary>Per camera, the observations of the objects in its previous frame, by object id.</summary>
    private readonly ConcurrentDictionary<Guid, Dictionary<uint, Observation>> previousFrames = new();

    public VcdMetadataHandler(ILogger<VcdMetadataHandler> logger, IObservationDatabaseConnection database)
    {
        this.logger = logger;
        this.database = database;
    }

    /// <inheritdoc />
    public void ExtractAndStoreMetadata(Camera camera, DateTime frameTime, ArraySegment<byte> data)
    {
        ArgumentNullException.ThrowIfNull(camera);

        VcdFrame frame;
        try
        {
            frame = VcdFrame.Parse(data);
        }
        catch (InvalidDataException e)
        {
            this.logger.LogWarning(e, "Skipped an unreadable metadata frame of {Camera} at {FrameTime:o}", camera.Id, frameTime);
            return;
        }

        if (frame.Objects.Count == 0 && frame.Configuration.Length > 0)
        {
            return;
        }

        var previous = this.previousFrames.GetValueOrDefault(camera.Id);
        var current = new Dictionary<uint, Observation>();
        foreach (var vcdObject in frame.Objects)
        {
            var seen = previous?.GetValueOrDefault(vcdObject.Id);
            var attributes = seen is null ? new Dictionary<string, string>() : new Dictionary<string, string>(seen.Attributes);
            foreach (var attribute in vcdObject.Attributes)
            {
                attributes[attribute.Key] = attribute.Value;
            }

            var observation = seen is null
                ? new Observation(
                    0,
                    camera.Id,
                    frameTime,
                    frameTime,
                    vcdObject.Category,
                    vcdObject.BoundingBox,
                    vcdObject.Trajectory.ToList(),
                    attributes,
                    Array.Empty<byte>(),
                    null)
                : seen with
                {
                    Start = frameTime < seen.Start ? frameTime : seen.Start,
                    End = frameTime > seen.End ? frameTime : seen.End,
                    Category = vcdObject.Category,
                    BoundingBox = vcdObject.BoundingBox,
                    Trajectory = seen.Trajectory.Concat(vcdObject.Trajectory).ToList(),
                    Attributes = attributes,
                };

            // The caller reads frame after frame and waits for each; the SQLite calls finish
            // synchronously.
            var id = this.database.AddOrUpdateObservationAsync(observation).GetAwaiter().GetResult();
            current[vcdObject.Id] = observation with { DatabaseId = id };
        }

        this.previousFrames[camera.Id] = current;
    }
}
