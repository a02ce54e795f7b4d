// Stand-in of the forensic search server (FSS) that the server role Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Server drives: it listens on loopback for
// JSON-RPC over WebSocket with TLS (a self-signed certificate made at start) at the path the plug-in uses
// (wss://127.0.0.1:<port>/fss), on ASP.NET Core like the LPR ingestion stand-in. Each connection gets its own
// JSON-RPC session (FssConnection); any other request answers 404.
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

using Stubs;

namespace FssServer;

public sealed class ForensicSearchServer : IDisposable
{
    /// <summary>The path the plug-in connects to (Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Server FssSearchHandler).</summary>
    public const string Path = "/fss";

    /// <summary>The setting (environment variable) that the plug-in's AppSettings.JsonRpcPort is read from too.</summary>
    public const string PortVariable = "FSS_BIND_PORT";

    public const int DefaultPort = 5051;

    private readonly WebApplication app;
    private readonly ILogger? logger;
    private long lastTransactionId;

    /// <summary>A server on 127.0.0.1:<paramref name="port"/>; port 0 takes a free port (see <see cref="Port"/>).</summary>
    public ForensicSearchServer(int port = 0, ILogger? logger = null)
    {
        this.logger = logger;
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        var certificate = SelfSignedCertificate.Create();
        builder.WebHost.ConfigureKestrel(o => o.Listen(IPAddress.Loopback, port, l => l.UseHttps(certificate)));
        this.app = builder.Build();
        this.app.UseWebSockets();
        this.app.Map(Path, this.ServeAsync);
    }

    /// <summary>The port listened on, once started.</summary>
    public int Port { get; private set; }

    /// <summary>The address the plug-in builds for this port.</summary>
    public Uri Uri => new($"wss://127.0.0.1:{this.Port}{Path}");

    public void Start()
    {
        this.app.StartAsync().GetAwaiter().GetResult();
        this.Port = new Uri(this.app.Urls.First()).Port;
        this.logger?.LogInformation("Forensic search server stand-in listening on {Uri}", this.Uri);
    }

    /// <summary>
    /// Stops listening, closes every connection (ApplicationStopping ends their JSON-RPC sessions, and so their
    /// searches) and waits for them.
    /// </summary>
    public void Dispose()
    {
        this.app.StopAsync().GetAwaiter().GetResult();
        this.app.DisposeAsync().AsTask().GetAwaiter().GetResult();
    }

    private async Task ServeAsync(HttpContext context)
    {
        if (!context.WebSockets.IsWebSocketRequest)
        {
            context.Response.StatusCode = StatusCodes.Status404NotFound;
            return;
        }

        using var socket = await context.WebSockets.AcceptWebSocketAsync();
        await new FssConnection(socket, () => (ulong)Interlocked.Increment(ref this.lastTransactionId), this.logger)
            .RunAsync(this.app.Lifetime.ApplicationStopping);
    }
}
