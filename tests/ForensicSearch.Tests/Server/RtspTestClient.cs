using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Ixdalin.Dralevo.Rtsp.Common.Base;
using Ixdalin.Dralevo.Rtsp.Common.Requests;
using Ixdalin.Dralevo.Rtsp.Common.Responses;
using Ixdalin.Dralevo.Rtsp.Common.Rtsp;

namespace ForensicSearch.Tests.Server;

/// <summary>
/// A small RTSP client over TLS (any certificate) for the role's metadata server: sends requests, answers the digest
/// challenge with a credential, and reads the interleaved RTP frames that follow PLAY.
/// </summary>
public sealed class RtspTestClient : IDisposable
{
    private readonly TcpClient tcp;
    private readonly SslStream stream;
    private uint cseq;
    private uint nonceCount;

    public RtspTestClient(int port)
    {
        this.tcp = new TcpClient("127.0.0.1", port) { ReceiveTimeout = 10000 };
        this.stream = new SslStream(this.tcp.GetStream(), false, (_, _, _, _) => true);
        this.stream.AuthenticateAsClient("localhost");
    }

    /// <summary>The last challenge the server sent (401).</summary>
    public DigestWwwAuthenticateResponse? Challenge { get; private set; }

    /// <summary>The credential to answer the challenge with; requests go without Authorization while null.</summary>
    public NetworkCredential? Credential { get; set; }

    public Response Send(RtspMethod method, Uri uri, Header? header = null)
    {
        header = (header ?? new Header(0)) with { CSeq = ++this.cseq, Authorization = this.Authorize(method, uri) };
        var bytes = Encoding.UTF8.GetBytes(RtspSerializer.Serialize(new Request(new RequestLine(method, uri, RtspVersion.RTSP10), header, null)));
        this.stream.Write(bytes);
        var response = RtspSerializer.Deserialize<Response>(Encoding.UTF8.GetString(this.ReadFrame()!));
        this.Challenge = response.Header.WwwAuthenticate ?? this.Challenge;
        return response;
    }

    /// <summary>The next interleaved frame's RTP packet.</summary>
    public byte[] ReadRtp() => this.ReadFrame(interleaved: true)!;

    public void Dispose()
    {
        this.stream.Dispose();
        this.tcp.Dispose();
    }

    /// <summary>The answer to a digest challenge as RFC 2617 says (qop=auth), with nonce count <paramref name="nc"/>.</summary>
    public static DigestAuthorizationRequest Digest(NetworkCredential credential, DigestWwwAuthenticateResponse challenge, RtspMethod method, Uri uri, uint nc)
    {
        static string Md5(string s) => Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(s)));
        var ha1 = Md5($"{credential.UserName}:{challenge.Realm}:{credential.Password}");
        var ha2 = Md5($"{method}:{uri}");
        var response = Md5($"{ha1}:{challenge.Nonce}:{nc:x8}:cnonce{nc}:auth:{ha2}");
        return new DigestAuthorizationRequest(credential.UserName, challenge.Realm, challenge.Nonce, uri.ToString(), "auth", nc, $"cnonce{nc}", response, challenge.Opaque);
    }

    private DigestAuthorizationRequest? Authorize(RtspMethod method, Uri uri) =>
        this.Credential is null || this.Challenge is not { } challenge ? null : Digest(this.Credential, challenge, method, uri, ++this.nonceCount);

    /// <summary>An RTSP message (header and body) or, when <paramref name="interleaved"/>, the payload of a '$' frame.</summary>
    private byte[]? ReadFrame(bool interleaved = false)
    {
        var first = this.stream.ReadByte();
        if (first == '$')
        {
            var head = new byte[3];
            this.stream.ReadExactly(head);
            var payload = new byte[(head[1] << 8) | head[2]];
            this.stream.ReadExactly(payload);
            return interleaved ? payload : this.ReadFrame();
        }

        var message = new List<byte> { (byte)first };
        while (message.Count < 4 || !message[^4..].SequenceEqual("\r\n\r\n"u8.ToArray()))
        {
            message.Add((byte)this.stream.ReadByte());
        }

        var text = Encoding.UTF8.GetString([.. message]);
        var length = text.Split("\r\n").FirstOrDefault(l => l.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)) is { } line
            ? int.Parse(line["Content-Length:".Length..])
            : 0;
        var body = new byte[length];
        this.stream.ReadExactly(body);
        return interleaved ? this.ReadFrame(true) : [.. message, .. body];
    }
}
