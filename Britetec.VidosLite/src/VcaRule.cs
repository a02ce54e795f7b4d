/*
 * Wraps the byte payloads of several video-analysis configuration tags as typed properties. Each
 * class reads and writes fields at fixed or length-prefixed offsets in the inherited payload
 * array, and many setters then call parent?.FlushCache() so an enclosing container rebuilds its
 * serialized bytes. The tamper tags share a layout in which payload[0] counts the enable-flag
 * bytes and the sensitivity, cycle-time and global-change fields follow them. Two tamper variants
 * hand the remaining bytes to nested mask objects. The container tag parses a nested configuration
 * and regenerates its payload lazily after a flush. The capability, script and detector-name tags
 * decode counted element lists, optionally gzip-compressed script text, and a length-prefixed name
 * followed by detector ids.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;

namespace Britetec.VidosLite {
    /// <summary>
    /// Reuses the fire-detection layout unchanged; only the printed label and the default tag id
    /// differ from the base class.
    /// </summary>
    public class VcaConfigSmokeDetection : VcaConfigFireDetection {
        public override string Print(uint maxlength) {
            return "Smoke Detection: " + base.Print(maxlength);
        }

        public VcaConfigSmokeDetection(VcaConfigTag tag) : base(tag) {
        }

        public VcaConfigSmokeDetection()
            : base(TagID.SmokeDetectionSettings) {
        }
    }

    /// <summary>
    /// Shared layout of the newer tamper tags, with N = payload[0]: flag bytes at 1..N,
    /// reference-check sensitivity at N+1, cycle time at N+2..N+3, global-change sensitivity at
    /// N+4. Subclasses read nested mask data starting at N+5.
    /// </summary>
    public class VcaConfigTamperBase : VcaConfigTag {
        public VcaConfigTamperBase(VcaConfigTag tag) : base(tag) {}

        /// <summary>
        /// Each field goes on its own tab-indented line after the base description. The result ends
        /// with a newline and two tabs, so text that subclasses append starts at that indentation.
        /// </summary>
        public override string Print(uint maxlength) {
            return base.Print(maxlength) + "\n\t\tReference Image check: "
                + (ReferenceImageCheck ? "enabled" : "disabled")
                + "\n\t\t\tSensitivity (1-100): " + ReferenceCheckSensitivity.ToString()
                + "\n\t\t\tTrigger delay: " + ReferenceCheckCycleTime.ToString() + " [s]"
                + "\n\t\tGlobal scene change (1-100): " + GlobalChangeSensitivity.ToString() + "\n\t\t";
        }

        /// <summary>
        /// Clamps the declared flag count in payload[0] to the bytes actually present after it.
        /// Example: in a 10-byte payload, payload[0] = 3 gives 3 and payload[0] = 20 gives 9. A
        /// null or single-byte payload gives 0.
        /// </summary>
        public uint BytesForEnableFlags {
            get {
                if (payload != null && payload.Length > 1)
                    return payload[0] >= payload.Length - 1 ? ((uint)payload.Length - 1) : payload[0];
                return 0;
            }
        }

        /// <summary>
        /// First flag byte. When no flag byte exists it reads as 0 and writes are dropped, but the
        /// parent is still flushed.
        /// </summary>
        public byte DefaultEnableFlags {
            get {
                if (BytesForEnableFlags >= 1)
                    return payload[1];
                return 0;
            }
            set {
                if (BytesForEnableFlags >= 1)
                    payload[1] = value;
                parent?.FlushCache();
            }
        }

        /// <summary>
        /// Defined only when at least two flag bytes exist; with fewer it reads false and ignores
        /// writes.
        /// </summary>
        public bool ReferenceImageCheckModeNewStructure {
            get {
                return BytesForEnableFlags >= 2 && GetBit(2, 7);
            }
            set {
                if (BytesForEnableFlags >= 2) {
                    SetBit(2, 7, value);
                }
            }
        }

        /// <summary>
        /// Located through the raw payload[0], not the clamped BytesForEnableFlags, so a flag count
        /// that overstates the payload makes this index run past the end and throw
        /// IndexOutOfRangeException. Values above 255 keep only their low byte on write.
        /// </summary>
        public uint ReferenceCheckSensitivity {
            get {
                return payload[payload[0] + 1];
            }
            set {
                payload[payload[0] + 1] = (byte)value;
                parent?.FlushCache();
            }
        }

        /// <summary>
        /// Two-byte field at payload[0] + 2, read and written through the base GetUInt and SetUInt
        /// helpers.
        /// </summary>
        public uint ReferenceCheckCycleTime {
            get {
                return GetUInt(payload[0] + 2u, 2);
            }
            set {
                SetUInt(payload[0] + 2u, 2, value);
            }
        }

        /// <summary>
        /// The byte after the cycle time. Writes truncate to a byte, e.g. 300 is stored as 44.
        /// </summary>
        public uint GlobalChangeSensitivity {
            get {
                return payload[payload[0] + 4];
            }
            set {
                payload[payload[0] + 4] = (byte)value;
                parent?.FlushCache();
            }
        }

        /// <summary>
        /// Uses the first flag byte without checking that a flag byte exists, unlike
        /// DefaultEnableFlags.
        /// </summary>
        public bool ReferenceImageCheck {
            get {
                return GetBit(1, 0);
            }
            set {
                SetBit(1, 0, value);
            }
        }
    }

    /// <summary>
    /// Treats everything after the fixed tamper fields as a sensitive-area sub-tag.
    /// </summary>
    public class VcaConfigTamperDetection4 : VcaConfigTamperBase {
        public VcaConfigTamperDetection4(VcaConfigTag tag) : base(tag) { }

        public VcaSensitiveArea SensitiveArea { get {
                // Builds a new sub-tag object on every access, with tag id 0x4D, covering the
                // payload from BytesForEnableFlags + 5 to its end. Example: 2 flag bytes in a
                // 20-byte payload give bytes 7 to 19, which is 13 bytes.
                return new VcaSensitiveArea(new VcaConfigTag(0x4D, payload, BytesForEnableFlags + 5, (uint)(payload.Length - BytesForEnableFlags - 5)));
            }
        }

        /// <summary>
        /// Appends the sensitive-area text after the shared tamper fields printed by the base
        /// class.
        /// </summary>
        public override string Print(uint maxlength) {
            return base.Print(maxlength) + SensitiveArea.ToString();
        }
    }

    /// <summary>
    /// Same fixed tamper fields as its base class, followed by a polygon-based sensitivity mask
    /// instead of a sensitive area.
    /// </summary>
    public class VcaConfigTamperDetection3 : VcaConfigTamperBase {
        public VcaConfigTamperDetection3(VcaConfigTag tag) : base(tag) { }

        public VcaSensitivityMaskPolygonBased SensitivityMask {
            get {
                // Same offset arithmetic as the sensitive area of the variant above, but wrapped
                // as tag 0x44 and parsed as a polygon mask. A new wrapper is created on each
                // access.
                return new VcaSensitivityMaskPolygonBased(new VcaConfigTag(0x44, payload, BytesForEnableFlags + 5, (uint)(payload.Length - BytesForEnableFlags - 5)));
            }
        }

        public override string Print(uint maxlength) {
            return base.Print(maxlength) + SensitivityMask.ToString();
        }
    }

    /// <summary>
    /// Older tamper layout with an inline cell-grid mask. After the shared fields come CellsX at
    /// N+5, CellsY at N+6, a packed mask of CellsX*CellsY bits from N+7, then the optional StepX,
    /// StepY, StartX and StartY bytes.
    /// </summary>
    public class VcaConfigTamperDetection2 : VcaConfigTag {
        public VcaConfigTamperDetection2(VcaConfigTag tag) : base(tag) {
        }

        /// <summary>
        /// Packs bits most-significant first: bit 0 lands in bit 7 of bytes[index], and bit 8 in
        /// bit 7 of the next byte. It returns false without writing anything when the rounded-up
        /// byte count does not fit, e.g. 10 bits need 2 bytes. Bits of the last byte beyond
        /// bits.Count keep their old values.
        /// </summary>
        public static bool CopyToByteArray(BitArray bits, byte[] bytes, int index) {
            if ((bits.Count + 7) / 8 + index > bytes.Length)
                return false;
            int byteindex = index;
            int count = 0;
            for (int i = 0; i < bits.Count; ++i) {
                // Each bit is set or cleared explicitly, so whatever was in the touched bits
                // before is overwritten.
                if (bits[i])
                    bytes[byteindex] |= (byte)(1 << (7 - count));
                else
                    bytes[byteindex] &= (byte)~(1 << (7 - count));
                ++count;
                if (count == 8) {
                    count = 0;
                    ++byteindex;
                }
            }
            return true;
        }

        /// <summary>
        /// Same flag-count clamp as VcaConfigTamperBase. This class derives from VcaConfigTag
        /// directly, so the logic is repeated here.
        /// </summary>
        public uint BytesForEnableFlags { get {
                if (payload != null && payload.Length > 1)
                    return payload[0] >= payload.Length - 1 ? ((uint)payload.Length - 1) : payload[0];
                return 0;
            }
        }

        public byte DefaultEnableFlags {
            get {
                if (BytesForEnableFlags >= 1)
                    return payload[1];
                return 0;
            }
            set {
                if (BytesForEnableFlags >= 1)
                    payload[1] = value;
                parent?.FlushCache();
            }
        }

        /// <summary>
        /// Reads false and ignores writes unless at least two flag bytes exist.
        /// </summary>
        public bool ReferenceImageCheckModeNewStructure {
            get {
                return BytesForEnableFlags >= 2 && GetBit(2, 7);
            }
            set {
                if (BytesForEnableFlags >= 2) {
                    SetBit(2, 7, value);
                }
            }
        }

        /// <summary>
        /// Offsets from here on use the raw payload[0], as in VcaConfigTamperBase.
        /// </summary>
        public uint ReferenceCheckSensitivity {
            get {
                return payload[payload[0] + 1];
            }
            set {
                payload[payload[0] + 1] = (byte)value;
                parent?.FlushCache();
            }
        }

        /// <summary>
        /// Two bytes at payload[0] + 2, handled by the base GetUInt and SetUInt helpers.
        /// </summary>
        public uint ReferenceCheckCycleTime {
            get {
                return GetUInt(payload[0] + 2u, 2);
            }
            set {
                SetUInt(payload[0] + 2u, 2, value);
            }
        }

        public uint GlobalChangeSensitivity {
            get {
                return payload[payload[0] + 4];
            }
            set {
                payload[payload[0] + 4] = (byte)value;
                parent?.FlushCache();
            }
        }

        public bool ReferenceImageCheck {
            get {
                return GetBit(1, 0);
            }
            set {
                SetBit(1, 0, value);
            }
        }

        /// <summary>
        /// Grid width in cells. Together with CellsY it sets the mask length, so changing either
        /// one moves where Mask ends and where StepX through StartY are read.
        /// </summary>
        public byte CellsX {
            get {
                return payload[payload[0] + 5];
            }
            set {
                payload[payload[0] + 5] = value;
                parent?.FlushCache();
            }
        }

        /// <summary>
        /// Grid height in cells; see CellsX for how it shifts the later fields.
        /// </summary>
        public byte CellsY {
            get {
                return payload[payload[0] + 6];
            }
            set {
                payload[payload[0] + 6] = value;
                parent?.FlushCache();
            }
        }

        /// <summary>
        /// Reverses the bit order of a byte without a loop. Two products on 64-bit longs spread
        /// copies of the bits, the masks pick each bit into its mirrored slot, and the final
        /// multiply and shift gather them into bits 0..7. Example: 0x01 becomes 0x80 and 0xB0
        /// becomes 0x0D.
        /// </summary>
        public static byte ReverseBits(byte b) {
            return (byte)((b * 0x0802L & 0x22110L | b * 0x8020L & 0x88440L) * 0x10101L >> 16);
        }

        /// <summary>
        /// BitArray(byte[]) puts the lowest bit of each byte first, while the payload stores the
        /// first cell in the highest bit, so each byte is reversed before wrapping. The array
        /// length is rounded up to whole bytes: 5 x 3 cells give 15 bits, read as 2 bytes into a
        /// 16-bit array. A grid with 0 cells returns null.
        /// </summary>
        public BitArray Mask {
            get {
                int len = (CellsX * CellsY + 7) / 8;
                if (len == 0)
                    return null;
                byte[] bytes = new byte[len];
                for (int i = 0; i < len; ++i)
                    bytes[i] = ReverseBits(payload[payload[0] + 7 + i]);
                return new BitArray(bytes);
            }
            set {
                // Written back most-significant-bit first through CopyToByteArray, which matches
                // the order the getter expects.
                CopyToByteArray(value, payload, payload[0] + 7);
                parent?.FlushCache();
            }
        }

        /// <summary>
        /// Position follows the mask. With payload[0] = 2 and 5 x 3 cells the mask takes 2 bytes,
        /// so StepX sits at 2 + 2 + 7 = 11. When the payload ends before that position, the getter
        /// returns 5 and the setter writes nothing but still flushes.
        /// </summary>
        public byte StepX {
            get {
                int pos = (CellsX * CellsY + 7) / 8 + payload[0] + 7;
                return pos < Length ? payload[pos] : (byte)5;
            }
            set {
                int pos = (CellsX * CellsY + 7) / 8 + payload[0] + 7;
                if (pos < Length)
                    payload[pos] = value;
                parent?.FlushCache();
            }
        }

        /// <summary>
        /// Same pattern as StepX, one byte further on.
        /// </summary>
        public byte StepY {
            get {
                int pos = (CellsX * CellsY + 7) / 8 + payload[0] + 8;
                return pos < Length ? payload[pos] : (byte)5;
            }
            set {
                int pos = (CellsX * CellsY + 7) / 8 + payload[0] + 8;
                if (pos < Length)
                    payload[pos] = value;
                parent?.FlushCache();
            }
        }

        /// <summary>
        /// Same pattern two bytes after StepX, with the same fallback of 5.
        /// </summary>
        public byte StartX {
            get {
                int pos = (CellsX * CellsY + 7) / 8 + payload[0] + 9;
                return pos < Length ? payload[pos] : (byte)5;
            }
            set {
                int pos = (CellsX * CellsY + 7) / 8 + payload[0] + 9;
                if (pos < Length)
                    payload[pos] = value;
                parent?.FlushCache();
            }
        }

        /// <summary>
        /// Three bytes after StepX; its fallback when the byte is missing is 6 rather than 5.
        /// </summary>
        public byte StartY {
            get {
                int pos = (CellsX * CellsY + 7) / 8 + payload[0] + 10;
                return pos < Length ? payload[pos] : (byte)6;
            }
            set {
                int pos = (CellsX * CellsY + 7) / 8 + payload[0] + 10;
                if (pos < Length)
                    payload[pos] = value;
                parent?.FlushCache();
            }
        }
    }

    /// <summary>
    /// Earliest tamper layout: the same flag-count prefix and fields up to the cycle time, with the
    /// bit operations written out explicitly instead of going through GetBit and SetBit.
    /// </summary>
    public class VcaConfigTamperDetection : VcaConfigTag {
        public VcaConfigTamperDetection(VcaConfigTag tag) : base(tag) {
        }

        public uint BytesForEnableFlags { get {
                if (payload != null && payload.Length > 1)
                    return payload[0] >= payload.Length - 1 ? ((uint)payload.Length - 1) : payload[0];
                return 0;
            }
        }

        public byte DefaultEnableFlags {
            get {
                if (BytesForEnableFlags >= 1)
                    return payload[1];
                return 0;
            }
            set {
                if (BytesForEnableFlags >= 1)
                    payload[1] = value;
                parent?.FlushCache();
            }
        }

        public bool ReferenceImageCheckModeNewStructure {
            get {
                // Mask 0x80 of payload[2], shifted down to 0 or 1 before conversion.
                return BytesForEnableFlags >= 2 && Convert.ToBoolean((payload[2] & 0x80) >> 7);
            }
            set {
                if (BytesForEnableFlags >= 2) {
                    if (value) {
                        payload[2] |= 0x80;
                    } else {
                        payload[2] &= unchecked((byte)~0x80);
                    }
                    // The parent is flushed only when the byte was actually written.
                    parent?.FlushCache();
                }

            }
        }


        public uint ReferenceCheckSensitivity {
            get {
                return payload[payload[0] + 1];
            }
            set {
                payload[payload[0] + 1] = (byte)value;
                parent?.FlushCache();
            }
        }

        public uint ReferenceCheckCycleTime {
            get {
                // Big-endian, high byte first. Example: 300 is stored as 0x01, 0x2C and read back
                // as (1 << 8) + 44.
                return ((uint)payload[payload[0] + 2] << 8) + (uint)payload[payload[0] + 3];
            }
            set {
                payload[payload[0] + 2] = (byte)(value >> 8);
                payload[payload[0] + 3] = (byte)value;
                parent?.FlushCache();
            }
        }

        public bool ReferenceImageCheck {
            get {
                // Bit 0 of payload[1]. Unlike DefaultEnableFlags, this does not check that a flag
                // byte exists.
                return Convert.ToBoolean(payload[1] & 0x01);
            }
            set {
                if (value) {
                    payload[1] |= 0x01;
                } else {
                    payload[1] &= unchecked((byte)~0x01L);
                }
                parent?.FlushCache();
            }
        }
    }

    /// <summary>
    /// Tag 0x34, whose whole payload is one time byte. The parameterless form starts at 0.
    /// </summary>
    public class VcaConfigAggregationTime : VcaConfigTag {
        public VcaConfigAggregationTime()
            : base(0x34, new byte[] { 0x00 }) { }

        public VcaConfigAggregationTime(VcaConfigTag tag) : base(tag) { }

        public VcaConfigAggregationTime(byte time)
            : base(0x34, new byte[] { time }) { }

        public byte Time {
            get {
                return payload[0];
            }
            set {
                payload[0] = value;
                parent?.FlushCache();
            }
        }
    }

    /// <summary>
    /// Tag 0x35 with the same one-byte layout as the aggregation-time tag.
    /// </summary>
    public class VcaConfigMotionDebounceTime : VcaConfigTag {
        public VcaConfigMotionDebounceTime()
            : base(0x35, new byte[] { 0x00 }) { }

        public VcaConfigMotionDebounceTime(VcaConfigTag tag) : base(tag) { }

        public VcaConfigMotionDebounceTime(byte time)
            : base(0x35, new byte[] { time }) { }

        public byte Time {
            get {
                return payload[0];
            }
            set {
                payload[0] = value;
                parent?.FlushCache();
            }
        }
    }

    /// <summary>
    /// Tag 0x31 that holds only enable-flag bytes: payload[0] counts them and payload[1..] hold
    /// them. The named flags below map individual bits to properties.
    /// </summary>
    public class VcaConfigAlarmBitMask : VcaConfigTag {
        /// <summary>
        /// OR-ing with setDefaultMask and then AND-ing with clearDefaultMask forces some bits on
        /// and some off per flag byte. Example: the first byte keeps its other bits and gains 0x82,
        /// the second always ends as 0x00, and the third and fourth always end as 0xFF.
        /// </summary>
        public void SetDefault() {
            byte[] setDefaultMask =
            {
                0x82,
                0x00,
                0xFF,
                0xFF,
            };
            byte[] clearDefaultMask =
            {
                0xFF,
                0x00,
                0xFF,
                0xFF,
            };
            // Mask entry i applies to flag byte i, which is payload index i + 1 after the flag
            // count. The masks have four entries, so this throws when there are more
            // than four flag bytes.
            for (int i = 0; i < BytesForEnableFlags; i++) {
                Payload[i + 1] |= setDefaultMask[i];
                Payload[i + 1] &= clearDefaultMask[i];
            }
        }

        /// <summary>
        /// Starts with four flag bytes, and their count stored in payload[0].
        /// </summary>
        public VcaConfigAlarmBitMask()
            : base(0x31, new byte[] { 4, 0xfa, 0x00, 0xff, 0xff }) {
        }

        public VcaConfigAlarmBitMask(VcaConfigTag tag) : base(tag) { }

        public uint BytesForEnableFlags {
            get {
                if (payload != null && payload.Length > 1)
                    return payload[0] >= payload.Length - 1 ? ((uint)payload.Length - 1) : payload[0];
                return 0;
            }
        }

        /// <summary>
        /// Returns a copy of the clamped flag bytes, so editing the result does not change the tag.
        /// Returns null when there are no flag bytes.
        /// </summary>
        public byte[] Mask {
            get {
                if (BytesForEnableFlags > 0) {
                    byte[] b = new byte[BytesForEnableFlags];
                    Array.Copy(payload, 1, b, 0, BytesForEnableFlags);
                    return b;
                }
                return null;
            }
            // A longer mask grows the payload and moves the bytes after the old flags so they
            // follow the new ones. Example: {2, a, b, x, y} with a 3-byte mask becomes {3, m0, m1,
            // m2, x, y}. A mask no longer than the current one is written in place from index 1.
            // Null or empty input changes nothing.
            set {
                if (value != null && value.Length > 0) {
                    if (value.Length > BytesForEnableFlags) {
                        byte[] tmp = new byte[payload.Length - BytesForEnableFlags + value.Length];
                        if (BytesForEnableFlags + 1 < payload.Length)
                            Array.Copy(payload, BytesForEnableFlags + 1, tmp, value.Length + 1, payload.Length - BytesForEnableFlags - 1);
                        payload = tmp;
                    }
                    Array.Copy(value, 0, payload, 1, value.Length);
                    payload[0] = (byte)value.Length;
                    parent?.FlushCache();
                }
            }
        }

        /// <summary>
        /// The named flags all require more than one flag byte; with fewer they read false and
        /// ignore writes. Each one uses a different bit at GetBit index 1.
        /// </summary>
        public bool GlobalChange {
            get {
                return BytesForEnableFlags > 1 && GetBit(1, 6);
            }
            set {
                if (BytesForEnableFlags > 1)
                    SetBit(1, 6, value);
            }
        }

        public bool TooBright {
            get {
                return BytesForEnableFlags > 1 && GetBit(1, 5);
            }
            set {
                if (BytesForEnableFlags > 1)
                    SetBit(1, 5, value);
            }
        }

        public bool TooDark {
            get {
                return BytesForEnableFlags > 1 && GetBit(1, 4);
            }
            set {
                if (BytesForEnableFlags > 1)
                    SetBit(1, 4, value);
            }
        }

        public bool TooNoisy {
            get {
                return BytesForEnableFlags > 1 && GetBit(1, 3);
            }
            set {
                if (BytesForEnableFlags > 1)
                    SetBit(1, 3, value);
            }
        }

        public bool ReferenceImageCheck {
            get {
                return BytesForEnableFlags > 1 && GetBit(1, 0);
            }
            set {
                if (BytesForEnableFlags > 1)
                    SetBit(1, 0, value);
            }
        }
    }

    /// <summary>
    /// Tag whose payload is one entity byte followed by a whole nested configuration. Edits below
    /// this tag clear the cached payload, and the next read rebuilds it from the nested
    /// configuration.
    /// </summary>
    public class VcaConfigContainer : VcaConfigTag {
        /// <summary>
        /// Parses the nested configuration from payload[1..] and rejects payloads shorter than 5
        /// bytes with an exception. The nested configuration gets this container as its parent so
        /// its changes flush upward. The parent argument is assigned after the base copy.
        /// </summary>
        public VcaConfigContainer(VcaConfigTag tag, VcaConfiguration parent = null) : base(tag) {
            if (payload == null || payload.Length < 5)
                throw new Exception("Container size not valid.");
            _config = new VcaConfiguration(payload, 1, payload.Length - 1);
            _config.SetParent(this);
            _entity = payload[0];
            this.parent = parent;
        }

        /// <summary>
        /// Wraps an existing configuration under tag 0x10. _entity is readonly and not assigned
        /// here, so it stays 0 and the rebuilt payload starts with 0.
        /// </summary>
        public VcaConfigContainer(VcaConfiguration config, VcaConfiguration parent)
            : base(0x10, 0) {
            this.parent = parent;
            _config = config;
            _config.SetParent(this);
        }

        VcaConfiguration _config;
        readonly byte _entity;

        /// <summary>
        /// Goes through Payload, so a flushed cache is rebuilt before the length is reported.
        /// </summary>
        public override uint Length {
            get {
                return (uint)Payload.Length;
            }
        }

        /// <summary>
        /// Rebuilds lazily when payload has been cleared: the entity byte at index 0, then the
        /// nested configuration's Buffer. Example: a 12-byte buffer yields a 13-byte payload.
        /// </summary>
        public override byte[] Payload {
            get {
                if (payload == null) {
                    byte[] data = _config.Buffer;
                    payload = new byte[data.Length + 1];
                    payload[0] = _entity;
                    Array.Copy(data, 0, payload, 1, data.Length);
                }
                return payload;
            }
        }

        public VcaConfiguration Configuration {
            get {
                return _config;
            }
            // Replacing the configuration clears the cached payload, so the next read serializes
            // the new configuration.
            set {
                _config = value;
                FlushCache();
            }
        }

        /// <summary>
        /// Clears the cached payload and repeats the call up the parent chain, so an edit deep
        /// inside nested containers invalidates every enclosing serialized form.
        /// </summary>
        public void FlushCache() {
            payload = null;
            parent?.FlushCache();
        }
    }

    /// <summary>
    /// Tag 0x1F. payload[0] is the element count, and each following byte packs a Capability id in
    /// bits 1..7 with its boolean in bit 0. Example: ReferenceImageAvailable (2) set to true is
    /// stored as (2 &lt;&lt; 1) | 1 = 0x05.
    /// </summary>
    public class VcaDeviceCapabilities : VcaConfigTag {
        /// <summary>
        /// Values start at 1 and increase by one in declaration order. They must fit in 7 bits to
        /// survive the shift into the packed byte.
        /// </summary>
        public enum Capability {
            ImageStabilizationAvailable = 1,
            ReferenceImageAvailable,
            ColorHistogramSupported,
            FaceDetectionAvailable,
            FireDetectionAvailable,
            IdleRemovedDetectionAvailable,
            TamperDetectionAvailable,
            SODAvailable,
            RefOrientation,
            TrafficAvailable,
            BrightnessTamperDetectionAvailable,
            TrafficTrackingAvailable,
            TrafficTracking2DAvailable,
            IVAClassicTrackingAvailable,
            CrowdDensityEstimationAvailable,
            BaseTrackingAvailable,
            VisualGunDetectionAvailable,
            GlobalChangeTamperDetectionAvailable,
            LicensePlateRecognitionAvailable,
            MakeModelRecognitionAvailable,
            DangerousGoodsSignRecognitionAvailable,
            PerimeterDetectorAvailable,
            PPEAttributeExtractionAvailable,
            PersonAttributeExtractionAvailable,
            SnapshotExtractionAvailable,
            RemoteVlmAvailable,
            EmbeddedVlmAvailable,
            GlobalPersonIdV1Available,
            RemoteGunVerificationAvailable,
            EmbeddedGunVerificationAvailable,
            LiteTrackingAvailable,
            ShipTracking3DAvailable,
            PersonAttributeExtraction3D,
        }

        /// <summary>
        /// Decodes each element back into a name and its 0 or 1 value.
        /// </summary>
        public override string Print(uint maxlength) {
            string r = base.Print(maxlength);
            r += "\n\t\tElements: " + NoElements.ToString();
            for (int i = 1; i < NoElements + 1; ++i) {
                r += "\n\t\t" + CapabilityToString((VcaDeviceCapabilities.Capability)(payload[i] >> 1)) + "=" + (payload[i] & 1).ToString();
            }
            return r;
        }

        public VcaDeviceCapabilities(VcaConfigTag tag) : base(tag) { }

        public VcaDeviceCapabilities() : base(0x1F, 1) { }

        /// <summary>
        /// Value used when the tag holds no element for a capability. Only the eight capabilities
        /// in the first case group default to true; every other value, including undefined ones,
        /// defaults to false.
        /// </summary>
        public bool CapabilityDefaultValue(VcaDeviceCapabilities.Capability c) {
            switch (c) {
                case VcaDeviceCapabilities.Capability.ImageStabilizationAvailable:
                case VcaDeviceCapabilities.Capability.ReferenceImageAvailable:
                case VcaDeviceCapabilities.Capability.ColorHistogramSupported:
                case VcaDeviceCapabilities.Capability.IdleRemovedDetectionAvailable:
                case VcaDeviceCapabilities.Capability.TamperDetectionAvailable:
                case VcaDeviceCapabilities.Capability.GlobalChangeTamperDetectionAvailable:
                case VcaDeviceCapabilities.Capability.BrightnessTamperDetectionAvailable:
                case VcaDeviceCapabilities.Capability.CrowdDensityEstimationAvailable:
                    return true;
                case VcaDeviceCapabilities.Capability.FaceDetectionAvailable:
                case VcaDeviceCapabilities.Capability.FireDetectionAvailable:
                case VcaDeviceCapabilities.Capability.SODAvailable:
                case VcaDeviceCapabilities.Capability.TrafficAvailable:
                case VcaDeviceCapabilities.Capability.TrafficTrackingAvailable:
                case VcaDeviceCapabilities.Capability.TrafficTracking2DAvailable:
                case VcaDeviceCapabilities.Capability.IVAClassicTrackingAvailable:
                case VcaDeviceCapabilities.Capability.RefOrientation:
                case VcaDeviceCapabilities.Capability.BaseTrackingAvailable:
                case VcaDeviceCapabilities.Capability.VisualGunDetectionAvailable:
                case VcaDeviceCapabilities.Capability.LicensePlateRecognitionAvailable:
                case VcaDeviceCapabilities.Capability.MakeModelRecognitionAvailable:
                case VcaDeviceCapabilities.Capability.DangerousGoodsSignRecognitionAvailable:
                case VcaDeviceCapabilities.Capability.PerimeterDetectorAvailable:
                case VcaDeviceCapabilities.Capability.PPEAttributeExtractionAvailable:
                case VcaDeviceCapabilities.Capability.PersonAttributeExtractionAvailable:
                case VcaDeviceCapabilities.Capability.RemoteVlmAvailable:
                case VcaDeviceCapabilities.Capability.EmbeddedVlmAvailable:
                case VcaDeviceCapabilities.Capability.GlobalPersonIdV1Available:
                case VcaDeviceCapabilities.Capability.RemoteGunVerificationAvailable:
                case VcaDeviceCapabilities.Capability.EmbeddedGunVerificationAvailable:
                case VcaDeviceCapabilities.Capability.LiteTrackingAvailable:
                case VcaDeviceCapabilities.Capability.ShipTracking3DAvailable:
                case VcaDeviceCapabilities.Capability.PersonAttributeExtraction3D:
                default:
                    return false;
            }
        }

        /// <summary>
        /// Enum.GetName returns null for values without a member, so such ids print as their number
        /// in brackets, e.g. [99].
        /// </summary>
        public string CapabilityToString(VcaDeviceCapabilities.Capability c) {
            string name = Enum.GetName(typeof(VcaDeviceCapabilities.Capability), c);
            if (name == null)
                name = "[" + c.ToString() + "]";
            return name;
        }

        /// <summary>
        /// Reads 0 when Length is 0.
        /// </summary>
        public byte NoElements { get {
                if (Length > 0)
                    return payload[0];
                return 0;
            }
            // Changing the count reallocates the payload to count + 1 bytes and copies as much of
            // the old payload as fits. Raising the count therefore appends zero bytes, and
            // lowering it drops trailing elements. Setting the same count only rewrites
            // payload[0].
            set {
                if (payload == null || payload[0] != value) {
                    byte[] old = payload;
                    payload = new byte[value + 1];
                    if (old != null)
                        Array.Copy(old, payload, Math.Min(old.Length, payload.Length));
                }
                payload[0] = value;
                parent?.FlushCache();
            }
        }

        /// <summary>
        /// Linear scan in which the first element with a matching id wins. A missing id falls back
        /// to CapabilityDefaultValue.
        /// </summary>
        public bool GetCapability(VcaDeviceCapabilities.Capability type) {
            for (int i = 1; i < NoElements + 1; ++i) {
                if ((byte)type == (payload[i] >> 1))
                    return (payload[i] & 1) != 0;
            }
            return CapabilityDefaultValue(type);
        }

        /// <summary>
        /// Incrementing NoElements grows the payload by one byte, so the new element is written at
        /// index NoElements, which is the last slot.
        /// </summary>
        void AddCapability(VcaDeviceCapabilities.Capability type, bool value) {
            ++NoElements;
            payload[NoElements] = (byte)(((byte)type << 1) | (value ? 0x01 : 0x00));
            parent?.FlushCache();
        }

        /// <summary>
        /// Changes only bit 0 of the first matching element. When no element matches, one is
        /// appended, so this path adds each capability at most once.
        /// </summary>
        public void SetCapability(VcaDeviceCapabilities.Capability type, bool value) {
            bool found = false;
            for (int i = 1; i < NoElements + 1; ++i) {
                if ((byte)type == (payload[i] >> 1)) {
                    if (value) {
                        payload[i] |= 0x01;
                    } else {
                        payload[i] &= unchecked((byte)~0x01L);
                    }
                    found = true;
                    break;
                }
            }
            if (!found) {
                AddCapability(type, value);
            }
            parent?.FlushCache();
        }
    }

    /// <summary>
    /// Tag 0x11 holding a script. payload[0] is the language, payload[1..2] the version read
    /// through GetUInt, and payload[3] the encoding. The script bytes start at index 4 and are
    /// either UTF-8 text or a 2-byte size header plus gzip data.
    /// </summary>
    public class VcaScript : VcaConfigTag {
        /// <summary>
        /// Task type ids recognized in script annotations. Ids without a constant here get the
        /// fallback name in GetVCATaskMapping.
        /// </summary>
        private const byte VCATaskUndefined = 255;
        private const byte VCATaskUserDefined = 0;
        private const byte VCATaskObjectInField = 1;
        private const byte VCATaskCrossingLines = 2;
        private const byte VCATaskLoitering = 3;
        private const byte VCATaskConditionChange = 5;
        private const byte VCATaskFollowingRoute = 6;
        private const byte VCATaskTampering = 7;
        private const byte VCATaskRemovedObject = 8;
        private const byte VCATaskIdleObject = 9;
        private const byte VCATaskEnteringField = 10;
        private const byte VCATaskLeavingField = 11;
        private const byte VCATaskSimilaritySearch = 13;
        private const byte VCATaskCrowdDetection = 14;
        private const byte VCATaskCounting = 15;
        private const byte VCATaskPeopleCounting = 16;
        private const byte VCATaskLineCounting = 17;
        private const byte VCATaskOccupancyCounting = 18;
        private const byte VCATaskFlowInField = 40;
        private const byte VCATaskCounterFlowInField = 41;
        private const byte VCATaskMotionInField = 42;
        private const byte VCATaskMotionRegionDetector = 43;

        public override string Print(uint maxlength) {
            string r = base.Print(maxlength);
            r += "\n\t\tLanguage: " + Language.ToString()
                + ", Encoding: " + Encoding.ToString() + ", Version: 0x" + Version.ToString("X4") + "\n";
            r += Text;
            return r;
        }

        /// <summary>
        /// Cache of the decoded script; the empty string means it has not been decoded yet.
        /// </summary>
        string _text = "";

        public enum LanguageType {
            Error,
            Evl = 1
        };
        public enum EncodingType {
            PlainText,
            ZipEncoded,
        };

        /// <summary>
        /// Display names keyed by task type id, looked up by GetVCATaskMapping.
        /// </summary>
        public static IDictionary<byte, string> VCATaskMapping = new Dictionary<byte, string>() {
          { VCATaskUndefined, "Undefined" },
          { VCATaskUserDefined, "User defined" },
          { VCATaskObjectInField, "Object in Field" },
          { VCATaskCrossingLines, "Crossing Lines" },
          { VCATaskLoitering, "Loitering" },
          { VCATaskConditionChange, "Condition Change" },
          { VCATaskFollowingRoute, "Following Route" },
          { VCATaskTampering, "Tampering" },
          { VCATaskRemovedObject, "Removed Object" },
          { VCATaskIdleObject, "Idle" },
          { VCATaskEnteringField, "Entering Field" },
          { VCATaskLeavingField, "Leaving Field" },
          { VCATaskSimilaritySearch, "Similarity Search" },
          { VCATaskCrowdDetection, "Crowd Detection" },
          { VCATaskCounting, "Counting" },
          { VCATaskPeopleCounting, "People Counting" },
          { VCATaskLineCounting, "Line Counting" },
          { VCATaskOccupancyCounting, "Occupancy Counting" },
          { VCATaskFlowInField, "Flow in Field" },
          { VCATaskCounterFlowInField, "Counter Flow in Field" },
          { VCATaskMotionInField, "Motion in Field" },
          { VCATaskMotionRegionDetector, "Motion Region Detector" },
        };

        /// <summary>
        /// Filled by GetVCATaskMapping. TypeId and TypeName stay at their defaults when a segment
        /// has no number after T:.
        /// </summary>
        public struct TaskInfo {
            public byte TypeId;
            public string Name;
            public string TypeName;
        };

        public static Dictionary<int, TaskInfo> GetVCATaskMapping(string reScriptPlain) {
            string[] taskTag = new string[] { "//@Task" };
            string[] splittedText = reScriptPlain.Split(taskTag, StringSplitOptions.None);
            Dictionary<int, TaskInfo> taskMapping = new Dictionary<int, TaskInfo>();

            // Starts at 1 because element 0 is the text before the first marker.
            for (int i = 1; i < splittedText.Length; ++i) {
                TaskInfo ti = new TaskInfo();

                // Get name of the task
                string pattern = "\"(.+?)\"";
                Match m = Regex.Match(splittedText[i], pattern);
                if (m.Groups.Count > 1) {
                    ti.Name = m.Groups[1].Value;
                }

                // Get TypeId of the task
                string[] foundTypeId = Regex.Split(splittedText[i], "(?<=T:\\s*)(\\d+)");
                if (foundTypeId.Length > 1 && !String.IsNullOrEmpty(foundTypeId[1])) {
                    // Numbers above 255 wrap when cast to byte, e.g. 260 becomes 4. Digit runs too
                    // long for int make int.Parse throw OverflowException.
                    ti.TypeId = (byte)int.Parse(foundTypeId[1]);
                    string tName = "Task undefined";
                    if (VCATaskMapping.ContainsKey(ti.TypeId)) {
                        tName = VCATaskMapping[ti.TypeId];
                    }
                    ti.TypeName = tName;
                }

                // Get Id assigned to the task
                string[] foundId = Regex.Split(splittedText[i], "(?<=I:\\s*)(\\d+)");
                int taskId = -1;
                if (foundId.Length > 1 && !String.IsNullOrEmpty(foundId[1])) {
                    taskId = int.Parse(foundId[1]);
                }
                // A value of -1 marks a segment with no id, so that segment is left out.
                if (taskId >= 0) {
                    taskMapping.Add(taskId, ti);
                }
            }

            return taskMapping;
        }

        /// <summary>
        /// Decoding is deferred to the first read of Text.
        /// </summary>
        public VcaScript(VcaConfigTag tag)
            : base(tag) {
            _text = "";
        }

        /// <summary>
        /// Sets the header fields with plain-text encoding and no script text, storing the given id
        /// as Version.
        /// </summary>
        public VcaScript(uint algorithID)
            : base(0x11, 4) {
            Language = LanguageType.Evl;
            Version = algorithID;
            Encoding = EncodingType.PlainText;
            _text = "";
        }

        /// <summary>
        /// Encoding is set before Text because the Text setter chooses plain or gzip output from
        /// the current Encoding.
        /// </summary>
        public VcaScript(uint algorithID, EncodingType encoding, string plaintext)
            : base(0x11, 4) {
            Language = LanguageType.Evl;
            Version = algorithID;
            Encoding = encoding;
            Text = plaintext;
        }

        public VcaScript()
            : base(0x11, 4) {
            _text = "";
        }

        public LanguageType Language {
            get {
                return (LanguageType)payload[0];
            }
            set {
                payload[0] = (byte)value;
                parent?.FlushCache();
            }
        }

        /// <summary>
        /// Two header bytes at indexes 1 and 2, handled by the base GetUInt and SetUInt helpers.
        /// </summary>
        public uint Version {
            get {
                return GetUInt(1, 2);
            }
            set {
                SetUInt(1, 2, value);
            }
        }

        public EncodingType Encoding {
            get {
                return (EncodingType)payload[3];
            }
            set {
                payload[3] = (byte)value;
                parent?.FlushCache();
            }
        }

        /// <summary>
        /// Produces a 2-byte big-endian size header followed by gzip data of the UTF-8 bytes. The
        /// header holds text.Length in characters, not the UTF-8 byte count, and keeps only its low
        /// 16 bits. Example: 300 characters give 0x01, 0x2C and 70000 give 0x11, 0x70.
        /// </summary>
        public static byte[] CreateEncodedText(string text) {
            byte[] plainBytes = System.Text.Encoding.UTF8.GetBytes(text);
            byte[] sizeHeader = new byte[2];
            int size = text.Length;
            for (int i = 1; i >= 0; --i) {
                sizeHeader[i] = (byte)(size & 0xFF);
                size >>= 8;
            }
            using (MemoryStream memoryStreamPlain = new MemoryStream(plainBytes)) {
                using (MemoryStream memoryStreamCompressed = new MemoryStream()) {
                    memoryStreamCompressed.Write(sizeHeader, 0, 2);
                    // The gzip stream is disposed before ToArray runs, so its final block is
                    // flushed into the output. ToArray still works on the closed MemoryStream.
                    using (GZipStream gzip = new GZipStream(memoryStreamCompressed, CompressionMode.Compress)) {
                        // The buffer is sized by character count, and the loop reads until the
                        // plain bytes run out. A buffer smaller than the UTF-8 length only means
                        // more iterations.
                        byte[] buffer = new byte[text.Length];
                        int read;
                        while ((read = memoryStreamPlain.Read(buffer, 0, buffer.Length)) != 0) {
                            gzip.Write(buffer, 0, read);
                        }
                    }
                    return memoryStreamCompressed.ToArray();
                }
            }
        }

        /// <summary>
        /// Decodes once and caches the result in _text. An empty decoded script is not cached, so
        /// it is decoded again on each read. A failed decompression returns Encrypted without
        /// caching.
        /// </summary>
        public string Text {
            get {
                if (_text == "") {
                    Encoding utf8 = System.Text.Encoding.UTF8;
                    if (Encoding == EncodingType.ZipEncoded) {
                        // payload[4, 5] holds the script size after decompression
                        try {
                            // Compressed data starts at index 6, after the 4 header bytes and the
                            // 2-byte size. A payload of 6 bytes or fewer leaves _text empty.
                            int compressedSize = payload.Length - 6;
                            uint declaredDecompressedSize = GetUInt(4, 2);
                            if (compressedSize > 0) {
                                byte[] buffer = new byte[compressedSize];
                                MemoryStream memoryStreamCompressed = new MemoryStream(payload, 6, payload.Length - 6);
                                using (GZipStream gzip = new GZipStream(memoryStreamCompressed, CompressionMode.Decompress)) {
                                    using (MemoryStream memoryStreamDecompressed = new MemoryStream()) {
                                        int read;
                                        do {
                                            // Reads in chunks of the compressed size until the
                                            // stream returns 0, so output larger than the input is
                                            // collected over several reads.
                                            read = gzip.Read(buffer, 0, compressedSize);
                                            if (read > 0) {
                                                memoryStreamDecompressed.Write(buffer, 0, read);
                                            }
                                        }
                                        while (read > 0);
                                        byte[] dataDecompressed = memoryStreamDecompressed.ToArray();
                                        _text = utf8.GetString(dataDecompressed);
                                    }
                                }
                            }
                        } catch (Exception) {
                            return "Encrypted";
                        }
                    } else {
                        // Plain text is the UTF-8 bytes from index 4 to the end of the payload.
                        _text = utf8.GetString(payload, 4, payload.Length - 4);
                    }
                    return _text;
                } else {
                    return _text;
                }
            }
            // Encodes according to the current Encoding, resizes the payload to 4 header bytes
            // plus the data, and copies the data after the header. Changing Encoding afterwards
            // does not re-encode the stored bytes, so set Encoding first.
            set {
                _text = value;
                byte[] data = Encoding == EncodingType.PlainText ? System.Text.Encoding.UTF8.GetBytes(_text) : CreateEncodedText(_text);
                Resize(data.Length + 4);
                Array.Copy(data, 0, payload, 4, data.Length);
                parent?.FlushCache();
            }
        }
    }

    /// <summary>
    /// Layout: payload[0] is the name length L, payload[1..L] the UTF-8 name, payload[L+1] the
    /// detector count D, then D four-byte ids from L+2. Example: a 4-byte name puts the count at 5
    /// and the ids at 6, 10, and so on.
    /// </summary>
    public class VcaSODDetectorName : VcaConfigTag {
        public VcaSODDetectorName(VcaConfigTag tag) : base(tag) {
            _name = "";
        }

        /// <summary>
        /// Each id prints as its high 16 bits, a dash and its low 16 bits, e.g. 0x00030007 becomes
        /// Class 3-7.
        /// </summary>
        public override string Print(uint maxlength) {
            string r = base.Print(maxlength);
            r += "\n Name: \"" + Name + "\", " + NumberOfDetectors.ToString() + " detector ids: ";
            uint[] detids = DetectorId;
            for (int i = 0; i < detids.Length; ++i) {
                r += "Class " + (detids[i] >> 16).ToString() + "-" + (detids[i] & 0xFFFF).ToString();
                if (i + 1 < detids.Length)
                    r += ", ";
            }
            r += "\n";
            return r;
        }

        /// <summary>
        /// Changes only the length byte. The name bytes and the fields after them do not move, so
        /// the count and ids are then read from shifted offsets.
        /// </summary>
        public byte NameLength {
            get {
                return payload[0];
            }
            set {
                payload[0] = value;
                parent?.FlushCache();
            }
        }
        /// <summary>
        /// Its offset depends on NameLength, so it must be read after the length byte is correct.
        /// </summary>
        public byte NumberOfDetectors {
            get {
                return payload[NameLength + 1];
            }
            set {
                payload[NameLength + 1] = value;
                parent?.FlushCache();
            }
        }

        string _name;
        /// <summary>
        /// Decoded from the payload on every read; _name only keeps the last result.
        /// </summary>
        public string Name {
            get {
                Encoding utf8 = Encoding.UTF8;
                _name = utf8.GetString(payload, 1, NameLength);
                return _name;
            }
        }
        /// <summary>
        /// Allocates one uint per counted detector and fills the array from offset L + 2 through
        /// VcaConfiguration.ByteArrayToUInt32Array, passing D * 4 as the last argument.
        /// </summary>
        public uint[] DetectorId {
            get {
                int offset = NameLength + 2;
                int detectorCount = this.NumberOfDetectors;
                uint[] id = new uint[detectorCount];
                VcaConfiguration.ByteArrayToUInt32Array(this.payload, offset, id, 0, detectorCount * 4);
                return id;
            }
        }
    }
}
