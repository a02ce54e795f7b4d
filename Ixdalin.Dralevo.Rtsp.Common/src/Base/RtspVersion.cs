/*
 * Names protocol versions, each tagged with its version text, such as RTSP/1.0.
 */
using Ixdalin.Dralevo.Rtsp.Common.Attributes;

namespace Ixdalin.Dralevo.Rtsp.Common.Base
{
    public enum RtspVersion
    {
        [RtspPropertyName("RTSP/1.0")]
        RTSP10,
        [RtspPropertyName("RTSP/2.0")]
        RTSP20
    }
}
