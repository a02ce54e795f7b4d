/*
 * Connects the forensic search to the Genetec archive. It finds which metadata stream of a camera
 * carries VCD data, lists the recorded playback sequences for a camera stream and time window, and
 * builds the local RTSPS address used to fetch video for a message. The three calls are
 * independent and share only the injected engine, options and logger. A caller can pass the stream
 * id returned by the first call to the second.
 */
using Ixdalin.Dralevo.ForensicSearch.Common;
using Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Common.Extensions;
using Ixdalin.Dralevo.ForensicSearch.Infrastructure.ForensicSearch.Interfaces;
using Genetec.Sdk;
using Genetec.Sdk.Media;
using Genetec.Sdk.Media.Reader;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using PlaybackSequence = Ixdalin.Dralevo.ForensicSearch.Infrastructure.ForensicSearch.Models.PlaybackSequence;

namespace Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Server.Services;

internal sealed class GenetecArchiveCommunicator(ILogger<GenetecArchiveCommunicator> logger, IOptions<AppSettings> options, IEngine engine) : IArchiveCommunicator
{
    private ILogger<GenetecArchiveCommunicator> logger = logger;
    private IOptions<AppSettings> options = options;
    private IEngine engine = engine;

    public Guid GetIxdalinVcdMetaDataStreamFor(Guid cameraGuid)
    {
        var camera = engine.GetEntityOrNull<Genetec.Sdk.Entities.Camera>(cameraGuid);
        if (camera == null)
        {
            logger.LogError("Camera GUID {CameraGUID} could not be found in Genetec System", cameraGuid);
            return Guid.Empty;
        }

        // Only streams whose media type equals the VCD metadata GUID count. When none match, the
        // method logs an error and returns Guid.Empty rather than throwing, so callers must check
        // for Guid.Empty.
        List<Genetec.Sdk.Entities.MetadataStreamInfo> cameraStreams = camera.MetadataStreams.Where(c => c.MediaType == CommonGenetec.Guids.VcdMetadataGuid).ToList();

        if (cameraStreams.Count == 0)
        {
            logger.LogError("No Ixdalin VCD stream found for given Camera: {CameraGUID}", cameraGuid);
            return Guid.Empty;
        }
        else if (cameraStreams.Count > 1)
        {
            logger.LogWarning("Multiple Metadata streams found for given Camera: {CameraGUID}; Selecting first", cameraGuid);
            logger.LogDebug("Metadata streams available for {CameraGUID}: \"{StreamNames}\"", cameraGuid, string.Join(",", [.. cameraStreams.Select(x => x.Name)]));
        }

        var vcdStreamId = cameraStreams.First().StreamId;

        logger.LogDebug("Selected Metadata Stream \"{StreamName}\" ({StreamGUID}) for Camera {CameraGUID}: ", cameraStreams.First().Name, vcdStreamId, cameraGuid);
        return vcdStreamId;
    }

    public async Task<IEnumerable<PlaybackSequence>> QuerySequencesAsync(Guid cameraGuid, Guid streamGuid, DateTime startTimeUtc, DateTime endTimeUtc, CancellationToken ct)
    {
        using PlaybackSequenceQuerier querier = PlaybackSequenceQuerier.CreateQuerier(engine, cameraGuid, streamGuid);
        // The querier is disposed when the method returns, because of the using declaration above.
        var sequencesGenetec = await querier.QuerySequencesAsync(new DateTimeRange
        {
            StartTime = startTimeUtc,
            EndTime = endTimeUtc
        }, ct).ConfigureAwait(false);

        // Sorts ascending by end time only. For example, sequences ending 10:05, 10:02 and 10:09
        // come back ordered 10:02, 10:05, 10:09, whatever their start times.
        sequencesGenetec.Sort(delegate (Genetec.Sdk.Media.Reader.PlaybackSequence a, Genetec.Sdk.Media.Reader.PlaybackSequence b)
        {
            return a.Range.EndTime.CompareTo(b.Range.EndTime);
        });

        // Each Genetec sequence is projected lazily to the plugin's own PlaybackSequence, which
        // keeps just the start and end of its range.
        return sequencesGenetec.Select(s => new PlaybackSequence(s.Range.StartTime, s.Range.EndTime));
    }

    public Uri GetRtspUriFor(int messageId, Guid cameraGuid)
    {
        var builder = new UriBuilder
        {
            Scheme = "rtsps",
            Host = IPAddress.Loopback.ToString(),
            Port = options.Value.RtspPort,
            UserName = ServerPlugin.RtspCredential.UserName,
            Password = ServerPlugin.RtspCredential.Password,
            Query = $"messageid={messageId}&camera_id={cameraGuid}"
        };

        return builder.Uri;
    }
}
