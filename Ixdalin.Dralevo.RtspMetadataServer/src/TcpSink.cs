using System.IO;
using System.Text;
using Ixdalin.Dralevo.Rtsp.Common;
using Ixdalin.Dralevo.Rtsp.Common.Base;
using Ixdalin.Dralevo.Rtsp.Common.Rtp;
using Ixdalin.Dralevo.Rtsp.Common.Rtsp;

namespace Ixdalin.Dralevo.RtspMetadataServer;

/// <summary>
/// Writes RTSP messages and interleaved RTP packets to one client connection. Responses come from
/// the request thread and packets from the packet source, so each write is done under a lock and
/// the two never mix on the wire.
/// </summary>
internal sealed class TcpSink : IRtspSink, IInterleavedRtpSink
{
    private readonly Stream m_stream;
    private readonly object m_lock = new();

    public TcpSink(Stream stream)
    {
        m_stream = stream;
    }

    public byte Channel { get; set; }

    public void Send(Message message)
    {
        Write(Encoding.UTF8.GetBytes(RtspSerializer.Serialize(message)));
    }

    public void Send(RtpPacket packet)
    {
        Write(new InterleavedRtpPacket(packet, Channel).Data);
    }

    private void Write(ReadOnlySpan<byte> data)
    {
        lock (m_lock)
        {
            m_stream.Write(data);
            m_stream.Flush();
        }
    }
}
