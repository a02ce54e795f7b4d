using Ixdalin.Dralevo.Rtsp.Common.Base;

namespace Ixdalin.Dralevo.Rtsp.Common.Responses;

/// <summary>
/// 200 OK with the new session and the transport that was set up.
/// </summary>
public record SetupResponse : Response
{
    public SetupResponse(uint cSeq, Session session, Transport transport)
        : base(
            new StatusLine(RtspVersion.RTSP10, StatusCode.OK),
            new Header(cSeq, Session: session, Transport: transport),
            null)
    {
    }
}
