/*
 * Reads and writes a settings tag's payload at fixed and derived offsets. Frame width and height
 * and min and max object size sit in 2-byte fields from offset 0, a presence bit sits at byte 8, a
 * six-byte grid header fills bytes 9 to 14, and a packed cell mask starts at byte 15. A
 * camera-parameter block follows the mask, so its start moves with the mask size. The grid
 * accessors return 0 and drop writes while the presence bit is clear, which makes MaskSize 0 and
 * puts the camera block at 15. Each camera field is read or written only when the block's stored
 * length covers it, and the fields after the world-coordinate flag move by 16 bytes when that flag
 * is set.
 */
namespace Britetec.VidosLite
{
    /// <summary>
    /// The mask and camera offsets are worked out from the grid on every access rather than stored,
    /// so changing CellsX, CellsY or the presence bit moves every later field without moving any
    /// bytes.
    /// </summary>
    public class VcaBasicSettingsObjectBasedVca2 : VcaConfigTag
    {
        /// <summary>
        /// Builds on an existing tag through the base constructor; nothing is checked here, so
        /// MaskSize and the camera offsets follow whatever bytes the payload holds.
        /// </summary>
        public VcaBasicSettingsObjectBasedVca2(VcaConfigTag tag)
            : base(tag)
        {
        }

        /// <summary>
        /// Sizes the payload as 64 fixed bytes plus one byte per 8 cells, rounded up: a 10 x 7 grid
        /// has 70 cells, (70 + 7) / 8 = 9 mask bytes, and a size of 73.
        /// </summary>
        public VcaBasicSettingsObjectBasedVca2(byte x, byte y)
    : base(0x24, (uint)(64 + (x * y + 7) / 8))
        {
            // The presence flag is set before CellsX and CellsY, because their setters only write
            // while the flag is set.
            SensitivityMaskPresent = x > 0 && y > 0;
            CellsX = x;
            CellsY = y;
            // MaskSize is recomputed from the stored cells, and with either dimension 0 the flag
            // is clear, so it is 0 and passes. The 512-byte limit is crossed only above 4096
            // cells: 65 x 64 = 4160 cells gives 520 bytes and throws.
            if (MaskSize > 512)
            {
                throw new System.Exception("VcaSensitivityMaskBlockBased exceed maximum mask size!");
            }
        }

        /// <summary>
        /// Uses the same sizing and the same presence-then-cells order as the two-argument
        /// constructor, then stores the frame size and centres the grid in it.
        /// </summary>
        public VcaBasicSettingsObjectBasedVca2(byte x, byte y, ushort width, ushort height)
            : base(0x24, (uint)(64 + (x * y + 7) / 8))
        {
            SensitivityMaskPresent = x > 0 && y > 0;
            CellsX = x;
            CellsY = y;
            if (MaskSize > 512)
            {
                throw new System.Exception("VcaSensitivityMaskBlockBased exceed maximum mask size!");
            }
            // Offsets 0 and 2 lie outside the presence gate, so the frame size is stored even when
            // the grid is empty.
            FrameWidth = width;
            FrameHeight = height;
            // Each step is the frame size divided by cells + 2, so a margin is left around the
            // grid: width 704 with 10 cells gives StepX = 704 / 12 = 58.
            StepX = (byte)(width / (x + 2));
            StepY = (byte)(height / (y + 2));
            // The start is half of what the cells leave over and uses the step read back through
            // the getter: (704 - 58 * 10) / 2 = 62.
            StartX = (byte)((width - (StepX * x)) / 2);
            StartY = (byte)((height - (StepY * y)) / 2);
        }

        public uint FrameWidth
        {
            get { return GetUInt(0, 2); }
            set
            {
                SetUInt(0, 2, value);
            }
        }

        public uint FrameHeight
        {
            get { return GetUInt(2, 2); }
            set
            {
                SetUInt(2, 2, value);
            }
        }

