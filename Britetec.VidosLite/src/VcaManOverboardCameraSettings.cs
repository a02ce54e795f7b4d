/*
 * Decodes a variable-layout record in which bits 7 down to 3 of byte 0 flag optional fields that
 * follow in a fixed order: elevation, distance, focal length, the two distortion values and the
 * vanishing point. A vanishing-line count and the lines themselves come after them. Each getter
 * finds its offset by starting at 1 and adding the sizes of the earlier fields whose flags are
 * set, and it returns 0 or null when its own flag is clear. VanishingPointPos holds that sum for
 * everything before the vanishing point, and the count and line accessors build on it. Print shows
 * only the flagged fields, then every vanishing line.
 */
namespace Britetec.VidosLite
{
    /// <summary>
    /// Only the first three flags have setters, and the values are read-only. Setting a flag
    /// inserts or removes no bytes, so later fields are then read from shifted offsets.
    /// </summary>
    public class VcaManOverboardCameraSettings : VcaConfigTag
    {
        public VcaManOverboardCameraSettings(VcaConfigTag tag)
            : base(tag)
        {
        }

        public override string Print(uint maxlength)
        {
            string temp = base.Print(maxlength);
            if (ElevationAboveWaterPlanePresent)
            {
                temp += "\n" + "\t\t ElevationAboveWaterPlane " + ElevationAboveWaterPlane;
            }

            if (DistanceToLocalShipBorderPlanePresent)
            {
                temp += "\n" + "\t\t DistanceToLocalShipBorderPlane " + DistanceToLocalShipBorderPlane;
            }

            if (FocalLengthPresent)
            {
                temp += "\n" + "\t\t FocalLength " + FocalLength;
            }

            if (RadialDistortionPresent)
            {
                temp += "\n" + "\t\t RadialDistortion: K1: " + RadialDistortionK1 + " K2: " + RadialDistortionK2;
            }

            if (VanishingPointPresent)
            {
                temp += "\n" + "\t\t VanishingPoint (0x" + VanishingPointX.ToString("x") + ", 0x" + VanishingPointY.ToString("x") + ")";
            }

            // The count is read once, so the flag-dependent offset is not recomputed on every pass
            // through the loop.
            uint lines = NumberOfVanishingLines;
            for (uint i = 0; i < lines; i++)
            {
                temp += "\n" + "\t\t VanishingLine (0x" + VanishingLineX(i, 0).ToString("x") + ", 0x" + VanishingLineY(i, 0).ToString("x") +
                        ") - (0x" + VanishingLineX(i, 1).ToString("x") + ", 0x" + VanishingLineY(i, 1).ToString("x") + ")";
            }

            return temp;
        }

        public bool ElevationAboveWaterPlanePresent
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

        /// <summary>
        /// Unsigned 16.16 fixed point at offset 1: a raw 0x00028000 reads as 2.5.
        /// </summary>
        public float ElevationAboveWaterPlane
        {
            get
            {
                uint index = 1;
                if (ElevationAboveWaterPlanePresent)
                {
                    return (float)GetUInt(index, 4) / 0x10000;
                }
                return (float)0;
            }
        }

        public bool DistanceToLocalShipBorderPlanePresent
        {
            get
            {
                return GetBit(0, 6);
            }
            set
            {
                SetBit(0, 6, value);
            }
        }

        /// <summary>
        /// Skips the elevation's four bytes when that flag is set, then reads a signed 16.16 value,
        /// so a raw 0xFFFF0000 reads as -1.
        /// </summary>
        public float DistanceToLocalShipBorderPlane
        {
            get
            {
                uint index = 1;
                if (ElevationAboveWaterPlanePresent)
                {
                    index += 4;
                }

                if (DistanceToLocalShipBorderPlanePresent)
                {
                    return (float)GetInt(index, 4) / 0x10000;
                }
                return (float)0;
            }
        }

        public bool FocalLengthPresent
        {
            get
            {
                return GetBit(0, 5);
            }
            set
            {
                SetBit(0, 5, value);
            }
        }

        /// <summary>
        /// Third optional field. The raw unsigned value counts thousandths, so 4500 reads as 4.5.
        /// </summary>
        public float FocalLength
        {
            get
            {
                uint index = 1;
                if (ElevationAboveWaterPlanePresent)
                {
                    index += 4;
                }

                if (DistanceToLocalShipBorderPlanePresent)
                {
                    index += 4;
                }

                if (FocalLengthPresent)
                {
                    return (float)GetUInt(index, 4) / 1000;
                }
                return (float)0;
            }
        }

        /// <summary>
        /// This flag has no setter. The block it guards is eight bytes, K1 then K2, each a signed
        /// 16.16 value.
        /// </summary>
        public bool RadialDistortionPresent
        {
            get
            {
                return GetBit(0, 4);
            }
        }

