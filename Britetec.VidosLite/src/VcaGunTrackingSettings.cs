/*
 * Keeps one flag, gun detection sensitivity for cloud verification, at index 7 of payload byte 0
 * and prints it after the base tag text.
 */
namespace Britetec.VidosLite
{
    public class VcaGunTrackingSettings : VcaConfigTag
    {
        public override string Print(uint maxlength)
        {
            // Unlike the sibling tags, this line is indented with a single tab.
            return base.Print(maxlength) +
                    "\n\tGun detection sensitive for cloud verification: " +
                    (CloudVerificationSensitivity ? "enabled " : "disabled");
        }
        public VcaGunTrackingSettings(VcaConfigTag tag) : base(tag)
        {
        }

        public VcaGunTrackingSettings() : base(99, 1)
        {
        }

        public bool CloudVerificationSensitivity    // Bit     0
        {
            get { return GetBit(0, 7); }
            set { SetBit(0, 7, value); }
        }
    }
}
