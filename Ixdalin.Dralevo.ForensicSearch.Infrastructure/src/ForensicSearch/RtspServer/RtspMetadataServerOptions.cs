using System.Net;

namespace Ixdalin.Dralevo.ForensicSearch.Infrastructure.ForensicSearch.RtspServer;

/// <summary>
/// Settings of the RTSP metadata server that AddRtspMetadataServer registers.
/// </summary>
public sealed class RtspMetadataServerOptions
{
    /// <summary>Where the server listens.</summary>
    public IPEndPoint Endpoint { get; set; } = new(IPAddress.Loopback, 0);

    /// <summary>The credentials it accepts (digest authentication); none turns authentication off.</summary>
    public IEnumerable<NetworkCredential> Credentials { get; set; } = [];

    /// <summary>Whether it serves TLS, with a self-signed certificate.</summary>
    public bool UseTls { get; set; }
}
