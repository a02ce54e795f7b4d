using System;
using System.Buffers.Binary;

namespace Ixdalin.Dralevo.Rtsp.Common.Rtp
{
   /// <summary>
   /// An RTP packet (RFC 3550) kept as its wire bytes: the 12-byte fixed header without CSRC list,
   /// an optional header extension, then the payload. SSRC stays 0.
   /// </summary>
   public sealed class RtpPacket
   {
      private const int FixedHeaderLength = 12;
      private const int ExtensionHeaderLength = 4;

      private readonly byte[] buffer;
      private readonly int extensionLength;

      public RtpPacket(byte payloadType, byte[] payload)
         : this(payloadType, payload, 0, 0)
      {
      }

      /// <summary>
      /// With extensionWords above 0 the X bit is set and a header extension of the given profile
      /// with that many zeroed 32-bit words is placed between the fixed header and the payload.
      /// </summary>
      internal RtpPacket(byte payloadType, byte[] payload, ushort extensionProfile, ushort extensionWords)
      {
         extensionLength = extensionWords > 0 ? ExtensionHeaderLength + 4 * extensionWords : 0;
         buffer = new byte[FixedHeaderLength + extensionLength + payload.Length];

         // Version 2, no padding, no CSRC.
         buffer[0] = (byte)(extensionLength > 0 ? 0x90 : 0x80);
         buffer[1] = (byte)(payloadType & 0x7F);
         if (extensionLength > 0)
         {
            BinaryPrimitives.WriteUInt16BigEndian(buffer.AsSpan(FixedHeaderLength), extensionProfile);
            BinaryPrimitives.WriteUInt16BigEndian(buffer.AsSpan(FixedHeaderLength + 2), extensionWords);
         }

         payload.CopyTo(buffer, FixedHeaderLength + extensionLength);
      }

      public ReadOnlySpan<byte> Data => buffer;

      public bool Marker
      {
         get => (buffer[1] & 0x80) != 0;
         set => buffer[1] = (byte)(value ? buffer[1] | 0x80 : buffer[1] & 0x7F);
      }

      public ushort SequenceNumber
      {
         get => BinaryPrimitives.ReadUInt16BigEndian(buffer.AsSpan(2));
         set => BinaryPrimitives.WriteUInt16BigEndian(buffer.AsSpan(2), value);
      }

      /// <summary>
      /// The RTP timestamp, in units of the payload's clock rate.
      /// </summary>
      public uint Clock
      {
         get => BinaryPrimitives.ReadUInt32BigEndian(buffer.AsSpan(4));
         set => BinaryPrimitives.WriteUInt32BigEndian(buffer.AsSpan(4), value);
      }

      /// <summary>
      /// The profile-defined words of the header extension (after profile and length); empty when
      /// the packet has none.
      /// </summary>
      internal Span<byte> ExtensionData => extensionLength > 0
         ? buffer.AsSpan(FixedHeaderLength + ExtensionHeaderLength, extensionLength - ExtensionHeaderLength)
         : Span<byte>.Empty;

      internal ushort ExtensionProfile => extensionLength > 0
         ? BinaryPrimitives.ReadUInt16BigEndian(buffer.AsSpan(FixedHeaderLength))
         : (ushort)0;
   }
}