        /// <summary>
        /// Object size limits share the first eight bytes with the frame size, at offsets 4 and 6,
        /// and are not gated by the presence bit.
        /// </summary>
        public uint MinObjectSize
        {
            get { return GetUInt(4, 2); }
            set
            {
                SetUInt(4, 2, value);
            }
        }

        public uint MaxObjectSize
        {
            get { return GetUInt(6, 2); }
            set
            {
                SetUInt(6, 2, value);
            }
        }

        /// <summary>
        /// Bit 0 of byte 8, between MaxObjectSize and the grid fields.
        /// </summary>
        public bool SensitivityMaskPresent
        {
            get { return GetBit(8, 0); }
            set
            {
                // Only this bit changes. Clearing it hides bytes 9 to 14 from the grid getters and
                // makes CameraParameterIndex 15, but no stored byte is erased.
                SetBit(8, 0, value);
            }
        }

        /// <summary>
        /// Gated by the presence bit in both directions: reads give 0 and writes are dropped while
        /// it is clear, but the parent's FlushCache is still called.
        /// </summary>
        public byte CellsX
        {
            get
            {
                if (!SensitivityMaskPresent)
                {
                    return 0;
                }
                return payload[9];
            }
            set
            {
                if (SensitivityMaskPresent)
                {
                    payload[9] = value;
                }
                parent?.FlushCache();
            }
        }

        /// <summary>
        /// Same gating as CellsX, at byte 10. Together with CellsX it sets the mask length and the
        /// camera offset.
        /// </summary>
        public byte CellsY
        {
            get
            {
                if (!SensitivityMaskPresent)
                {
                    return 0;
                }
                return payload[10];
            }
            set
            {
                if (SensitivityMaskPresent)
                {
                    payload[10] = value;
                }
                parent?.FlushCache();
            }
        }

        /// <summary>
        /// The step and start bytes 11 to 14 follow the same gating. Mask and MaskSize don't use
        /// them; they are set by the constructor and shown by Print.
        /// </summary>
        public byte StepX
        {
            get
            {
                if (!SensitivityMaskPresent)
                {
                    return 0;
                }
                return payload[11];
            }
            set
            {
                if (SensitivityMaskPresent)
                {
                    payload[11] = value;
                }
                parent?.FlushCache();
            }
        }

        public byte StepY
        {
            get
            {
                if (!SensitivityMaskPresent)
                {
                    return 0;
                }
                return payload[12];
            }
            set
            {
                if (SensitivityMaskPresent)
                {
                    payload[12] = value;
                }
                parent?.FlushCache();
            }
        }

        public byte StartX
        {
            get
            {
                if (!SensitivityMaskPresent)
                {
                    return 0;
                }
                return payload[13];
            }
            set
            {
                if (SensitivityMaskPresent)
                {
                    payload[13] = value;
                }
                parent?.FlushCache();
            }
        }

        public byte StartY
        {
            get
            {
                if (!SensitivityMaskPresent)
                {
                    return 0;
                }
                return payload[14];
            }
            set
            {
                if (SensitivityMaskPresent)
                {
                    payload[14] = value;
                }
                parent?.FlushCache();
            }
        }

        /// <summary>
        /// Packs one bit per cell and rounds up to whole bytes. It is 0 when the flag is clear or
        /// either dimension is 0.
        /// </summary>
        public uint MaskSize
        {
            get
            {
                if (!SensitivityMaskPresent)
                {
                    return 0;
                }
                // For example, 3 x 3 = 9 cells needs (9 + 7) / 8 = 2 bytes, and only the top bit
                // of the second byte is used.
                return (uint)((CellsX * CellsY) + 7) / 8;
            }
        }

        /// <summary>
        /// The camera block starts right after the 15 header bytes and the mask, so a 9-byte mask
        /// puts it at 24.
        /// </summary>
        public uint CameraParameterIndex
        {
            get
            {
                return 15 + MaskSize;
            }
        }

        /// <summary>
        /// A two-byte length opens the camera block. Each later field is used only when this value
        /// reaches that field's end, measured from the block start with these two bytes included:
        /// TiltAngle at relative 2 needs at least 6.
        /// </summary>
        public uint CameraParameterLength
        {
            get { return GetUInt(CameraParameterIndex, 2); }
            set
            {
                SetUInt(CameraParameterIndex, 2, value);
            }
        }

