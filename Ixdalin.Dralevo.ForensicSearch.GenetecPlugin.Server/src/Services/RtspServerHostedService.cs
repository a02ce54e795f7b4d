/*
 * Ties the RTSP server's lifetime to the host. On start, the single RTSP app is registered under
 * an empty name before the server is started. On stop, the server is shut down. Both methods
 * finish their work synchronously and return completed tasks, so the cancellation tokens are not
 * used.
 */
using System.Threading;
using System.Threading.Tasks;

using Ixdalin.Dralevo.Rtsp.Common;
using Ixdalin.Dralevo.RtspMetadataServer;

using Microsoft.Extensions.Hosting;

namespace Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Server.Services;

/// <summary>
/// Starts and stops the RTSP server
/// </summary>
internal sealed class RtspServerHostedService : IHostedService
{
    private readonly RtspServer _rtspServer;
    private readonly IRtspApp _rtspApp;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="rtspServer"></param>
    /// <param name="rtspApp"></param>
    public RtspServerHostedService(RtspServer rtspServer, IRtspApp rtspApp)
    {
        _rtspServer = rtspServer;
        _rtspApp = rtspApp;
    }

    /// <inheritdoc />
    public Task StartAsync(CancellationToken cancellationToken)
    {
        _rtspServer.Dispatcher.RegisterRtspApp(string.Empty, _rtspApp);
        _rtspServer.Startup();

        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public Task StopAsync(CancellationToken cancellationToken)
    {
        _rtspServer.Shutdown();

        return Task.CompletedTask;
    }
}
