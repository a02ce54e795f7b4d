/*
 * Answers archive questions for the search handler through the Genetec SDK engine.
 * GetIxdalinVcdMetaDataStreamFor picks the camera's metadata stream whose media type equals
 * VcdMetadataGuid. QuerySequencesAsync lists the recorded sequences of that stream within a time
 * range, ordered by end time and converted to the plugin's PlaybackSequence model.
 */
using Genetec.Sdk;
using Genetec.Sdk.Entities;
using Genetec.Sdk.Media;
using Genetec.Sdk.Media.Reader;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Server
{
    internal class GenetecArchiveCommunicator : IArchiveCommunicator
    {
        /// <summary>
        /// Media type matched against each metadata stream of a camera.
        /// </summary>
        private static readonly Guid VcdMetadataGuid = new Guid("cf640c0f-7b5b-4207-bd47-d219a634619c");

        private readonly ILogger<GenetecArchiveCommunicator> m_logger;
        private readonly IEngine m_engine;

        public GenetecArchiveCommunicator(ILogger<GenetecArchiveCommunicator> logger, IEngine engine)
        {
            m_logger = logger;
            m_engine = engine;
        }

        /// <summary>
        /// Returns Guid.Empty instead of throwing when the camera or a matching stream is missing,
        /// and logs the reason, so callers must check for it. With several matches the first is
        /// used, and all their names are logged at debug level.
        /// </summary>
        public Guid GetIxdalinVcdMetaDataStreamFor(Guid cameraGuid)
        {
            var sdkCamera = m_engine.EntityManager.GetEntity<Camera>(cameraGuid);
            if (sdkCamera == null)
            {
                m_logger.LogError("Camera GUID {CameraGUID} could not be found in Genetec System", cameraGuid);
                return Guid.Empty;
            }
            var streams = sdkCamera.MetadataStreams.Where(c => c.MediaType == VcdMetadataGuid).ToList();
            if (!streams.Any())
            {
                m_logger.LogError("No Ixdalin VCD stream found for given Camera: {CameraGUID}", cameraGuid);
                return Guid.Empty;
            }
            if (streams.Count > 1)
            {
                m_logger.LogWarning("Multiple Metadata streams found for given Camera: {CameraGUID}; Selecting first", cameraGuid);
                m_logger.LogDebug("Metadata streams available for {CameraGUID}: \"{StreamNames}\"", cameraGuid, string.Join(",", streams.Select(x => x.Name).ToArray()));
            }
            Guid selectedStreamGuid = streams.First().StreamId;
            m_logger.LogDebug("Selected Metadata Stream \"{StreamName}\" ({StreamGUID}) for Camera {CameraGUID}: ", streams.First().Name, selectedStreamGuid, cameraGuid);
            return selectedStreamGuid;
        }

        public async Task<IEnumerable<PlaybackSequence>> QuerySequencesAsync(Guid cameraGuid, Guid streamGuid, DateTime startTimeUtc, DateTime endTimeUtc, CancellationToken ct)
        {
            List<Genetec.Sdk.Media.Reader.PlaybackSequence> result = await PlaybackSequenceQuerier.CreateQuerier(m_engine, cameraGuid, streamGuid).QuerySequencesAsync(new DateTimeRange() { StartTime = startTimeUtc, EndTime = endTimeUtc }, ct);
            // Sorted in place in ascending order of end time, so the last element is the sequence
            // that ends latest; FssSearchHandler relies on this.
            result.Sort((a, b) => a.Range.EndTime.CompareTo(b.Range.EndTime));
            // The Select is lazy, so each enumeration by the caller runs the conversion again.
            return result.Select(s => new PlaybackSequence(s.Range.StartTime, s.Range.EndTime));
        }
    }
}