        /// <summary>
        /// This is the first camera field, four bytes right after the length. A block too short for
        /// it reads as 0 and drops writes.
        /// </summary>
        public float TiltAngle
        {
            get
            {
                uint index = 2;
                if (CameraParameterLength >= (index + 4))
                {
                    return GetAngle(index + CameraParameterIndex);
                }
                return (float)0;
            }
            set
            {
                uint index = 2;
                if (CameraParameterLength >= (index + 4))
                {
                    SetAngle(index + CameraParameterIndex, value);
                }
            }
        }

        /// <summary>
        /// Four bytes after TiltAngle, decoded through GetAngleNeg rather than GetAngle, and it
        /// needs a length of at least 10.
        /// </summary>
        public float RollAngle
        {
            get
            {
                uint index = 2 + 4;
                if (CameraParameterLength >= (index + 4))
                {
                    return GetAngleNeg(index + CameraParameterIndex);
                }
                return (float)0;
            }
            set
            {
                uint index = 2 + 4;
                if (CameraParameterLength >= (index + 4))
                {
                    SetAngleNeg(index + CameraParameterIndex, value);
                }
            }
        }

        /// <summary>
        /// At relative offset 10. The four raw bytes go through UInt32ToFloat and FloatToUInt32
        /// instead of a fixed-point scale.
        /// </summary>
        public float Elevation
        {
            get
            {
                uint index = 2 + 8;
                if (CameraParameterLength >= (index + 4))
                {
                    return UInt32ToFloat(GetUInt(index + CameraParameterIndex, 4));
                }
                return (float)0;
            }
            set
            {
                uint index = 2 + 8;
                if (CameraParameterLength >= (index + 4))
                {
                    SetUInt(index + CameraParameterIndex, 4, FloatToUInt32(value));
                }
            }
        }

        /// <summary>
        /// Unsigned fixed point with 24 fractional bits: the raw value is divided by 0x100 *
        /// 0x10000 = 16777216, so 0x00800000 reads as 0.5.
        /// </summary>
        public float OpeningRatioX
        {
            get
            {
                uint index = 2 + 8 + 4;
                if (CameraParameterLength >= (index + 4))
                {
                    return (float)GetUInt(index + CameraParameterIndex, 4) / (0x100 * 0x10000);
                }
                return (float)0;
            }
            set
            {
                uint index = 2 + 8 + 4;
                if (CameraParameterLength >= (index + 4))
                {
                    // Writing multiplies by the same factor, and the cast to uint drops any part
                    // smaller than one step.
                    SetUInt(index + CameraParameterIndex, 4, (uint)(value * (0x100 * 0x10000)));
                }
            }
        }

        /// <summary>
        /// Uses the same encoding as OpeningRatioX, four bytes further at relative 18, and needs a
        /// length of at least 22.
        /// </summary>
        public float OpeningRatioY
        {
            get
            {
                uint index = 2 + 8 + 4 + 4;
                if (CameraParameterLength >= (index + 4))
                {
                    return (float)GetUInt(index + CameraParameterIndex, 4) / (0x100 * 0x10000);
                }
                return (float)0;
            }
            set
            {
                uint index = 2 + 8 + 4 + 4;
                if (CameraParameterLength >= (index + 4))
                {
                    SetUInt(index + CameraParameterIndex, 4, (uint)(value * (0x100 * 0x10000)));
                }
            }
        }

        /// <summary>
        /// One byte at relative 22 in which only bit 7 is used. A length of 23 is enough to read
        /// it.
        /// </summary>
        public bool WorldCoordinateSystemPresent
        {
            get
            {
                uint index = 2 + 8 + 4 + 4 + 4;
                if (CameraParameterLength >= (index + 1))
                {
                    return GetBit((int)(index + CameraParameterIndex), 7);
                }
                return false;
            }
            set
            {
                uint index = 2 + 8 + 4 + 4 + 4;
                if (CameraParameterLength >= (index + 1))
                {
                    SetBit((int)(index + CameraParameterIndex), 7, value);
                }
            }
        }

