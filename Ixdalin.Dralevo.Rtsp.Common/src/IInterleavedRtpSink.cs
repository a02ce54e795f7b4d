/*
 * Receives RTP packets for one interleaved channel number, which callers may set.
 */
using Ixdalin.Dralevo.Rtsp.Common.Rtp;

namespace Ixdalin.Dralevo.Rtsp.Common
{
    public interface IInterleavedRtpSink
    {
        byte Channel { get; set; }
        void Send(RtpPacket packet);
    }
}
