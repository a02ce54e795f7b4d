/*
 * Wraps a single enable flag in payload byte 0 and prints it as enabled or disabled after the base
 * tag text.
 */
namespace Britetec.VidosLite
{
    public class VcaConnectedTrailerSettings : VcaConfigTag
    {
        public bool Enabled // Bit 0
        {
            // The flag the comment calls bit 0 is addressed as index 7 of byte 0.
            get { return GetBit(0, 7); }
            set { SetBit(0, 7, value); }
        }

        public override string Print(uint maxlength)
        {
            return base.Print(maxlength) + "\n\t\tSeparate trailer: " + (Enabled ? "enabled " : "disabled");
        }
        public VcaConnectedTrailerSettings(VcaConfigTag tag) : base(tag)
        {
        }

        public VcaConnectedTrailerSettings() : base(101, 1)
        {
        }
    }
}
