using Ixdalin.Dralevo.Rtsp.Common.Base;

namespace Ixdalin.Dralevo.Rtsp.Common.Responses;

/// <summary>
/// 200 OK listing the supported methods in the Public header field.
/// </summary>
public record OptionsResponse : Response
{
    public OptionsResponse(uint cSeq, string publicMethods)
        : base(
            new StatusLine(RtspVersion.RTSP10, StatusCode.OK),
            new Header(cSeq, Public: publicMethods),
            null)
    {
    }
}
