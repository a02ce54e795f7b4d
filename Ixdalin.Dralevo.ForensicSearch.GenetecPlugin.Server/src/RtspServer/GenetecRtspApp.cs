using System.Net;
using System.Web;
using Ixdalin.Dralevo.ForensicSearch.Infrastructure.ForensicSearch.Interfaces;
using Ixdalin.Dralevo.Rtsp.Common;
using Ixdalin.Dralevo.Rtsp.Common.Base;
using Ixdalin.Dralevo.RtspMetadataServer;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Dralevo.ForensicSearch.Infrastructure.ForensicSearch.RtspServer;

/// <summary>
/// The app of the role's RTSP metadata server. A session replays the archived VCD metadata of the
/// camera its URL names (camera_id, see IArchiveCommunicator.GetRtspUriFor).
/// </summary>
internal sealed class GenetecRtspApp(IServiceScopeFactory scopeFactory, ILoggerFactory loggerFactory) : IRtspApp
{
    public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(60);

    public IRtspSession CreateSession(Uri url, IRtspSink rtspSink, IInterleavedRtpSink rtpSink, IPEndPoint localEndPoint, IPEndPoint remoteEndPoint, IEnumerable<NetworkCredential> credentials) =>
        new RtspSession(
            new ReplayPacketSource(url, scopeFactory, loggerFactory.CreateLogger<ReplayPacketSource>()),
            rtspSink,
            rtpSink,
            new RtspSessionInfo(this.Timeout, localEndPoint, remoteEndPoint),
            credentials,
            loggerFactory.CreateLogger<RtspSession>());
}

/// <summary>
/// Replays one camera's archive through an <see cref="IReplayClient"/> (one per connection, from
/// its own service scope). A seek starts a replay in the background; the next one starts when the
/// previous has stopped.
/// </summary>
internal sealed class ReplayPacketSource(Uri url, IServiceScopeFactory scopeFactory, ILogger<ReplayPacketSource> logger) : IPacketSource
{
    private readonly Guid cameraId = Guid.TryParse(HttpUtility.ParseQueryString(url.Query)["camera_id"], out var id) ? id : Guid.Empty;
    private readonly object gate = new();
    private IServiceScope? scope;
    private IReplayClient? replayClient;
    private IInterleavedRtpSink? sink;
    private CancellationTokenSource? playing;
    private Task replay = Task.CompletedTask;

    public Uri Url { get; } = url;

    /// <summary>One metadata stream, payload type 98 (as the replay client sends), 90 kHz clock.</summary>
    public string MediaInfo => "m=application 0 RTP/AVP 98\na=rtpmap:98 vnd.onvif.metadata/90000\n";

    /// <summary>Any time; the reader starts at the first frame at or after it.</summary>
    public TimeRange ValidRange { get; } = new(DateTime.MinValue, DateTime.MaxValue);

    /// <summary>ONVIF replay: the packets carry the replay header extension.</summary>
    public HashSet<string> SupportedFeatures { get; } = ["onvif-replay"];

    public bool Connect(IInterleavedRtpSink packetSink)
    {
        this.Disconnect();
        var newScope = scopeFactory.CreateScope();
        var client = newScope.ServiceProvider.GetRequiredService<IReplayClient>();
        try
        {
            if (!client.CreateReader(this.cameraId))
            {
                newScope.Dispose();
                return false;
            }

            client.ConnectAsync(CancellationToken.None).GetAwaiter().GetResult();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Could not open the archive of camera {CameraId}", this.cameraId);
            newScope.Dispose();
            return false;
        }

        lock (this.gate)
        {
            this.scope = newScope;
            this.replayClient = client;
            this.sink = packetSink;
        }

        return true;
    }

    public void Seek(uint cseq, DateTime timeUtc, double speed)
    {
        lock (this.gate)
        {
            if (this.replayClient is not { } client || this.sink is not { } target)
            {
                throw new InvalidOperationException("The packet source is not connected");
            }

            this.playing?.Cancel();
            var cts = this.playing = new CancellationTokenSource();
            this.replay = this.replay
                .ContinueWith(_ => client.SeekAndPlayAsync(cseq, timeUtc, target, cts.Token), CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default)
                .Unwrap()
                .ContinueWith(t => logger.LogDebug(t.Exception, "Replay of camera {CameraId} from {Time} ended", this.cameraId, timeUtc), TaskScheduler.Default);
        }
    }

    public void Disconnect()
    {
        lock (this.gate)
        {
            this.playing?.Cancel();
            var oldScope = this.scope;
            // The reader is released once its replay has stopped.
            this.replay = this.replay.ContinueWith(_ => oldScope?.Dispose(), TaskScheduler.Default);
            this.scope = null;
            this.replayClient = null;
            this.sink = null;
            this.playing = null;
        }
    }
}
