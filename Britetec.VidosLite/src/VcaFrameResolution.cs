/*
 * Frame resolution tag (75, size 4) holding a 2-byte width at offset 0 and a 2-byte height at
 * offset 2, both relative to offsetBase. Print shows them as "Width: w, Height: h".
 */
namespace Britetec.VidosLite
{
    public class VcaFrameResolution : VcaConfigTag
    {
        public override string Print(uint maxlength)
        {
            return base.Print(maxlength) + 
            "\n\t\tWidth: " + Width.ToString()+
            ", Height: " + Height.ToString();
        }

        public VcaFrameResolution(VcaConfigTag tag)
            : base(tag)
        {
        }
        public VcaFrameResolution()
            : base(75, 4) //0x4B
        {
        }
        /// <summary>
        /// Zero here; changing it moves both fields together.
        /// </summary>
        private const uint offsetBase = 0;
        public ushort Width
        {
            get
            {
                return (ushort)GetUInt(offsetBase + 0, 2);
            }
            set
            {
                SetUInt(offsetBase + 0, 2, value);
            }
        }
        public ushort Height
        {
            get
            {
                return (ushort)GetUInt(offsetBase + 2, 2);
            }
            set
            {
                SetUInt(offsetBase + 2, 2, value);
            }
        }
    }
}