        /// <summary>
        /// Starts after the flag byte, at relative 23, or at 39 when the flag is set because 16
        /// more bytes then come first. The raw 32-bit value is divided by 2^32, so it is a fraction
        /// from 0 up to but not including 1.
        /// </summary>
        public float PrincipalPointRatioX
        {
            get
            {
                uint index = 2 + 8 + 4 + 4 + 4 + 1 + (WorldCoordinateSystemPresent ? 16U : 0); ;
                if (CameraParameterLength > (index + 4))
                {
                    return (float)GetUInt(index + CameraParameterIndex, 4) / 4294967296f;
                }
                return (float)0;
            }
            set
            {
                uint index = 2 + 8 + 4 + 4 + 4 + 1 + (WorldCoordinateSystemPresent ? 16U : 0); ;
                if (CameraParameterLength > (index + 4))
                {
                    SetUInt(index + CameraParameterIndex, 4, (uint)(value * 4294967296f));
                }
            }
        }

        /// <summary>
        /// Four bytes after PrincipalPointRatioX, with the same 2^32 scaling and the same 16-byte
        /// shift.
        /// </summary>
        public float PrincipalPointRatioY
        {
            get
            {
                uint index = 2 + 8 + 4 + 4 + 4 + 1 + 4 + (WorldCoordinateSystemPresent ? 16U : 0); ;
                if (CameraParameterLength >= (index + 4))
                {
                    return (float)GetUInt(index + CameraParameterIndex, 4) / 4294967296f;
                }
                return (float)0;
            }
            set
            {
                uint index = 2 + 8 + 4 + 4 + 4 + 1 + 4 + (WorldCoordinateSystemPresent ? 16U : 0); ;
                if (CameraParameterLength >= (index + 4))
                {
                    SetUInt(index + CameraParameterIndex, 4, (uint)(value * 4294967296f));
                }
            }
        }

        /// <summary>
        /// At relative 31, or 47 with the world-coordinate flag set. It uses the same bit-pattern
        /// helpers as Elevation.
        /// </summary>
        public float RadialDistortionK1
        {
            get
            {
                uint index = 2 + 8 + 4 + 4 + 4 + 1 + 8 + (WorldCoordinateSystemPresent ? 16U : 0); ;
                if (CameraParameterLength >= (index + 4))
                {
                    return UInt32ToFloat(GetUInt(index + CameraParameterIndex, 4));
                }
                return (float)0;
            }
            set
            {
                uint index = 2 + 8 + 4 + 4 + 4 + 1 + 8 + (WorldCoordinateSystemPresent ? 16U : 0); ;
                if (CameraParameterLength >= (index + 4))
                {
                    SetUInt(index + CameraParameterIndex, 4, FloatToUInt32(value));
                }
            }
        }

        /// <summary>
        /// The next four bytes, at relative 35 or 51.
        /// </summary>
        public float RadialDistortionK2
        {
            get
            {
                uint index = 2 + 8 + 4 + 4 + 4 + 1 + 12 + (WorldCoordinateSystemPresent ? 16U : 0); ;
                if (CameraParameterLength >= (index + 4))
                {
                    return UInt32ToFloat(GetUInt(index + CameraParameterIndex, 4));
                }
                return (float)0;
            }
            set
            {
                uint index = 2 + 8 + 4 + 4 + 4 + 1 + 12 + (WorldCoordinateSystemPresent ? 16U : 0); ;
                if (CameraParameterLength >= (index + 4))
                {
                    SetUInt(index + CameraParameterIndex, 4, FloatToUInt32(value));
                }
            }
        }

