/*
 * Stores one angle threshold in degrees as a four-byte unsigned value, scaled so that 360 degrees
 * spans the whole uint range, and prints it after the base tag text.
 */
namespace Britetec.VidosLite
{
     
    public class VcaOrientationTamperDetection : VcaConfigTag
    {
        public float AngleThreshold      // Offset  0, Length 4
        {
            // The raw value is divided by uint.MaxValue / 360, and the setter multiplies by the
            // same factor: 90 degrees is stored as about a quarter of uint.MaxValue.
            get { return (float)GetUInt(0, 4) / ((float)uint.MaxValue / 360.0f); }

            set { SetUInt(0, 4, (uint)((value) * ((float)uint.MaxValue / 360.0f))); }
        }

        public override string Print(uint maxlength)
        {
            return base.Print(maxlength) + "\n\t\tAngle threshold: " + AngleThreshold.ToString();
        }
        public VcaOrientationTamperDetection(VcaConfigTag tag) : base(tag)
        {
        }

        public VcaOrientationTamperDetection() : base(91, 4)
        {
        }
    }
}
