using Ixdalin.Dralevo.Rtsp.Common;

namespace Ixdalin.Dralevo.ForensicSearch.Infrastructure.ForensicSearch.Interfaces;

/// <summary>
/// Replays a camera's archived metadata as RTP packets.
/// </summary>
public interface IReplayClient : IDisposable
{
    /// <summary>Prepares reading the camera's metadata stream; false when the camera has none.</summary>
    bool CreateReader(Guid cameraGuid);

    Task ConnectAsync(CancellationToken ct);

    /// <summary>Sends the frames from <paramref name="time"/> to the end of the recording to <paramref name="packetWriter"/>.</summary>
    Task SeekAndPlayAsync(uint cseq, DateTime time, IInterleavedRtpSink packetWriter, CancellationToken ct);
}
