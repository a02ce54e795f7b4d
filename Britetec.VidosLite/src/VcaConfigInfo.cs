/*
 * Handles a tag whose payload is one configuration-id byte, optionally followed by a 16-byte
 * configuration hash. ConfigId reads or writes byte 0, ConfigHash copies bytes 1 to 16 out and in,
 * and Print shows the id plus, when the payload is long enough, the hash as dash-separated hex.
 */
using System;
using static System.BitConverter;
using System.Windows.Forms;

namespace Britetec.VidosLite
{
    /// <summary>
    /// Hashtag class, 
    /// </summary>
    public class VcaConfigInfo : VcaConfigTag
    {
        const int Hashsize = 16; 

        public override string Print(uint maxlength)
        {
            string txt = base.Print(maxlength);

            txt += "\n\t\tProfile: " + ConfigId.ToString();

            if (ConfigHash != null)
            {
                txt += " Hash: " + System.BitConverter.ToString(ConfigHash);
            }

            return txt;
        }

        public VcaConfigInfo(VcaConfigTag tag) :
            base(tag)
        {
        }

        /// <summary>
        /// With a one-byte length only the id is stored, and ConfigHash returns null.
        /// </summary>
        public VcaConfigInfo(byte configId):
            base(0x30, 1)
        {
            ConfigId = configId;
        }

        public VcaConfigInfo() :
            base(0x30, Hashsize + 1)
        {
        }

        public byte ConfigId
        {
            get {

                // An empty payload reports id 0 instead of throwing.
                if (Length > 0)
                {
                    return this.payload[0];
                }

                return 0;
            }
            set {

                // Allocates room for id plus hash so that a tag without a payload can still take
                // an id.
                if (payload == null)
                {
                    payload = new byte[Hashsize + 1];
                }

                if (Length > 0) { this.payload[0] = value; }
            }
        }

        public byte[] ConfigHash
        {
            get {
                // Returns a copy, so changing the returned array does not change the tag; shorter
                // payloads have no hash.
                if (Length > Hashsize)
                {
                    var bytes = new byte[Hashsize];
                    Array.Copy(payload, 1, bytes, 0, Hashsize);
                    return bytes;
                }
                return null;
            }
            set {

                if (value == null) { return; }

                // The current id is saved first because the payload may be replaced below.
                byte configId = 0;
                if (payload != null && payload.Length > 0)
                {
                    configId = payload[0];
                }

                if (payload == null || value.Length <= Hashsize)
                {
                    payload = new byte[Hashsize + 1];
                }

                // Exactly 16 bytes are copied, so an array shorter than 16 makes Array.Copy throw.
                Array.Copy(value, 0, payload, 1, Hashsize);
                payload[0] = configId;
            }
        }
    }
}
