using Ixdalin.Dralevo.Rtsp.Common.Base;

namespace Ixdalin.Dralevo.Rtsp.Common.Responses;

/// <summary>
/// 200 OK with the session, whose timeout tells the client how often to send keep-alives.
/// </summary>
public record PlayResponse : Response
{
    public PlayResponse(uint cSeq, Session session)
        : base(
            new StatusLine(RtspVersion.RTSP10, StatusCode.OK),
            new Header(cSeq, Session: session),
            null)
    {
    }
}
