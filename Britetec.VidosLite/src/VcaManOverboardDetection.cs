/*
 * Handles a tag whose payload starts with a use flag in bit 7 of byte 0 and a vertex count, stored
 * minus 3, in byte 1. Four bytes per vertex follow, X then Y. Whatever comes after the vertices is
 * wrapped as a nested VcaSensitivityMaskPolygonBased tag, and MaxDetectionDistance is read right
 * after that mask's length, so both depend on the current vertex count. Print lists the vertices,
 * the nested mask when it has areas, and the distance.
 */
namespace Britetec.VidosLite
{
    public class VcaManOverboardDetection : VcaConfigTag
    {
        /// <summary>
        /// The NumberOfVertices setter checks against this upper bound; since the count is stored
        /// minus 3, the byte then holds at most 32.
        /// </summary>
        public const byte MaxShipVertices = 35;

        public VcaSensitivityMaskPolygonBased SensitivityPolygonMask
        {
            get
            {
                // With 5 vertices the nested mask starts at 2 + 5 * 4 = 22. If nothing remains
                // after the vertices, there is no mask.
                uint index = 2 + NumberOfVertices * 4;
                if (payload.Length - index == 0)
                {
                    return null;
                }
                // A new wrapper is built on every call. The last two payload bytes are left out of
                // it, matching the two-byte distance that is read after the mask.
                return new VcaSensitivityMaskPolygonBased(new VcaConfigTag(68, payload, index, (uint)(payload.Length - 2 - index)));
            }
        }

        /// <summary>
        /// The index is not checked against NumberOfVertices. Vertex k's X is at 2 + 4k and its Y
        /// two bytes later.
        /// </summary>
        public uint VertexX(uint k)
        {
            return GetUInt(2 + (k * 4), 2);
        }

        public uint VertexY(uint k)
        {
            return GetUInt(4 + (k * 4), 2);
        }

        public bool SetVertexX(uint k, uint value)
        {
            SetUInt(2 + (k * 4), 2, value);
            return true;
        }

        public bool SetVertexY(uint k, uint value)
        {
            SetUInt(4 + (k * 4), 2, value);
            return true;
        }

        /// <summary>
        /// Copies raw vertex bytes to offset 2 and leaves the count byte as it was. A copy that
        /// would run past the payload end returns false.
        /// </summary>
        public bool SetPolygon(byte[] polygon)
        {
            try
            {
                System.Buffer.BlockCopy(polygon, 0, payload, 2, polygon.Length);
            }
            catch (System.Exception)
            {
                return false;
            }
            parent?.FlushCache();
            return true;
        }

        public override string Print(uint maxlength)
        {
            string temp = base.Print(maxlength);
            temp += "\n" + "\t\tUse: " + UseManOverboard;
            uint vertexCount = NumberOfVertices;
            temp += "\n" + "\t\tNumberOfVertices: " + vertexCount;
            temp += "\n\t\t";
            for (uint i = 0; i < vertexCount; i++)
            {
                temp += "(0x" + VertexX(i).ToString("x") + ", 0x" + VertexY(i).ToString("x") + ") ";
            }

            if (SensitivityPolygonMask != null && SensitivityPolygonMask.NumberOfImageAreas > 0)
            {
                temp += "\n\t\tStart Region: ";
                temp += SensitivityPolygonMask.ToString();
            }
            if (SensitivityPolygonMask != null)
            {
                temp += "\n" + "\t\tMaximum detection distance: " + MaxDetectionDistance + "m";
            }
            return temp;
        }

        public VcaManOverboardDetection(VcaConfigTag tag)
            : base(tag)
        {
        }

        public VcaManOverboardDetection() : base(0x59, 1)
        {

        }

        /// <summary>
        /// Room for maxNodes vertices plus the flag byte, the count byte and the two distance bytes.
        /// </summary>
        public VcaManOverboardDetection(byte maxNodes)
            : base(0x59, (uint)(4 * maxNodes + 2 + 2))
        {

        }

        public bool UseManOverboard
        {
            get
            {
                return GetBit(0, 7);
            }
            set
            {
                SetBit(0, 7, value);
            }
        }

        public uint NumberOfVertices
        {
            // The count is stored minus 3, so a raw 0 means 3 vertices. Setting a value outside 3
            // to MaxShipVertices leaves the byte unchanged, though the parent is still flushed.
            get { return (uint)(payload[1] + 3); }
            set
            {
                if (value >= 3 && value <= MaxShipVertices)
                {
                    payload[1] = (byte)(value - 3);
                }
                parent?.FlushCache();
            }
        }


        public uint MaxDetectionDistance
        {
            get
            {
                // Skips the vertices and the whole nested mask to reach the two-byte distance.
                uint index = 2 + NumberOfVertices * 4 + SensitivityPolygonMask.Length;
                return GetUInt(index, 2);
            }
        }
    }
}
