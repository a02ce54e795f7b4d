using System;
using System.Buffers.Binary;

namespace Ixdalin.Dralevo.Rtsp.Common.Rtp
{
   public readonly ref partial struct InterleavedRtpPacket
   {
      private const byte InterleavedMagic = (byte)'$';

      /// <summary>
      /// RFC 2326 section 10.12: '$', the channel, then the RTP packet length as 16-bit big endian.
      /// </summary>
      private void WriteInterleavedHeader(RtpPacket packet, byte channel)
      {
         buffer[0] = InterleavedMagic;
         buffer[1] = channel;
         BinaryPrimitives.WriteUInt16BigEndian(buffer.Slice(2), (ushort)packet.Data.Length);
      }
   }
}
