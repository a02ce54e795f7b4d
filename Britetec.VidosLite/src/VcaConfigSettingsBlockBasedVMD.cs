/*
 * Reads a block-based VMD payload of fixed fields: a 2-byte frame width at 0, a height at 2, a
 * one-byte global change area percentage at 4, then a 2-byte alarm sensitivity at 5 and an alarm
 * area size at 7. It can only be built from an existing tag.
 */
namespace Britetec.VidosLite
{
    public class VcaConfigSettingsBlockBasedVMD : VcaConfigTag
    {
        public VcaConfigSettingsBlockBasedVMD(VcaConfigTag tag) : base(tag)
        {
        }

        public override string Print(uint maxlength)
        {
            return base.Print(maxlength) + "\n\t\tFrame width: " + FrameWidth.ToString() +
                "\n\t\tFrame height: " + FrameHeight.ToString() +
                "\n\t\t Global change area: " + GlobalChangeAreaPercentage.ToString() + "%" +
                "\n\t\tAlarm sensitivity: " + AlarmSensitivity.ToString() +
                "\n\t\tAlarm area size: " + AlarmAreaSize.ToString();
        }
        public uint FrameWidth
        {
            get
            {
                return GetUInt(0, 2);
            }
            set
            {
                SetUInt(0, 2, value);
            }
        }
        public uint FrameHeight
        {
            get
            {
                return GetUInt(2, 2);
            }
            set
            {
                SetUInt(2, 2, value);
            }
        }
        /// <summary>
        /// Byte 4 is written straight into payload, bypassing SetUInt, so the setter flushes the
        /// parent itself; the value is truncated to a byte, so 300 becomes 44.
        /// </summary>
        public uint GlobalChangeAreaPercentage
        {
            get
            {
                return payload[4];
            }
            set
            {
                payload[4] = (byte)value;
                if (parent != null)
                    parent.FlushCache();
            }
        }
        /// <summary>
        /// Starts at the odd offset 5, right after the one-byte percentage, and is followed by
        /// AlarmAreaSize at 7.
        /// </summary>
        public uint AlarmSensitivity
        {
            get
            {
                return GetUInt(5, 2);
            }
            set
            {
                SetUInt(5, 2, value);
            }
        }
        public uint AlarmAreaSize
        {
            get
            {
                return GetUInt(7, 2);
            }
            set
            {
                SetUInt(7, 2, value);
            }
        }

    }
}
