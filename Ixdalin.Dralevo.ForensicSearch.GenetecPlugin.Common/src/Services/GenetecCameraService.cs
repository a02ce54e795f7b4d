/*
 * Both camera lists come from one query of the host's camera entities, filtered by manufacturer
 * and by the metadata types asked for, and paired with the client's Camera model. The grouped form
 * then folds them into one folder per owner role. A recording time looks at every metadata stream
 * of the camera and keeps the earliest sequence start, clipped to the start of the range.
 * Thumbnails come from the host tools.
 */
using Genetec.Sdk;
using Genetec.Sdk.Media;
using Genetec.Sdk.Media.Reader;
using Ixdalin.Dralevo.ForensicSearch.Common;
using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.Common.Services;
using Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Common.Extensions;
using Microsoft.Extensions.Logging;
using Camera = Ixdalin.Dralevo.ForensicSearch.Common.Models.Camera;
using SdkCamera = Genetec.Sdk.Entities.Camera;

namespace Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Common.Services;

/// <summary>
/// The cameras of the system the engine is logged on to: one folder per role that records cameras (an archiver) with
/// its matching cameras; recording times from the archive's sequences and thumbnails from the host's thumbnail query.
/// </summary>
public sealed class GenetecCameraService(IEngine engine, ILogger<GenetecCameraService> logger) : ICameraService
{
    /// <inheritdoc />
    public async Task<IReadOnlyCollection<Container>> GetCamerasAsync(Manufacturer? manufacturer = null, params MetadataType[] metadataTypes)
    {
        var cameras = await this.QueryCamerasAsync(manufacturer, metadataTypes).ConfigureAwait(false);
        // A role that no longer resolves to an entity still gets a folder, named by its guid.
        return cameras
            .GroupBy(c => c.Entity.OwnerRole)
            .Select(g => new Container(engine.GetEntityOrNull(g.Key)?.Name ?? g.Key.ToString(), ContainerType.Folder, [],
                g.Select(c => c.Camera).ToList()))
            .ToList();
    }

    /// <inheritdoc />
    public async Task<IReadOnlyCollection<Camera>> GetCamerasFlatAsync(Manufacturer? manufacturer = null, params MetadataType[] metadataTypes) =>
        (await this.QueryCamerasAsync(manufacturer, metadataTypes).ConfigureAwait(false)).Select(c => c.Camera).ToList();

    /// <inheritdoc />
    public async Task<DateTime?> GetFirstRecordingTimeUtcInRangeAsync(Camera camera, DateTime startTimeUtc, DateTime endTimeUtc)
    {
        ArgumentNullException.ThrowIfNull(camera);
        DateTime? first = null;
        // A camera the engine no longer knows, or one with no metadata streams, gives null.
        foreach (var stream in engine.GetEntityOrNull<SdkCamera>(camera.Id)?.MetadataStreams ?? [])
        {
            // One querier per stream, disposed at the end of each pass of the loop.
            using var querier = PlaybackSequenceQuerier.CreateQuerier(engine, camera.Id, stream.StreamId);
            var range = new DateTimeRange { StartTime = startTimeUtc, EndTime = endTimeUtc };
            foreach (var sequence in await querier.QuerySequencesAsync(range, CancellationToken.None).ConfigureAwait(false))
            {
                // A sequence that began before the range is recording at its start.
                var start = sequence.Range.StartTime < startTimeUtc ? startTimeUtc : sequence.Range.StartTime;
                // Keeps the minimum over all streams; e.g. streams starting at 10:05 and 10:02 in
                // a 10:00–11:00 range give 10:02.
                first = first is null || start < first ? start : first;
            }
        }

        logger.LogDebug("First recording of {Camera} in {Start} - {End}: {First}", camera.Name, startTimeUtc, endTimeUtc, first);
        return first;
    }

    /// <inheritdoc />
    /// <remarks>The host's thumbnail query takes the frame at the time, so <paramref name="allowFuzzyTiming"/> changes nothing.</remarks>
    public Task<byte[]?> GetThumbnailAsync(Camera camera, DateTime timeUtc, int width = 10000, bool allowFuzzyTiming = false,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(camera);
        // Cancelling only stops the wait; the host query itself keeps running.
        return GenetecTools.GetThumbnailBytesAsync(engine, camera.Id, timeUtc, width).WaitAsync(ct);
    }

    private async Task<List<(SdkCamera Entity, Camera Camera)>> QueryCamerasAsync(Manufacturer? manufacturer, MetadataType[] metadataTypes)
    {
        var entities = await GenetecTools.QueryEntitiesAsync<SdkCamera>(engine, EntityType.Camera).ConfigureAwait(false);
        // An empty or missing manufacturer matches every camera; otherwise names are compared
        // ignoring case. A metadata type of Guid.Empty is skipped, so a camera needs a stream of
        // each other type given, and with no types every camera passes.
        return entities
            .Where(c => string.IsNullOrEmpty(manufacturer?.Value) || string.Equals(c.Manufacturer, manufacturer.Value, StringComparison.OrdinalIgnoreCase))
            .Where(c => metadataTypes.All(t => t.Value == Guid.Empty || c.MetadataStreams.Any(s => s.MediaType == t.Value)))
            .Select(c => (c, new Camera(c.Guid, c.Name, string.Empty, null, c.Manufacturer, null, null)))
            .ToList();
    }
}
