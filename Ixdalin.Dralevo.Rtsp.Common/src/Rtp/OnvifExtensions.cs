using System;
using System.Buffers.Binary;
using Ixdalin.Dralevo.Rtsp.Common.Extensions;

namespace Ixdalin.Dralevo.Rtsp.Common.Rtp
{
   /// <summary>
   /// The ONVIF replay header extension (ONVIF Streaming Specification): profile 0xABAC, length 3,
   /// then a 64-bit NTP timestamp, one byte of C/E/D/T flags (see OnvifMarker), the low byte of the
   /// request's CSeq and two bytes of padding.
   /// </summary>
   public static class OnvifExtensions
   {
      private const ushort OnvifProfile = 0xABAC;
      private const ushort OnvifExtensionWords = 3;
      private const int FlagsOffset = 8;
      private const int CseqOffset = 9;

      public static RtpPacket CreateWithOnvifExtension(byte payloadType, byte[] data)
         => new RtpPacket(payloadType, data, OnvifProfile, OnvifExtensionWords);

      public static void SetOnvifTimestamp(this RtpPacket packet, DateTime timeUtc)
      {
         var ntpTime = timeUtc.ToNtpTime();
         var extension = GetOnvifExtension(packet);
         BinaryPrimitives.WriteUInt32BigEndian(extension, ntpTime.Seconds);
         BinaryPrimitives.WriteUInt32BigEndian(extension.Slice(4), ntpTime.Fraction);
      }

      public static void SetOnvifCseq(this RtpPacket packet, byte cseq)
         => GetOnvifExtension(packet)[CseqOffset] = cseq;

      public static void SetOnvifFlag(this RtpPacket packet, OnvifMarker flag, bool value)
      {
         var extension = GetOnvifExtension(packet);
         extension[FlagsOffset] = (byte)(value ? extension[FlagsOffset] | (byte)flag : extension[FlagsOffset] & ~(byte)flag);
      }

      private static Span<byte> GetOnvifExtension(RtpPacket packet)
      {
         if (packet.ExtensionProfile != OnvifProfile)
            throw new InvalidOperationException("Packet has no ONVIF header extension");

         return packet.ExtensionData;
      }
   }
}