        /// <summary>
        /// Takes a mask only while the flag is set and only if it has exactly MaskSize bytes: a 10
        /// x 7 grid needs 9, and 8 or 10 bytes are refused before anything is copied.
        /// </summary>
        public bool SetMask(byte[] mask)
        {
            if (!SensitivityMaskPresent)
            {
                return false;
            }
            if (mask.Length != MaskSize)
            {
                return false;
            }
            try
            {
                // Copies to payload offset 15, while GetMask also reads from 15 and Mask reads its
                // bits from there as well.
                System.Buffer.BlockCopy(mask, 0, payload, 15, mask.Length);
            }
            catch (System.Exception)
            {
                // A copy that would run past the end of the payload comes back as false instead of
                // an exception.
                return false;
            }
            // The parent is notified only after a successful copy.
            parent?.FlushCache();
            return true;
        }

        /// <summary>
        /// Returns a new array holding the mask bytes, so changing it leaves the tag alone. It
        /// returns null when the flag is clear or the grid has no cells.
        /// </summary>
        public byte[]
        GetMask()
        {
            if (!SensitivityMaskPresent)
            {
                return null;
            }
            if (MaskSize == 0)
            {
                return null;
            }
            byte[] temp = new byte[MaskSize];
            System.Buffer.BlockCopy(Payload, 15, temp, 0, (int)MaskSize);
            return temp;
        }

        /// <summary>
        /// Cells are numbered row by row, most significant bit first: cell (3,1) on a 10-wide grid
        /// is bit 13, byte 1 from offset 15, bit 7 - 5 = 2.
        /// </summary>
        public bool Mask(byte x, byte y)
        {
            // While the flag is clear, every cell reads as not set.
            if (!SensitivityMaskPresent)
            {
                return false;
            }
            // The cell number is not checked against CellsX or CellsY, so callers must keep x
            // below CellsX and y below CellsY.
            int absolute = x + (CellsX * y);
            int index = absolute / 8;
            // This is the remainder of the division, the bit's place within its byte counted from
            // the most significant end.
            absolute = absolute - (index * 8);
            index += 15;
            return GetBit(index, 7 - absolute);
        }

        /// <summary>
        /// Builds on the base text, then adds the frame and object sizes and, when a mask is
        /// present, the grid header and one text line per row, with '*' for a set cell and '.' for
        /// a clear one.
        /// </summary>
        public override string Print(uint maxlength)
        {
            string temp = base.Print(maxlength) + "\n";
            temp += "\t\tFrame size\t(" + FrameWidth + "," + FrameHeight + ")\n";
            temp += "\t\tObject size\t(" + MinObjectSize + "," + MaxObjectSize + ")\n";
            if (SensitivityMaskPresent)
            {
                temp += "\t\tCells \t(" + CellsX + "," + CellsY + ")\n";
                temp += "\t\tStep  \t(" + StepX + "," + StepY + ")\n";
                temp += "\t\tStart \t(" + StartX + "," + StartY + ")\n";
                for (byte y = 0; y < CellsY; y++)
                {
                    for (byte x = 0; x < CellsX; x++)
                    {
                        if (Mask(x, y))
                        {
                            temp += "*";
                        }
                        else
                        {
                            temp += ".";
                        }
                    }
                    temp += "\n";
                }
            }
            // The camera lines are always added, so a block too short for a field shows 0 for it
            // rather than leaving the line out.
            temp += "\n" + "\t\tTiltAngle: " + TiltAngle + " degree\n" + "\t\tRollAngle: " + RollAngle + " degree\n" + "\t\tElevation: " + Elevation + "m";
            temp += "\n" + "\t\tOpening Ratio X: " + OpeningRatioX + "\n" + "\t\tOpening Ratio Y: " + OpeningRatioY;
            temp += WorldCoordinateSystemPresent ? "\n" + "\t\tWorld Coordinate System present" : "";
            temp += "\n" + "\t\tPrincipal Point Ratio X: " + PrincipalPointRatioX + "\n" + "\t\tPrincipal Point Ratio Y: " + PrincipalPointRatioY;
            temp += "\n" + "\t\tRadial Distortion K1: " + RadialDistortionK1 + "\n" + "\t\tRadial Distortion K2: " + RadialDistortionK2;
            return temp;
        }
    }
}
