/*
 * Holds the flame and smoke detection flags in payload byte 0 and prints each one on its own line
 * after the base tag text.
 */
namespace Britetec.VidosLite
{
    public class VcaFireDetectionSettings : VcaConfigTag
    {
        public override string Print(uint maxlength)
        {
            return base.Print(maxlength) + "\n\t\tFlame detection: " + (FlameDetectionEnabled ? "enabled " : "disabled") + "\n\t\tSmoke detection: " + (SmokeDetectionEnabled ? "enabled " : "disabled");
        }
        public VcaFireDetectionSettings(VcaConfigTag tag) : base(tag)
        {
        }
        public VcaFireDetectionSettings() : base(42, 1)
        {
        }

        /// <summary>
        /// The bit numbers in these comments count from the other end of the byte: bit 0 is index 7
        /// and bit 1 is index 6.
        /// </summary>
        public bool FlameDetectionEnabled       // Bit     0
        { 
            get { return GetBit(0, 7); }
            set { SetBit(0, 7, value); }
        }
        public bool SmokeDetectionEnabled       // Bit     1
        {
            get { return GetBit(0, 6); }
            set { SetBit(0, 6, value); }
        }
    }
}
