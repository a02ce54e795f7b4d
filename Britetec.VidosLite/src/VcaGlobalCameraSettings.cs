/*
 * Global camera settings with two flag bytes and Flagshift 0, extending the base layout. Byte 0
 * gains a sensor-size flag at bit 0, byte 1 holds minimal and maximal focal-length flags at bits 7
 * and 6, and the projection byte moves to index 2. The radial block starts with a count byte
 * followed by that many 4-byte coefficients. After the transfer function come sensor size (8
 * bytes) and the two focal lengths (4 each). Every offset is rebuilt from the flags and the count
 * on each access, so changing either moves every later field.
 */
using System;

namespace Britetec.VidosLite
{
    public class VcaGlobalCameraSettings : VcaCameraSettingsBase
    {
        /// <summary>
        /// Overrides the field defaults after the base constructor; the base properties read
        /// Flagbytes and Flagshift on each access, so the two-byte layout applies to every later
        /// read and write.
        /// </summary>
        public VcaGlobalCameraSettings(VcaConfigTag tag) : base(tag)
        {
            this.Flagbytes = 2;
            this.Flagshift = 0;
        }
        public VcaGlobalCameraSettings()
            : base(85, 21) //0x55
        {
            this.Flagbytes = 2;
            this.Flagshift = 0;
        }

        /// <summary>
        /// Bit 0 of byte 0, free only because Flagshift 0 keeps the base flags at bits 1 to 6.
        /// EffectiveSensorWidth and EffectiveSensorHeight setters do nothing while it is clear, so
        /// set it first.
        /// </summary>
        public bool SensorSizePresent
        {
            get
            {
                return GetBit(0, 0);
            }
            set
            {
                SetBit(0, 0, value);
            }
        }

        /// <summary>
        /// Flags in the second flag byte, not moved by Flagshift.
        /// </summary>
        public bool MinimalFocalLengthPresent
        {
            get
            {
                return GetBit(1, 7);
            }
            set
            {
                SetBit(1, 7, value);
            }
        }

        public bool MaximalFocalLengthPresent
        {
            get
            {
                return GetBit(1, 6);
            }
            set
            {
                SetBit(1, 6, value);
            }
        }
        /// <summary>
        /// Count byte at the start of the radial block. Example with every earlier block present: 2
        /// + 1 + 8 + 4 + 8 + 8 = 31. Returns 0 when radial distortion is absent, which also hides
        /// K1 and K2.
        /// </summary>
        public byte NumberOfRadialDistortionParameter
        {
            get
            {
                uint reloffset = Flagbytes + 1;
                if (GroundPlaneAnglesPresent)
                    reloffset += 8;
                if (GroundPlaneElevationPresent)
                    reloffset += 4;
                if (OpeningRatioPresent)
                    reloffset += 8;
                if (PricipalPointRatioPresent)
                    reloffset += 8;
                if (RadialDistortionPresent)
                    return payload[(int)reloffset];
                return 0;
            }
            set
            {
                if (RadialDistortionPresent)
                {
                    uint reloffset = Flagbytes + 1;
                    if (GroundPlaneAnglesPresent)
                        reloffset += 8;
                    if (GroundPlaneElevationPresent)
                        reloffset += 4;
                    if (OpeningRatioPresent)
                        reloffset += 8;
                    if (PricipalPointRatioPresent)
                        reloffset += 8;
                    // Writes payload directly instead of through SetUInt, so the parent cache is
                    // flushed by hand. A new count changes where the transfer function, sensor
                    // size and focal lengths are looked for, without moving their bytes.
                    payload[(int)reloffset] = value;
                    if (parent != null)
                        parent.FlushCache();
                }
            }
        }

