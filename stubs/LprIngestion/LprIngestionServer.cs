// Stand-in of the host's LPR ingestion endpoints, which the server role Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Server (LprConfigHandler) checks an LPR
// configuration against. HTTPS on 127.0.0.1 with a self-signed certificate made at start:
//   v1: POST <V1Address>/LprIngestion/Reads  - takes a read only with a bearer token this server issued, else 401;
//   v2: GET  <V2Address>/LprIngestion/token  - Basic auth against the credentials it was given: a bearer token as
//       JSON (deviceCookie, token, validMilliseconds, validUntil), else 401.
// Any other path answers 404. The base paths are the client's default addresses (Ixdalin.Dralevo.ForensicSearch.Common LprConfigViewModel).
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

using Stubs;

namespace LprIngestion;

public sealed class LprIngestionServer : IDisposable
{
    public const string PortVariable = "LPR_INGESTION_PORT";
    public const string UsernameVariable = "LPR_INGESTION_USERNAME";
    public const string PasswordVariable = "LPR_INGESTION_PASSWORD";
    public const int DefaultPort = 8443;
    public const string V1Path = "/api/v1/LprPlugin";
    public const string V2Path = "/LprPlugin/api/v2";

    private static readonly TimeSpan TokenLifetime = TimeSpan.FromHours(1);
    private readonly WebApplication app;
    private readonly string expectedBasic;
    private readonly ConcurrentDictionary<string, DateTime> tokens = new();
    private readonly TextWriter? log;

    /// <summary>A server on 127.0.0.1:<paramref name="port"/> (0: a free one, see <see cref="Port"/>) that accepts these credentials.</summary>
    public LprIngestionServer(int port, string username, string password, TextWriter? log = null)
    {
        this.expectedBasic = Convert.ToBase64String(Encoding.ASCII.GetBytes($"{username}:{password}"));
        this.log = log;
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        var certificate = SelfSignedCertificate.Create();
        builder.WebHost.ConfigureKestrel(o => o.Listen(IPAddress.Loopback, port, l => l.UseHttps(certificate)));
        this.app = builder.Build();
        this.app.Use(async (context, next) =>
        {
            await next(context);
            this.log?.WriteLine($"{context.Request.Method} {context.Request.Path} -> {context.Response.StatusCode}");
        });
        this.app.MapPost(V1Path + "/LprIngestion/Reads", this.Reads);
        this.app.MapGet(V2Path + "/LprIngestion/token", this.Token);
    }

    /// <summary>The port listened on, once started.</summary>
    public int Port { get; private set; }

    public string V1Address => $"https://127.0.0.1:{this.Port}{V1Path}";

    public string V2Address => $"https://127.0.0.1:{this.Port}{V2Path}";

    public void Start()
    {
        this.app.StartAsync().GetAwaiter().GetResult();
        this.Port = new Uri(this.app.Urls.First()).Port;
        this.log?.WriteLine($"LPR ingestion stand-in: v1 {this.V1Address}, v2 {this.V2Address}");
    }

    public void Dispose() => this.app.DisposeAsync().AsTask().GetAwaiter().GetResult();

    private IResult Reads(HttpRequest request)
    {
        var valid = AuthenticationHeaderValue.TryParse(request.Headers.Authorization, out var auth)
            && auth.Scheme == "Bearer" && auth.Parameter is { } token
            && this.tokens.TryGetValue(token, out var until) && until > DateTime.UtcNow;
        return valid ? Results.Accepted() : Results.Unauthorized();
    }

    private IResult Token(HttpRequest request, HttpResponse response)
    {
        if (!AuthenticationHeaderValue.TryParse(request.Headers.Authorization, out var auth)
            || auth.Scheme != "Basic" || auth.Parameter != this.expectedBasic)
        {
            response.Headers.WWWAuthenticate = "Basic realm=\"LprIngestion\"";
            return Results.Unauthorized();
        }

        var token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
        var validUntil = DateTime.UtcNow + TokenLifetime;
        this.tokens[token] = validUntil;
        return Results.Json(new
        {
            deviceCookie = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)),
            token,
            validMilliseconds = (int)TokenLifetime.TotalMilliseconds,
            validUntil,
        });
    }
}
