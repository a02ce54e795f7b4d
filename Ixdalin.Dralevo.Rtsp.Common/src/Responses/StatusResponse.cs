using Ixdalin.Dralevo.Rtsp.Common.Base;

namespace Ixdalin.Dralevo.Rtsp.Common.Responses;

/// <summary>
/// A bodyless RTSP/1.0 response with any status code and the optional Session, Allow,
/// Unsupported and WWW-Authenticate header fields.
/// </summary>
public record StatusResponse : Response
{
    public StatusResponse(StatusCode statusCode, uint cSeq, Session? session = null, string? allow = null,
        string? unsupported = null, DigestWwwAuthenticateResponse? wwwAuthenticate = null)
        : base(
            new StatusLine(RtspVersion.RTSP10, statusCode),
            new Header(cSeq, Allow: allow, Session: session, Unsupported: unsupported, WwwAuthenticate: wwwAuthenticate),
            null)
    {
    }
}
