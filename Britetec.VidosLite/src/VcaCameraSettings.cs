/*
 * Camera settings tag built on VcaCameraSettingsBase with Flagbytes 1 and Flagshift 1. Byte 0
 * holds the flags, byte 1 the projection model, and the optional blocks start at byte 2. The shift
 * moves the base presence flags up one bit, which leaves bit 1 of byte 0 for
 * UseGlobalCameraCalibration.
 */
namespace Britetec.VidosLite
{
    public class VcaCameraSettings : VcaCameraSettingsBase
    {
        public bool UseGlobalCameraCalibration
        {
            get
            {
                return GetBit(0, 1);
            }
            set
            {
                SetBit(0, 1, value);
            }
        }
        override public string Print(uint maxlength)
        {
            return base.Print(maxlength) +
                            "\n\t\tInvert Global Camera Calibration Usage: " + UseGlobalCameraCalibration.ToString();
        }

        public VcaCameraSettings(VcaConfigTag tag) : base(tag)
        {
            this.Flagbytes = 1;
            this.Flagshift = 1;
        }
        public VcaCameraSettings()
            : base(65, 21) // 0x41
        {
            this.Flagbytes = 1;
            this.Flagshift = 1;
        }
    }
}
