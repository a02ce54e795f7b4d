/*
 * Reads and writes the fields of an SOD detector tag directly inside its payload. Bytes 0 to 3
 * hold the ID and byte 4 a set of flag bits. When the post-processing bit is set, an 8-byte block
 * (confidence, overlap area, redundancy) follows at byte 5 and every later field moves 8 bytes
 * further. After that come the ROI corners, width, height and, when the descriptor bit is set, a
 * bias and a value array stored either as plain 16-bit values or as a gzip stream. Each accessor
 * recomputes its offset from the current flags, so flags that change the layout must be set before
 * the fields after them are written.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.IO.Compression;
using System.Drawing;

namespace Britetec.VidosLite
{
    public class VcaSODDetector: VcaConfigTag
    {

        public VcaSODDetector(VcaConfigTag tag)
            :base(tag)
        {

        }

        public override string Print(uint maxlength)
        {
            string txt = base.Print(maxlength);
            // The ID splits into two 16-bit halves: 0x00030002 prints as class 3-2.
            txt += "\n Class: " + (ID >> 16).ToString() + "-" + (ID & 0xFFFF).ToString() +
                ", " + ((Enabled) ? "Enabled" : "Disabled") +  " " +
                ((UseHighResolutionImage) ? "UseHighResolutionImage " : "") +
                ((UseLowResolutionImage) ? "UseLowResolutionImage " : "");

            // The post-processing values are printed only when that block is present.
            txt += (this.UsePostProcessing) ? "\n Min. Confidence: " + MinConfidence.ToString() + ", Overlap Area: " + OverlapArea.ToString() +
                ", Min. Redundancy: " + MinRedundancy.ToString() : "";

            txt += "\n ROI: (" + RoiMin?.ToString() + "," + RoiMax?.ToString() + ")";
            txt += "\n Width/Height: (" + Width.ToString() + "," + Height.ToString() + ")";

            if (DescriptorPresent)
            {
                txt += "\n Bias: " + Bias.ToString() + "\n";
            }

            return txt;
        }

        public enum EncodingType
        {
            Plain = 0,
            ZipEncoded = 1,
        }

        public uint ID
        {
            get { return GetUInt(0, 4); }
            set { SetUInt(0, 4, value); }
        }

        /// <summary>
        /// Byte 4 holds the flags: bit 7 enabled, 6 high resolution, 5 low resolution, 4
        /// post-processing, 3 descriptor present, 2 descriptor encoding.
        /// </summary>
        public bool Enabled
        {
            set { SetBit(4, 7, value); }
            get { return GetBit(4, 7); }

        }

        public bool UseHighResolutionImage
        {
            // Changes to the image selection flags are also passed to the parent through
            // FlushCache when a parent is set.
            set { SetBit(4, 6, value); parent?.FlushCache();  }
            get { return GetBit(4, 6); }
        }

        public bool UseLowResolutionImage
        {
            set { SetBit(4, 5, value); parent?.FlushCache();  }
            get { return GetBit(4, 5); }
        }

        public bool UsePostProcessing
        {
            // Toggling this bit shifts the offsets used by all later fields but does not move
            // bytes already stored.
            set { SetBit(4, 4, value); parent?.FlushCache();  }
            get { return GetBit(4, 4); }
        }

        public bool DescriptorPresent
        {
            set { SetBit(4, 3, value); }
            get { return GetBit(4, 3); }
        }

        public bool UseDescriptorEncoding
        {
            set { SetBit(4, 2, value); }
            get { return GetBit(4, 2); }
        }

        public Int32 MinConfidence
        {
            // Writing any post-processing value turns the block on first, so the value lands in
            // the block starting at byte 5.
            set { UsePostProcessing = true; SetInt(5, 4, value); }
            // Returns 0 when the block is absent rather than reading the ROI bytes stored at that
            // offset.
            get { return (UsePostProcessing) ? GetInt(5, 4) : 0; }
        }

        public float OverlapArea
        {
            // Stored as a 2-byte Q15 fraction with rounding: 0.5 becomes 16384.5, truncated to
            // 16384, and reads back as 16384 / 32768 = 0.5.
            set { UsePostProcessing = true; SetUInt(9, 2, (uint)(value * 32768 + 0.5)); }
            get { return (UsePostProcessing) ? (float)GetUInt(9, 2) / 32768 : 0; }
        }

        public uint MinRedundancy
        {
            set { UsePostProcessing = true; SetUInt(11, 2, value); }
            get { return (UsePostProcessing) ? GetUInt(11, 2) : 0; }
        }

        public VcaConfigTag.Point RoiMin
        {
            set
            {
                // The ROI minimum is at byte 5, or 13 with post-processing; X and Y take 2 bytes
                // each.
                uint byteIndex = 5;
                if (UsePostProcessing) { byteIndex += 8u; }

                SetUInt(byteIndex + 0, 2, value.X);
                SetUInt(byteIndex + 2, 2, value.Y);
            }
            get
            {
                uint byteIndex = 5;
                if (UsePostProcessing) { byteIndex += 8u; }

                return new VcaConfigTag.Point(GetUInt(byteIndex + 0, 2), GetUInt(byteIndex + 2, 2));
            }
        }

        public VcaConfigTag.Point RoiMax
        {

            set
            {
                // The ROI maximum follows the minimum, at byte 9 or 17.
                uint byteIndex = 9;
                if (UsePostProcessing) { byteIndex += 8u; }

                SetUInt(byteIndex + 0, 2, value.X);
                SetUInt(byteIndex + 2, 2, value.Y);
            }
            get
            {
                uint byteIndex = 9;
                if (UsePostProcessing) { byteIndex += 8u; }

                return new VcaConfigTag.Point(GetUInt(byteIndex + 0, 2), GetUInt(byteIndex + 2, 2));
            }
        }


        /// <summary>
        /// Width is at byte 13 and height at byte 15, each plus 8 with post-processing.
        /// </summary>
        public uint Width
        {
            set
            {
                uint byteIndex = 13;
                if (UsePostProcessing) { byteIndex += 8u; }
                SetUInt(byteIndex, 2, value);
            }
            get
            {
                uint byteIndex = 13;
                if (UsePostProcessing) { byteIndex += 8u; }
                return GetUInt(byteIndex, 2);
            }
        }

        public uint Height
        {
            set
            {
                uint byteIndex = 15;
                if (UsePostProcessing) { byteIndex += 8u; }
                SetUInt(byteIndex, 2, value);
            }
            get
            {
                uint byteIndex = 15;
                if (UsePostProcessing) { byteIndex += 8u; }
                return GetUInt(byteIndex, 2);
            }
        }

        public float Bias
        {

            set {
                DescriptorPresent = true;

                uint byteIndex = 17;
                if (UsePostProcessing) { byteIndex += 8u; }
                // Bias is scaled to the positive Int32 range with rounding, so 0.5 is stored as
                // about 1073741824 and reads back near 0.5; setting it also marks the descriptor
                // present.
                SetInt(byteIndex, 4, (Int32)(value * Int32.MaxValue + 0.5f));
            }

            get
            {
                if (DescriptorPresent)
                {
                    uint byteIndex = 17;
                    if (UsePostProcessing) { byteIndex += 8u; }
                    return (float)GetInt(byteIndex, 4) / Int32.MaxValue;
                }

                return 0;
            }
        }

        /// <summary>
        /// Returns how many descriptor values there are, or 0 without a descriptor. Unencoded, it
        /// reads width and height as signed 2-byte values and halves their product, matching the N
        /// used by DecodedValues: 8 by 6 gives 24 values.
        /// </summary>
        public int NumberOfValues()
        {
            if (DescriptorPresent)
            {
                uint byteIndex = 13;
                if (UsePostProcessing) { byteIndex += 8u; }

                if (UseDescriptorEncoding)
                {
                    // With encoding, the length is read at offset 22 (+8), 4 bytes.
                    byteIndex += 9; // pos of eval array tag len
                    return GetInt(byteIndex, 4);
                }
                else
                {
                    return GetInt(byteIndex, 2) * GetInt(byteIndex + 2, 2) / 2;
                }
            }

            return 0;
        }

        /// <summary>
        /// Returns item i of the stored descriptor data. With encoding, this is byte i of the
        /// compressed data after the encoding byte and the 4-byte length (offset 26 + i, or 34 +
        /// i). Without encoding, it is the signed 16-bit value at 21 + 2i, plus 8 with
        /// post-processing.
        /// </summary>
        public Int32 EncodedValue(uint i)
        {
            if (DescriptorPresent)
            {
                uint byteIndex = 21;

                if (UsePostProcessing)
                {
                    byteIndex += 8;
                }

                if (UseDescriptorEncoding)
                {
                    byteIndex += 5 + i;
                    return GetInt(byteIndex, 1);
                }
                else
                {
                    byteIndex += i * 2;
                    return GetInt(byteIndex, 2);
                }
            }

            return 0;
        }


        /// <summary>
        /// The encoding byte is written and read at offset 21 (+8).
        /// </summary>
        public EncodingType Encoding
        {
            set
            {
                DescriptorPresent = true;
                // Plain only clears the encoding flag and leaves byte 21 untouched; any other
                // value also writes the encoding byte, which needs the payload to extend that far.
                if (value != EncodingType.Plain)
                {
                    UseDescriptorEncoding = true;
                    uint byteIndex = 21;
                    if (UsePostProcessing) { byteIndex += 8u; }
                    payload[byteIndex] = (byte) value;
                }
                else
                {
                    UseDescriptorEncoding = false;
                }
            }
            get
            {
                // The getter reads the stored byte whether or not the encoding flag is set.
                if (DescriptorPresent)
                {
                    uint byteIndex = 21;
                    if (UsePostProcessing) { byteIndex += 8u; }
                    return (EncodingType)(payload[byteIndex]);
                }

                return EncodingType.Plain;
            }
        }


        /// <summary>
        /// Converts the decoded values from Q15 to floats in [-1, 1): -32768 becomes -1.0 and 16384
        /// becomes 0.5. Requires DescriptorPresent, since DecodedValues is null otherwise.
        /// </summary>
        public float[] ValuesAsFloat()
        {
            Int16[] shortVals = DecodedValues;
            float[] result = new float[shortVals.Length];

            for (int i=0; i<shortVals.Length; i++)
            {
                result[i] = (float)shortVals[i] / 32768f;
            }

            return result;
        }

        public Int16[] DecodedValues
        {
            get {
                if (DescriptorPresent)
                {
                    uint byteIndex = 21;
                    if (UsePostProcessing) { byteIndex += 8u; }

                    // Width times height bytes hold N 16-bit values, so an 8 by 6 descriptor has
                    // 24 values in 48 bytes.
                    int N = (int)(Width * Height / 2);

                    Int16[] results = new Int16[N];


                    // Only the gzip path uses an encoding byte; otherwise the values start at byte
                    // 21 itself.
                    if (UseDescriptorEncoding && (EncodingType)payload[byteIndex] == EncodingType.ZipEncoded)
                    {
                        // zipped
                        byteIndex++;
                        try
                        {
                            // This is the 4-byte value right after the encoding byte, used as the
                            // read chunk size below.
                            int len = GetInt(byteIndex, 4);

                            byte[] buffer = new byte[N*sizeof(Int16)];

                            // The compressed stream is opened right after the 4-byte length
                            // field.
                            using (var zippedStream = new System.IO.Compression.GZipStream(new System.IO.MemoryStream(this.payload, (int)byteIndex + 4, payload.Length - (int)byteIndex - 4), CompressionMode.Decompress))
                            {
                                using (var resultStream = new System.IO.MemoryStream())
                                {
                                    // Reads until the stream reports end of data, appending each
                                    // chunk to the result stream.
                                    int t;
                                    do
                                    {
                                        t = zippedStream.Read(buffer, 0, len);
                                        if (t > 0)
                                        {
                                            resultStream.Write(buffer, 0, t);
                                        }
                                     }
                                     while (t > 0);

                                  VcaConfiguration.ByteArrayToInt16Array(resultStream.ToArray(), 0, results, 0, N*2);
                                  return results;
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // Any decoding failure is replaced by this generic exception, and the
                            // original is not kept as its inner exception.
                            throw new Exception("Cannot decode SOD value array!");
                        }
                    }
                    else
                    {
                        VcaConfiguration.ByteArrayToInt16Array(payload, (int)byteIndex, results, 0, N * 2);
                    }

                    return results;
                }
                return null;
            }
            set
            {
                uint byteIndex = 21;
                if (UsePostProcessing) { byteIndex += 8u; }

                DescriptorPresent = true;

                // Only unencoded arrays can be written; with the encoding flag set this throws.
                if (UseDescriptorEncoding)
                {
                    throw new Exception("Not implemented yet!");
                }
                else
                {
                    // An array whose length is not width times height divided by two is ignored
                    // without error.
                    if (value.Length == Height * Width/2)
                    {
                        VcaConfiguration.Int16ArrayToByteArray(value, 0, payload, (int)byteIndex, value.Length);
                    }
                }
            }
        }
   }
}
