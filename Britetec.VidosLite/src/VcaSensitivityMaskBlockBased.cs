/*
 * Reads and writes a block-based sensitivity grid. Six header bytes give the cell counts, step and
 * start, then the cells follow one bit each, eight to a byte, optionally followed by two 2-byte
 * maximum coordinates. Unlike the object-based settings tag, no flag gates anything here, and the
 * maximum fields are found only when the payload runs past the mask. Print shows the header, the
 * maximum when present, and the grid as rows of '*' and '.'.
 */
using System;


namespace Britetec.VidosLite
{
    public class VcaSensitivityMaskBlockBased : VcaConfigTag
    {
        public VcaSensitivityMaskBlockBased(VcaConfigTag tag)
            : base(tag)
        {
        }

        /// <summary>
        /// Sizes the payload as six header bytes plus the mask, leaving nothing after it for the
        /// maximum fields: a 16 x 12 grid takes 6 + 24 = 30 bytes.
        /// </summary>
        public VcaSensitivityMaskBlockBased(byte x, byte y)
            : base(0x43, (uint)(6 + (x * y + 7) / 8))
        {
            CellsX = x;
            CellsY = y;
            if (MaskSize > 512)
            {
                throw new System.Exception("VcaSensitivityMaskBlockBased exceed maximum mask size!");
            }
        }

        /// <summary>
        /// Four extra bytes hold MaxX and MaxY, which is what makes HasMax true here, so they must
        /// be set only after the cells fix MaxIndex.
        /// </summary>
        public VcaSensitivityMaskBlockBased(byte x, byte y, ushort width, ushort height)
            : base(0x43, (uint)(10 + (x * y + 7) / 8))
        {
            CellsX = x;
            CellsY = y;
            if (MaskSize > 512)
            {
                throw new System.Exception("VcaSensitivityMaskBlockBased exceed maximum mask size!");
            }
            MaxX = width;
            MaxY = height;
            // Centres the grid with a margin of one step: width 176 with 16 cells gives StepX =
            // 176 / 18 = 9, and StartX = (176 - 144) / 2 = 16.
            StepX = (byte)(width / (x + 2));
            StepY = (byte)(height / (y + 2));
            StartX = (byte)((width - (StepX * x)) / 2);
            StartY = (byte)((height - (StepY * y)) / 2);
        }

        public byte CellsX
        {
            get { return payload[0]; }
            set
            {
                payload[0] = value;
                parent?.FlushCache();
            }
        }

        public byte CellsY
        {
            get { return payload[1]; }
            set
            {
                payload[1] = value;
                parent?.FlushCache();
            }
        }

        public byte StepX
        {
            get { return payload[2]; }
            set
            {
                payload[2] = value;
                parent?.FlushCache();
            }
        }

        public byte StepY
        {
            get { return payload[3]; }
            set
            {
                payload[3] = value;
                parent?.FlushCache();
            }
        }

        public byte StartX
        {
            get { return payload[4]; }
            set
            {
                payload[4] = value;
                parent?.FlushCache();
            }
        }

        public byte StartY
        {
            get { return payload[5]; }
            set
            {
                payload[5] = value;
                parent?.FlushCache();
            }
        }

        /// <summary>
        /// Rounds up to whole bytes: 16 x 12 = 192 cells is exactly 24 bytes, while 5 x 5 = 25
        /// cells needs 4.
        /// </summary>
        public uint MaskSize
        {
            get
            {
                return (uint)((CellsX * CellsY) + 7) / 8;
            }
        }

        private uint MaxIndex
        {
            get
            {
                return 6 + MaskSize;
            }
        }

        /// <summary>
        /// True when the payload runs past the mask; the maximum fields have no flag of their own.
        /// </summary>
        public bool HasMax
        {
            get
            {
                return MaxIndex < Length;
            }
        }

        public uint MaxX
        {
            get
            {
                if (HasMax)
                {
                    return GetUInt(MaxIndex, 2);
                }
                // These fixed sizes are returned when the payload has no maximum fields, and
                // writes are dropped in that case.
                return 176;
            }
            set
            {
                if (HasMax)
                {
                    SetUInt(MaxIndex, 2, value);
                }
            }
        }

        public uint MaxY
        {
            get
            {
                if (HasMax)
                {
                    return GetUInt(MaxIndex + 2, 2);
                }
                return 144;
            }
            set
            {
                if (HasMax)
                {
                    SetUInt(MaxIndex + 2, 2, value);
                }
            }
        }

        /// <summary>
        /// Needs exactly MaskSize bytes, and also returns false for null before the length is read.
        /// </summary>
        public bool SetMask(byte[] mask)
        {
            if (mask == null)
            {
                return false;
            }
            if (mask.Length != MaskSize)
            {
                return false;
            }
            try
            {
                System.Buffer.BlockCopy(mask, 0, payload, 6, mask.Length);
            }
            catch (System.Exception)
            {
                return false;
            }
            parent?.FlushCache();
            return true;
        }

        public byte[]
        GetMask()
        {
            if (MaskSize == 0)
            {
                return null;
            }
            byte[] temp = new byte[MaskSize];
            System.Buffer.BlockCopy(Payload, 6, temp, 0, (int)MaskSize);
            return temp;
        }

        /// <summary>
        /// Uses the same row-by-row, most-significant-bit-first order as the object-based Mask but
        /// starts at offset 6: cell (3,1) on a 10-wide grid is bit 13, in byte 7 at bit 2.
        /// </summary>
        public bool Mask(byte x, byte y)
        {
            int absolute = x + (CellsX * y);
            int index = absolute / 8;
            absolute = absolute - (index * 8);
            index += 6;
            return GetBit(index, 7 - absolute);
        }

        public override string Print(uint maxlength)
        {
            string temp = base.Print(maxlength) + "\n";
            temp += "\t\tCells \t(" + CellsX + "," + CellsY + ")\n";
            temp += "\t\tStep  \t(" + StepX + "," + StepY + ")\n";
            temp += "\t\tStart \t(" + StartX + "," + StartY + ")\n";
            // The maximum line is shown only when the payload has room for it, so the fallback
            // sizes are never printed.
            if (HasMax)
            {
                temp += "\t\tMax   \t(" + MaxX + "," + MaxY + ")\n";
            }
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
            return temp;
        }
    }
}
