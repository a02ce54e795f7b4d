/*
 * Object size limits: a 2-byte absolute minimum and maximum at offsets 0 and 2, shown by Print in
 * dm^2, and an optional 2-byte percentage minimum and maximum at 4 and 6, scaled so that 100%
 * equals 32768.
 */
namespace Britetec.VidosLite
{
    public class VcaObjectSizeSettings : VcaConfigTag
    {
        public override string Print(uint maxlength)
        {
            return base.Print(maxlength) + 
            "\n\t\tObject size range: "
             +" "+MinObjectSize.ToString() +
             " - " + MaxObjectSize.ToString() + " [dm^2]" + (ObjectSizePercentAvailable?
             "\n\t\tObject size range: "
             + " " + MinObjectSizePercent.ToString() +
             " - " + MaxObjectSizePercent.ToString() + " [%]":"");
        }
        public VcaObjectSizeSettings(VcaConfigTag tag)
            : base(tag)
        {
        }
        public VcaObjectSizeSettings()
            : base(0x40, 8) //0x40
        {
        }
        public ushort MinObjectSize
        {
            get
            {
                return (ushort)GetUInt(0, 2);
            }
            set
            {
                SetUInt(0, 2, value);
            }
        }
        public ushort MaxObjectSize
        {
            get
            {
                return (ushort)GetUInt(2, 2);
            }
            set
            {
                SetUInt(2, 2, value);
            }
        }
        /// <summary>
        /// True when Length exceeds 7, so the payload reaches the end of the maximum-percent field
        /// at offsets 6–7; only Print checks it, and the percentage accessors do not.
        /// </summary>
        public bool ObjectSizePercentAvailable
        {
            get
            {
                return Length > 7;
            }
        }
        /// <summary>
        /// Example: 25% stores (uint)(8192 + 0.5) = 8192 and reads back as exactly 25.
        /// </summary>
        public float MinObjectSizePercent
        {
            get
            {
                return (ushort)(GetUInt(4, 2)) / 327.68f;
            }
            set
            {
                SetUInt(4, 2, (uint)(value * 327.68f + 0.5f));
            }
        }
        public float MaxObjectSizePercent
        {
            get
            {
                return (ushort)GetUInt(6, 2) / 327.68f;
            }
            set
            {
                SetUInt(6, 2, (uint)(value * 327.68f + 0.5f));
            }
        }
    }
}
