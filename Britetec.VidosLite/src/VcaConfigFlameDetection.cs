/*
 * Fire-detection settings under the FireDetectionSettings tag ID, printed with a "Flame
 * Detection:" prefix in front of the base output.
 */
namespace Britetec.VidosLite
{
    public class VcaConfigFlameDetection : VcaConfigFireDetection
    {
        public override string Print(uint maxlength)
        {
            return "Flame Detection: " + base.Print(maxlength);
        }
        public VcaConfigFlameDetection(VcaConfigTag tag) : base(tag)
        {
        }
    public VcaConfigFlameDetection() : base(TagID.FireDetectionSettings)
    {
        }
  }
}
