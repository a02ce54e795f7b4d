// Stand-in of the forensic search server (FSS) that the server role 009 drives: it listens on loopback for
// JSON-RPC over WebSocket with TLS (a self-signed certificate made at start) at the path the plug-in uses
// (wss://127.0.0.1:<port>/fss). Each connection gets its own JSON-RPC session (FssConnection).
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Microsoft.Extensions.Logging;

using Stubs;

namespace FssServer;

public sealed class ForensicSearchServer : IDisposable
{
    /// <summary>The path the plug-in connects to (009 FssSearchHandler).</summary>
    public const string Path = "/fss";

    /// <summary>The setting (environment variable) that the plug-in's AppSettings.JsonRpcPort is read from too.</summary>
    public const string PortVariable = "FSS_BIND_PORT";

    public const int DefaultPort = 5051;

    private const string WebSocketGuid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";

    private readonly TcpListener listener;
    private readonly X509Certificate2 certificate = SelfSignedCertificate.Create();
    private readonly ILogger? logger;
    private readonly CancellationTokenSource stopping = new();
    private readonly List<Task> connections = [];
    private Task? acceptLoop;
    private long lastTransactionId;

    /// <summary>A server on 127.0.0.1:<paramref name="port"/>; port 0 takes a free port (see <see cref="Port"/>).</summary>
    public ForensicSearchServer(int port = 0, ILogger? logger = null)
    {
        this.listener = new TcpListener(IPAddress.Loopback, port);
        this.logger = logger;
    }

    /// <summary>The port listened on, once started.</summary>
    public int Port => ((IPEndPoint)this.listener.LocalEndpoint).Port;

    /// <summary>The address the plug-in builds for this port.</summary>
    public Uri Uri => new($"wss://127.0.0.1:{this.Port}{Path}");

    public void Start()
    {
        this.listener.Start();
        this.acceptLoop = Task.Run(this.AcceptAsync);
        this.logger?.LogInformation("Forensic search server stand-in listening on {Uri}", this.Uri);
    }

    /// <summary>Stops listening, closes every connection (their searches end) and waits for them.</summary>
    public void Dispose()
    {
        if (this.stopping.IsCancellationRequested)
        {
            return;
        }

        this.stopping.Cancel();
        this.listener.Stop();
        this.acceptLoop?.Wait();
        Task[] running;
        lock (this.connections)
        {
            running = [.. this.connections];
        }

        Task.WaitAll(running);
        this.certificate.Dispose();
        this.stopping.Dispose();
    }

    private async Task AcceptAsync()
    {
        while (!this.stopping.IsCancellationRequested)
        {
            TcpClient client;
            try
            {
                client = await this.listener.AcceptTcpClientAsync(this.stopping.Token);
            }
            catch (Exception ex) when (ex is OperationCanceledException or SocketException or ObjectDisposedException)
            {
                return;
            }

            lock (this.connections)
            {
                this.connections.RemoveAll(t => t.IsCompleted);
                this.connections.Add(Task.Run(() => this.ServeAsync(client)));
            }
        }
    }

    private async Task ServeAsync(TcpClient client)
    {
        using (client)
        {
            try
            {
                await using var stream = new SslStream(client.GetStream());
                await stream.AuthenticateAsServerAsync(
                    new SslServerAuthenticationOptions { ServerCertificate = this.certificate }, this.stopping.Token);
                if (!await AcceptWebSocketAsync(stream, this.stopping.Token))
                {
                    return;
                }

                using var socket = WebSocket.CreateFromStream(stream, new WebSocketCreationOptions { IsServer = true });
                await new FssConnection(socket, () => (ulong)Interlocked.Increment(ref this.lastTransactionId), this.logger)
                    .RunAsync(this.stopping.Token);
            }
            catch (Exception ex) when (ex is IOException or WebSocketException or OperationCanceledException
                                           or System.Security.Authentication.AuthenticationException)
            {
                this.logger?.LogDebug(ex, "Connection closed");
            }
        }
    }

    /// <summary>
    /// Reads the HTTP upgrade request (RFC 6455 section 4.2) and answers 101 with the accept key; any other request
    /// gets 404.
    /// </summary>
    private static async Task<bool> AcceptWebSocketAsync(Stream stream, CancellationToken ct)
    {
        var request = new List<byte>();
        var one = new byte[1];
        while (!(request.Count >= 4 && request[^4] == '\r' && request[^3] == '\n' && request[^2] == '\r' && request[^1] == '\n'))
        {
            await stream.ReadExactlyAsync(one, ct);
            request.Add(one[0]);
        }

        var lines = Encoding.ASCII.GetString(request.ToArray()).Split("\r\n");
        var requestLine = lines[0].Split(' ');
        var key = lines.Skip(1)
            .Select(l => l.Split(':', 2))
            .Where(p => p.Length == 2 && p[0].Trim().Equals("Sec-WebSocket-Key", StringComparison.OrdinalIgnoreCase))
            .Select(p => p[1].Trim())
            .FirstOrDefault();

        string response;
        if (requestLine.Length == 3 && requestLine[0] == "GET" && requestLine[1].Split('?')[0] == Path && key != null)
        {
            var accept = Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(key + WebSocketGuid)));
            response = $"HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: {accept}\r\n\r\n";
        }
        else
        {
            response = "HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n";
            key = null;
        }

        await stream.WriteAsync(Encoding.ASCII.GetBytes(response), ct);
        await stream.FlushAsync(ct);
        return key != null;
    }
}
