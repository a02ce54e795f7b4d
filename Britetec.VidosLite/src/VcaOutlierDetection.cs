/*
 * Wraps a single outlier detection flag in payload byte 0 and prints it as enabled or disabled
 * after the base tag text.
 */
namespace Britetec.VidosLite
{
    public class VcaOutlierDetection : VcaConfigTag
    {
        public bool Enabled     // Offset 0, Bit 0
        {
            // The flag marked as bit 0 is addressed as index 7 of byte 0.
            get { return GetBit(0, 7); }
            set { SetBit(0, 7, value); }
        }

        public override string Print(uint maxlength)
        {
            return base.Print(maxlength) + "\n\t\tOutlier detection: " + (Enabled ? "enabled " : "disabled");
        }
        public VcaOutlierDetection(VcaConfigTag tag) : base(tag)
        {
        }

        public VcaOutlierDetection() : base(94, 1)
        {
        }
    }
}