        public float RadialDistortionK1
        {
            get
            {
                uint index = 1;
                if (ElevationAboveWaterPlanePresent)
                {
                    index += 4;
                }

                if (DistanceToLocalShipBorderPlanePresent)
                {
                    index += 4;
                }

                if (FocalLengthPresent)
                {
                    index += 4;
                }

                if (RadialDistortionPresent)
                {
                    return (float)GetInt(index, 4) / 0x10000;
                }
                return (float)0;
            }
        }

        /// <summary>
        /// Uses the same offset sum as K1, then reads the four bytes after it.
        /// </summary>
        public float RadialDistortionK2
        {
            get
            {
                uint index = 1;
                if (ElevationAboveWaterPlanePresent)
                {
                    index += 4;
                }

                if (DistanceToLocalShipBorderPlanePresent)
                {
                    index += 4;
                }

                if (FocalLengthPresent)
                {
                    index += 4;
                }

                if (RadialDistortionPresent)
                {
                    return (float)GetInt(index + 4, 4) / 0x10000;
                }
                return (float)0;
            }
        }

        public bool VanishingPointPresent
        {
            get
            {
                return GetBit(0, 3);
            }
        }

        /// <summary>
        /// Finds where the vanishing point would start: 1, plus 4 for each of elevation, distance
        /// and focal length whose flag is set, plus 8 for distortion. With all four set it is 1 + 4
        /// + 4 + 4 + 8 = 21.
        /// </summary>
        private uint VanishingPointPos()
        {
            uint index = 1;
            if (ElevationAboveWaterPlanePresent)
            {
                index += 4;
            }

            if (DistanceToLocalShipBorderPlanePresent)
            {
                index += 4;
            }

            if (FocalLengthPresent)
            {
                index += 4;
            }

            if (RadialDistortionPresent)
            {
                index += 8;
            }
            return index;
        }

        /// <summary>
        /// Holds two signed four-byte coordinates, X then Y. It returns null instead of a point
        /// when the flag is clear.
        /// </summary>
        public PointF VanishingPoint
        {
            get
            {
                uint index = VanishingPointPos();
                if (VanishingPointPresent)
                {
                    return new PointF(GetInt(index, 4), GetInt(index + 4, 4));
                }
                return null;
            }
        }

        public int VanishingPointX
        {
            get
            {
                uint index = VanishingPointPos();
                if (VanishingPointPresent)
                {
                    return GetInt(index, 4);
                }
                return 0;
            }
        }

        public int VanishingPointY
        {
            get
            {
                uint index = VanishingPointPos();
                if (VanishingPointPresent)
                {
                    return GetInt(index + 4, 4);
                }
                return 0;
            }
        }

        /// <summary>
        /// The count is one byte after the vanishing point, or at VanishingPointPos itself when
        /// there is none. It is read whatever the flags say, so this byte must exist in the
        /// payload.
        /// </summary>
        public uint NumberOfVanishingLines
        {
            get
            {
                uint index = VanishingPointPos();
                if (VanishingPointPresent)
                {
                    index += 8;
                }

                return payload[index];
            }
        }

        /// <summary>
        /// Returns null for an end-point index other than 0 or 1 or a line index past the count.
        /// Each end point is a two-byte X followed by a two-byte Y.
        /// </summary>
        public Point VanishingLine(uint i, uint point)
        {
            if (point >= 2)
            {
                return null;
            }

            if (i >= NumberOfVanishingLines)
            {
                return null;
            }

            uint index = VanishingPointPos();
            if (VanishingPointPresent)
            {
                index += 8;
            }
            // Lines start 2 bytes after the count and step 8 bytes per line, while the second end
            // point is 4 bytes on; this stride is shared with VanishingLineX and VanishingLineY.
            index += 2 + (i * 8) + (point * 4);
            return new Point(GetUInt(index, 2), GetUInt(index + 2, 2));
        }

        /// <summary>
        /// Uses the same index arithmetic as VanishingLine, but returns 0 instead of null for
        /// out-of-range input.
        /// </summary>
        public uint VanishingLineX(uint i, uint point)
        {
            if (point >= 2)
            {
                return 0;
            }

            if (i >= NumberOfVanishingLines)
            {
                return 0;
            }

            uint index = VanishingPointPos();
            if (VanishingPointPresent)
            {
                index += 8;
            }
            index += 2 + (i * 8) + (point * 4);
            return GetUInt(index, 2);
        }

        public uint VanishingLineY(uint i, uint point)
        {
            if (point >= 2)
            {
                return 0;
            }

            if (i >= NumberOfVanishingLines)
            {
                return 0;
            }

            uint index = VanishingPointPos();
            // Adds the same terms as VanishingLineX in a different order, which gives the same
            // offset, then reads two bytes further on for Y.
            index += 2 + (i * 8) + (point * 4);

            if (VanishingPointPresent)
            {
                index += 8;
            }
            return GetUInt(index + 2, 2);
        }
    }
}
