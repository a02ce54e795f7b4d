/*
 * Stores a configuration name as big-endian UTF-16 bytes in the tag payload and prints it on its
 * own indented line.
 */
using System.Text;

namespace Britetec.VidosLite
{
    /// <summary>
    /// Configuration name tag.
    /// </summary>
    public class VcaConfigName : VcaConfigTag
    {
        /// <summary>
        /// Human readable name
        /// </summary>
        public string Name
        {
            get {
                // A payload under two bytes, or a two-byte payload containing a zero byte, gives
                // an empty name.
                return (Length > 2 || Length == 2 && payload[0] != 0 && payload[1] != 0)
                    ? Encoding.BigEndianUnicode.GetString(payload)
                    : "";
            }
            set
            {
                // A null assignment leaves the existing name unchanged.
                if (value != null)
                {
                    payload = Encoding.BigEndianUnicode.GetBytes(value);
                }
            }
        }


        public override string Print(uint maxlength)
        {
            return base.Print(maxlength) + "\n\t\t" + Name;
        }

        public VcaConfigName(VcaConfigTag tag) :
            base(tag)
        {

        }

        public VcaConfigName() :
            base(51, 0)
        {

        }
    }
}
