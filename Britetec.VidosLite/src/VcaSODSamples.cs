/*
 * Exposes an SOD sample-set tag. Its payload holds the class ID in bytes 0 to 3, width and height
 * in bytes 4 to 7, the sample count in bytes 8 and 9, and an encoding byte at byte 10, followed by
 * the samples from byte 11. Sample turns one stored grayscale image into an 8-bit indexed bitmap.
 */
using System;
using System.Windows.Forms;
using System.IO.Compression;
using System.Drawing.Imaging;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Britetec.VidosLite
{
    public class VcaSODSamples : VcaConfigTag
    {

        public VcaSODSamples(VcaConfigTag tag)
            :base(tag)
        {

        }

        public override string Print(uint maxlength)
        {
            string txt = base.Print(maxlength);
            // The class is printed as the high and low 16-bit halves of the ID.
            txt += "\n Class: " + (ID >> 16).ToString() + " - " + (ID & 0xFFFF).ToString() +
                ", Number of samples: " + NumberOfSamples.ToString();

            txt += "\n Width/Height: (" + Width.ToString() + "," + Height.ToString() + ")";

            return txt;
        }

        public enum EncodingType
        {
            Plain = 0,
            ZipEncoded = 1
        }

        public uint ID
        {
            get { return GetUInt(0, 4); }
            set { SetUInt(0, 4, value); }
        }

        public uint Width
        {
            get { return GetUInt(4, 2); }
            set { SetUInt(4, 2, value); }
        }

        public uint Height
        {
            get { return GetUInt(6, 2); }
            set { SetUInt(6, 2, value); }
        }

        public uint NumberOfSamples
        {
            get { return GetUInt(8, 2); }
            set { SetUInt(8, 2, value); }
        }

        public EncodingType Encoding
        {
            set
            {
                // Writes byte 10 directly, so the payload must already hold at least 11 bytes.
                payload[10] = (byte)value;
            }
            get
            {
                return (EncodingType)payload[10];
            }
        }


        /// <summary>
        /// Only plain samples are supported; any other encoding returns null. Each sample takes
        /// width * height + 1 bytes, and its pixels start one byte in: for 4 by 3 images, sample 2
        /// starts at 11 + 2 * 13 = 37 with pixels from byte 38.
        /// </summary>
        public Bitmap Sample(int k)
        {
            Rectangle rect = new Rectangle(0, 0, (int)Width, (int)Height);
            int len = rect.Width * rect.Height;

            Bitmap result = new Bitmap((int)Width, (int)Height, PixelFormat.Format8bppIndexed);

            int offset = 11;
            if (Encoding == EncodingType.Plain)
            {
                BitmapData bmpData = result.LockBits(rect, ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
                // Rows are copied one at a time because the bitmap stride is padded to a multiple
                // of four bytes and can exceed the width.
                for (int y=0; y<rect.Height; y++)
                {
                    IntPtr scanline = new IntPtr(bmpData.Scan0.ToInt64() + (long)y * bmpData.Stride);
                    Marshal.Copy(payload, offset + k * (len + 1) + 1 + y * rect.Width, scanline, rect.Width);
                }
                result.UnlockBits(bmpData);
                return result;
            }

            return null;

        }
    }
}
