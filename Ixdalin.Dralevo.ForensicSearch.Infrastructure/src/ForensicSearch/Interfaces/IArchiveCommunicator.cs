using Ixdalin.Dralevo.ForensicSearch.Infrastructure.ForensicSearch.Models;

namespace Ixdalin.Dralevo.ForensicSearch.Infrastructure.ForensicSearch.Interfaces;

/// <summary>
/// The archive of the video-management system, as the searches need it.
/// </summary>
public interface IArchiveCommunicator
{
    /// <summary>The camera's VCD metadata stream, or Guid.Empty when it has none.</summary>
    Guid GetIxdalinVcdMetaDataStreamFor(Guid cameraGuid);

    /// <summary>The recorded sequences of the stream in the time range, ordered by end time.</summary>
    Task<IEnumerable<PlaybackSequence>> QuerySequencesAsync(Guid cameraGuid, Guid streamGuid, DateTime startTimeUtc, DateTime endTimeUtc, CancellationToken ct);

    /// <summary>The URL of the role's RTSP metadata server that replays the camera's recording for the query.</summary>
    Uri GetRtspUriFor(int messageId, Guid cameraGuid);
}
