/*
 * Wraps one enable flag at index 7 of payload byte 0. Print adds only the word enabled or disabled
 * after the base text, with no label.
 */
namespace Britetec.VidosLite
{
    public class VcaTrafficDetector : VcaConfigTag
    {
        public bool Enabled     // Bit 0
        {
            get { return GetBit(0, 7); }
            set { SetBit(0, 7, value); }
        }

        public override string Print(uint maxlength)
        {
            return base.Print(maxlength) + "\n\t\t" + (Enabled ? "enabled " : "disabled");
        }
        public VcaTrafficDetector(VcaConfigTag tag) : base(tag)
        {
        }

        public VcaTrafficDetector() : base(272, 1)
        {
        }
    }
}
