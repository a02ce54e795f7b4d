/*
 * Decodes a 4-byte fire-detection payload. Byte 0 carries an enable bit (bit 7) and a two-bit
 * sensitivity, bytes 1–2 a scaled image-area percentage, and byte 3 a verification time.
 * VcaConfigFlameDetection reuses it with a different print prefix.
 */
namespace Britetec.VidosLite
{
    public class VcaConfigFireDetection : VcaConfigTag
    {
        public override string Print(uint maxlength)
        {
            return base.Print(maxlength) + "\n\t\tPerform detection: " + DetectionEnabled.ToString() +
                "\n\t\tSensitivity (low|mid|high): " + Sensitivity.ToString() +
                "\n\t\tMinimumImageArea [%]: " + MinimumImageArea.ToString() +
                "\n\t\tVerificationTime [s]: " + VerificationTime.ToString();
        }

        public VcaConfigFireDetection(VcaConfigTag tag) : base(tag)
        {
        }
        public VcaConfigFireDetection(TagID id) : base((uint)id, 4)
        {
        }
        public bool DetectionEnabled
        {
            get
            {
                return GetBit(0, 7);
            }
            set
            {
                SetBit(0, 7, value);
            }
        }
        /// <summary>
        /// Two-bit field from byte 0, so values run 0 to 3; Print labels them low, mid and high.
        /// </summary>
        public byte Sensitivity
        {
            get
            {
                return GetBits(0, 5, 2);
            }
            set
            {
                SetBits(0, 5, 2, value);
            }
        }
        /// <summary>
        /// Stored as a 2-byte value scaled by 327.68, so 100% maps to 32768. Example: 1% stores
        /// (uint)(327.68 + 0.5) = 328 and reads back as about 1.001.
        /// </summary>
        public float MinimumImageArea
        {
            get
            {
                return GetUInt(1, 2) / 327.68f;
            }
            set
            {
                SetUInt(1, 2, (uint)(value * 327.68f + 0.5f));
            }
        }
        /// <summary>
        /// Raw byte 3, in seconds according to the Print label.
        /// </summary>
        public byte VerificationTime
        {
            get
            {
                return payload[3];
            }
            set
            {
                // Written through SetUInt like the other setters, so the parent's cache stays
                // current.
                SetUInt(3, 1, value);
            }
        }
    }   
}
