/*
 * Sensitivity tag 0x25 of size 1: Sensitivity reads and writes byte 0 through GetUInt and SetUInt
 * with width 1, widened to ushort, and Print appends it.
 */
namespace Britetec.VidosLite
{
    public class VcaSensitivitySettingsObjectBasedVca : VcaConfigTag
    {
        public ushort Sensitivity
        {
            get
            {
                return (ushort)GetUInt(0, 1);
            }
            set
            {
                SetUInt(0, 1, value);
            }
        }
        public override string Print(uint maxlength)
        {
            return base.Print(maxlength) + "\n\t\tSensitivity: " + Sensitivity.ToString();
        }

        public VcaSensitivitySettingsObjectBasedVca(VcaConfigTag tag)
            : base(tag)
        {
        }
        public VcaSensitivitySettingsObjectBasedVca()
            : base(0x25, 1)
        {
        }

    }
}
