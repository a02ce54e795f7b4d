/*
 * Builds one buffer holding a four-byte interleaved header, written by WriteInterleavedHeader from
 * the packet and channel, followed by a copy of the RTP packet's data, exposed read-only as Data.
 */
using System;
using System.Buffers.Binary;

namespace Ixdalin.Dralevo.Rtsp.Common.Rtp
{
   public readonly ref partial struct InterleavedRtpPacket
   {
      private const ushort InterleavedHeaderLength = 4;

      private readonly Span<byte> buffer;

      public InterleavedRtpPacket(RtpPacket packet, byte channel = 0)
      {
         buffer = new byte[InterleavedHeaderLength + packet.Data.Length];
         WriteInterleavedHeader(packet, channel);
         packet.Data.CopyTo(buffer.Slice(InterleavedHeaderLength));
      }

      public ReadOnlySpan<byte> Data => buffer;
   }
}
