using Ixdalin.Dralevo.Rtsp.Common.Base;

namespace Ixdalin.Dralevo.Rtsp.Common.Responses;

/// <summary>
/// 200 OK carrying the session description; Content-Type and Content-Length come from the body.
/// </summary>
public record DescribeResponse : Response
{
    public DescribeResponse(uint cSeq, SessionDescription sessionDescription)
        : base(
            new StatusLine(RtspVersion.RTSP10, StatusCode.OK),
            new Header(cSeq, ContentLength: sessionDescription.ContentLength, ContentType: sessionDescription.ContentType),
            sessionDescription)
    {
    }
}
