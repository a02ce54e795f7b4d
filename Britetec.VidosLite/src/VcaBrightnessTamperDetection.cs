/*
 * Reads and writes two one-byte luminance thresholds, dark at payload byte 0 and bright at byte 1,
 * and appends both to the base tag's printed text.
 */
namespace Britetec.VidosLite
{
    public class VcaBrightnessTamperDetection : VcaConfigTag
    {
        public override string Print(uint maxlength)
        {
            return base.Print(maxlength) + "\n\t\tThresholds: (dark: " + DarkLuminanceThreshold.ToString() + ", bright: " + BrightLuminanceThreshold.ToString() + ")";
        }
        public VcaBrightnessTamperDetection(VcaConfigTag tag) : base(tag)
        {
        }

        public VcaBrightnessTamperDetection() : base(84, 2)
        {
        }

        public byte DarkLuminanceThreshold
        {
            get { return payload[0]; }
            // Writes the byte in place and then has the parent, when one is set, flush its cache;
            // the dark threshold setter does the same.
            set { payload[0] = value; parent?.FlushCache(); }
        }
        public byte BrightLuminanceThreshold
        {
            get { return payload[1]; }
            set { payload[1] = value; parent?.FlushCache(); }
        }
    }
}
