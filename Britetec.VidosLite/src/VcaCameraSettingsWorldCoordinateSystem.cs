/*
 * Holds one angle, PanAngle, at the start of the payload of tag 0x42, read and written through
 * GetAngle and SetAngle. The default constructor makes the tag with size 16, and Print appends the
 * angle in degrees.
 */
namespace Britetec.VidosLite
{
    public class VcaCameraSettingsWorldCoordinateSystem : VcaConfigTag
    {
        public float PanAngle
        {
            get
            {
                return GetAngle(0);
            }
            set
            {
                SetAngle(0, value);
            }
        }
        public override string Print(uint maxlength)
        {
            return base.Print(maxlength) +
            "\n\t\tPanAngle: " + PanAngle.ToString() + " degree";
        }
        public VcaCameraSettingsWorldCoordinateSystem(VcaConfigTag tag)
            : base(tag)
        {
        }
        public VcaCameraSettingsWorldCoordinateSystem()
            : base(0x42, 16)
        {
        }
    }
}