        /// <summary>
        /// First coefficient right after the count byte (Flagbytes + 2 rather than + 1), used only
        /// when the count is at least 1. A signed 32-bit value divided by 2^24: raw 8388608 reads
        /// as 0.5, raw -16777216 as -1.0.
        /// </summary>
        override public float RadialDistortionK1
        {
            get
            {
                uint reloffset = Flagbytes + 2;
                if (GroundPlaneAnglesPresent)
                    reloffset += 8;
                if (GroundPlaneElevationPresent)
                    reloffset += 4;
                if (OpeningRatioPresent)
                    reloffset += 8;
                if (PricipalPointRatioPresent)
                    reloffset += 8;
                // NumberOfRadialDistortionParameter recomputes its own offset and returns 0 when
                // the radial flag is clear, so this check also covers that case.
                if (RadialDistortionPresent && NumberOfRadialDistortionParameter >= 1)
                    return ((float)GetInt(reloffset, 4)) / ((float)0x1000000);
                return 0.0f;
            }
            set
            {
                // A K1 write is dropped unless the count byte already says at least 1, so write
                // the count first.
                if (RadialDistortionPresent && NumberOfRadialDistortionParameter >= 1)
                {
                    uint reloffset = Flagbytes + 2;
                    if (GroundPlaneAnglesPresent)
                        reloffset += 8;
                    if (GroundPlaneElevationPresent)
                        reloffset += 4;
                    if (OpeningRatioPresent)
                        reloffset += 8;
                    if (PricipalPointRatioPresent)
                        reloffset += 8;
                    // Casting through int before uint keeps the bit pattern of negative
                    // coefficients; -1.0 is stored as 0xFF000000.
                    uint ratio = unchecked((uint)(int)(value * ((float)0x1000000)));
                    SetUInt(reloffset, 4, ratio);
                }
            }
        }
        /// <summary>
        /// K2 comes 4 bytes after K1. It is used only when the count byte says at least two
        /// parameters are stored.
        /// </summary>
        override public float RadialDistortionK2
        {
            get
            {
                uint reloffset = Flagbytes + 6;
                if (GroundPlaneAnglesPresent)
                    reloffset += 8;
                if (GroundPlaneElevationPresent)
                    reloffset += 4;
                if (OpeningRatioPresent)
                    reloffset += 8;
                if (PricipalPointRatioPresent)
                    reloffset += 8;
                // Same 2^24 scaling as K1 here, unlike the 2^16 divisor in the base K2.
                if (RadialDistortionPresent && NumberOfRadialDistortionParameter >= 2)
                    return ((float)GetInt(reloffset, 4)) / ((float)0x1000000);
                return 0.0f;
            }
            set
            {
                if (RadialDistortionPresent && NumberOfRadialDistortionParameter >= 2)
                {
                    uint reloffset = Flagbytes + 6;
                    if (GroundPlaneAnglesPresent)
                        reloffset += 8;
                    if (GroundPlaneElevationPresent)
                        reloffset += 4;
                    if (OpeningRatioPresent)
                        reloffset += 8;
                    if (PricipalPointRatioPresent)
                        reloffset += 8;
                    uint ratio = unchecked((uint)(int)(value * ((float)0x1000000)));
                    SetUInt(reloffset, 4, ratio);
                }
            }
        }
        /// <summary>
        /// Same size formula as the base, but the radial block is skipped as 4 * count + 1 bytes; a
        /// count of 2 skips 9 bytes instead of the base's fixed 8.
        /// </summary>
        override public uint LensTransferFunctionSize
        {
            get
            {
                if (LensTransferFunctionPresent)
                {
                    uint reloffset = Flagbytes + 1;
                    if (GroundPlaneAnglesPresent)
                        reloffset += 8;
                    if (GroundPlaneElevationPresent)
                        reloffset += 4;
                    if (OpeningRatioPresent)
                        reloffset += 8;
                    if (PricipalPointRatioPresent)
                        reloffset += 8;
                    if (RadialDistortionPresent)
                        reloffset += 4u * NumberOfRadialDistortionParameter + 1;
                    uint numPoints = GetUInt(reloffset, 2);
                    return 4 + numPoints * 2 * 2;
                }
                return 0;
            }
        }
        /// <summary>
        /// Same formatting as the base version, but the block is found after a radial block of
        /// variable size.
        /// </summary>
        override public string LensTransferFunction
        {
            get
            {
                string retval = "";
                if (LensTransferFunctionPresent)
                {
                    uint reloffset = Flagbytes + 1;
                    if (GroundPlaneAnglesPresent)
                        reloffset += 8;
                    if (GroundPlaneElevationPresent)
                        reloffset += 4;
                    if (OpeningRatioPresent)
                        reloffset += 8;
                    if (PricipalPointRatioPresent)
                        reloffset += 8;
                    if (RadialDistortionPresent)
                        reloffset += 4u * NumberOfRadialDistortionParameter + 1;
                    uint numPoints = GetUInt(reloffset, 2); reloffset += 2;
                    uint radiusFactor = GetUInt(reloffset, 2); reloffset += 2;
                    retval = "(";
                    for (uint i = 0; i < numPoints; i++)
                    {
                        uint sensorX = GetUInt(reloffset, 2); reloffset += 2;
                        uint viewAngle = GetUInt(reloffset, 2); reloffset += 2;
                        float x = (float)(radiusFactor * sensorX) / ((float)0x1000000);
                        float y = UInt32ToFloat(viewAngle);
                        retval += "t:" + x.ToString() + ", r:" + y.ToString() + "; ";
                    }
                    retval += ")";
                }
                return retval;
            }
        }
        /// <summary>
        /// Divides the raw width by 1000; Print shows the result in millimetres, so raw 6400 reads
        /// as 6.4.
        /// </summary>
        public float MetricEffectiveSensorWidth
        {
            get
            {
                return (float)EffectiveSensorWidth / 1000.0f;
            }
        }
        public float MetricEffectiveSensorHeight
        {
            get
            {
                return (float)EffectiveSensorHeight / 1000.0f;
            }
        }
        /// <summary>
        /// First 4 bytes of the 8-byte sensor block after the transfer function.
        /// LensTransferFunctionSize re-reads the point count, so that count must be valid. Example
        /// with only a 3-point transfer function before it: 3 + 16 = 19.
        /// </summary>
        public uint EffectiveSensorWidth
        {
            get
            {
                if (SensorSizePresent)
                {
                    uint reloffset = Flagbytes + 1;
                    if (GroundPlaneAnglesPresent)
                        reloffset += 8;
                    if (GroundPlaneElevationPresent)
                        reloffset += 4;
                    if (OpeningRatioPresent)
                        reloffset += 8;
                    if (PricipalPointRatioPresent)
                        reloffset += 8;
                    if (RadialDistortionPresent)
                        reloffset += 4u * NumberOfRadialDistortionParameter + 1;
                    if (LensTransferFunctionPresent)
                        reloffset += LensTransferFunctionSize;
                    return GetUInt(reloffset, 4);
                }
                return 0;
            }
            set
            {
                if (SensorSizePresent)
                {
                    uint reloffset = Flagbytes + 1;
                    if (GroundPlaneAnglesPresent)
                        reloffset += 8;
                    if (GroundPlaneElevationPresent)
                        reloffset += 4;
                    if (OpeningRatioPresent)
                        reloffset += 8;
                    if (PricipalPointRatioPresent)
                        reloffset += 8;
                    if (RadialDistortionPresent)
                        reloffset += 4u * NumberOfRadialDistortionParameter + 1;
                    if (LensTransferFunctionPresent)
                        reloffset += LensTransferFunctionSize;
                    SetUInt(reloffset, 4, value);
                }
            }
        }
        /// <summary>
        /// Second half of the sensor block, at the same base offset as EffectiveSensorWidth plus 4.
        /// </summary>
        public uint EffectiveSensorHeight
        {
            get
            {
                if (SensorSizePresent)
                {
                    uint reloffset = Flagbytes + 1;
                    if (GroundPlaneAnglesPresent)
                        reloffset += 8;
                    if (GroundPlaneElevationPresent)
                        reloffset += 4;
                    if (OpeningRatioPresent)
                        reloffset += 8;
                    if (PricipalPointRatioPresent)
                        reloffset += 8;
                    if (RadialDistortionPresent)
                        reloffset += 4u * NumberOfRadialDistortionParameter + 1;
                    if (LensTransferFunctionPresent)
                        reloffset += LensTransferFunctionSize;
                    return GetUInt(reloffset + 4, 4);
                }
                return 0;
            }
            set
            {
                if (SensorSizePresent)
                {
                    uint reloffset = Flagbytes + 1;
                    if (GroundPlaneAnglesPresent)
                        reloffset += 8;
                    if (GroundPlaneElevationPresent)
                        reloffset += 4;
                    if (OpeningRatioPresent)
                        reloffset += 8;
                    if (PricipalPointRatioPresent)
                        reloffset += 8;
                    if (RadialDistortionPresent)
                        reloffset += 4u * NumberOfRadialDistortionParameter + 1;
                    if (LensTransferFunctionPresent)
                        reloffset += LensTransferFunctionSize;
                    SetUInt(reloffset + 4, 4, value);
                }
            }
        }
        /// <summary>
        /// Follows the sensor block when present and is stored in thousandths. Example: 4.2f *
        /// 1000.0 is about 4199.9999, so the + 0.5 makes it 4200 and not 4199; it reads back as
        /// 4.2.
        /// </summary>
        public float MinimalFocalLength
        {
            get
            {
                if (MinimalFocalLengthPresent)
                {
                    uint reloffset = Flagbytes + 1;
                    if (GroundPlaneAnglesPresent)
                        reloffset += 8;
                    if (GroundPlaneElevationPresent)
                        reloffset += 4;
                    if (OpeningRatioPresent)
                        reloffset += 8;
                    if (PricipalPointRatioPresent)
                        reloffset += 8;
                    if (RadialDistortionPresent)
                        reloffset += 4u * NumberOfRadialDistortionParameter + 1;
                    if (LensTransferFunctionPresent)
                        reloffset += LensTransferFunctionSize;
                    if (SensorSizePresent)
                        reloffset += 8; 
                    // The uint is converted to float before dividing by 1000, so the fraction is
                    // kept.
                    return (float)GetUInt(reloffset, 4) / 1000;
                }
                return 0;
            }
            set
            {
                if (MinimalFocalLengthPresent)
                {
                    uint reloffset = Flagbytes + 1;
                    if (GroundPlaneAnglesPresent)
                        reloffset += 8;
                    if (GroundPlaneElevationPresent)
                        reloffset += 4;
                    if (OpeningRatioPresent)
                        reloffset += 8;
                    if (PricipalPointRatioPresent)
                        reloffset += 8;
                    if (RadialDistortionPresent)
                        reloffset += 4u * NumberOfRadialDistortionParameter + 1;
                    if (LensTransferFunctionPresent)
                        reloffset += LensTransferFunctionSize;
                    if (SensorSizePresent)
                        reloffset += 8;
                    SetUInt(reloffset, 4, (uint)(value * 1000.0 + 0.5));
                }
            }
        }
        /// <summary>
        /// Four bytes after MinimalFocalLength when that is present, otherwise in its place; same
        /// thousandths encoding.
        /// </summary>
        public float MaximalFocalLength
        {
            get
            {
                if (MaximalFocalLengthPresent)
                {
                    uint reloffset = Flagbytes + 1;
                    if (GroundPlaneAnglesPresent)
                        reloffset += 8;
                    if (GroundPlaneElevationPresent)
                        reloffset += 4;
                    if (OpeningRatioPresent)
                        reloffset += 8;
                    if (PricipalPointRatioPresent)
                        reloffset += 8;
                    if (RadialDistortionPresent)
                        reloffset += 4u * NumberOfRadialDistortionParameter + 1;
                    if (LensTransferFunctionPresent)
                        reloffset += LensTransferFunctionSize;
                    if (SensorSizePresent)
                        reloffset += 8;
                    if (MinimalFocalLengthPresent)
                        reloffset += 4;
                    return (float)GetUInt(reloffset, 4) / 1000;
                }
                return 0;
            }
            set
            {
                if (MaximalFocalLengthPresent)
                {
                    uint reloffset = Flagbytes + 1;
                    if (GroundPlaneAnglesPresent)
                        reloffset += 8;
                    if (GroundPlaneElevationPresent)
                        reloffset += 4;
                    if (OpeningRatioPresent)
                        reloffset += 8;
                    if (PricipalPointRatioPresent)
                        reloffset += 8;
                    if (RadialDistortionPresent)
                        reloffset += 4u * NumberOfRadialDistortionParameter + 1;
                    if (LensTransferFunctionPresent)
                        reloffset += LensTransferFunctionSize;
                    if (SensorSizePresent)
                        reloffset += 8;
                    if (MinimalFocalLengthPresent)
                        reloffset += 4;
                    SetUInt(reloffset, 4, (uint)(value * 1000.0 + 0.5));
                }
            }
        }
        /// <summary>
        /// Appends the global-only fields after the base output, each only when its flag is set;
        /// sensor size is shown as width x height in millimetres.
        /// </summary>
        public override string Print(uint maxlength)
        {
            string retval = base.Print(maxlength);
            if (SensorSizePresent)
            {
                retval += "\n\t\tSensor size V/H [mm]: (" + this.MetricEffectiveSensorWidth.ToString() + " x " + this.MetricEffectiveSensorHeight.ToString() + ")";
            }
            if (LensTransferFunctionPresent)
            {
                retval += "\n\t\tLens Transfer Function: " + LensTransferFunction;
            }
            if (MinimalFocalLengthPresent)
            {
                retval += "\n\t\tMinimal focal length: " + MinimalFocalLength.ToString() + " mm";
            }
            if (MaximalFocalLengthPresent)
            {
                retval += "\n\t\tMaximal focal length: " + MaximalFocalLength.ToString() + " mm";
            }
            return retval;
        }
    }
}
