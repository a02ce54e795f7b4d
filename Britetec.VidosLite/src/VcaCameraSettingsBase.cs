/*
 * Decodes a camera-calibration payload whose layout depends on presence flags. The first Flagbytes
 * bytes hold flags and the next byte holds the projection model. From Flagbytes + 1 come optional
 * blocks in fixed order: ground-plane angles (8 bytes), elevation (4), opening ratio (8),
 * principal point (8), radial distortion (8) and the lens transfer function (variable). Each
 * getter rebuilds its offset from the current flags on every call and returns 0 or an empty string
 * when its own flag is clear. Each setter writes only when its flag is set. Subclasses pick
 * Flagbytes and Flagshift in their constructors.
 */
using System;

namespace Britetec.VidosLite
{
    public class VcaCameraSettingsBase : VcaConfigTag
    {
        /// <summary>
        /// Count of leading flag bytes, which is also the index of the projection byte, so data
        /// begins at Flagbytes + 1. Example: 1 puts the projection at byte 1 and the first data
        /// block at byte 2.
        /// </summary>
        protected uint Flagbytes = 1;
        /// <summary>
        /// Offset added to the bit positions of the presence flags in byte 0. With 1, opening ratio
        /// through transfer function sit at bits 5 down to 2, and elevation shares bit 6 with the
        /// angles flag. With 0, they sit at bits 4 down to 1, and elevation gets its own bit 5.
        /// </summary>
        protected int Flagshift = 1;

        /// <summary>
        /// VcaCameraSettings and VcaGlobalCameraSettings set Flagbytes and Flagshift after this
        /// constructor returns; every property reads them on each access.
        /// </summary>
        public VcaCameraSettingsBase(VcaConfigTag tag):base(tag)
        {
        }
        public VcaCameraSettingsBase(uint tag, uint size) : base(tag, size)
        {
        }

        /// <summary>
        /// Bit 7 of byte 0 in every layout, not moved by Flagshift.
        /// </summary>
        public bool Calibrated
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
        /// Bit 6 of byte 0 in every layout; when set, TiltAngle and RollAngle take the first 8 data
        /// bytes and every later block moves 8 bytes further on.
        /// </summary>
        public bool GroundPlaneAnglesPresent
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
        /// With Flagshift 1 this reads and writes the same bit as GroundPlaneAnglesPresent, so the
        /// two always match and offsets skip 8 and 4 bytes together; with Flagshift 0 it has its
        /// own bit 5.
        /// </summary>
        public bool GroundPlaneElevationPresent
        {
            get
            {
                if (Flagshift == 1)
                    return GetBit(0, 6);
                else
                    return GetBit(0, 5);
            }
            set
            {
                if (Flagshift == 1)
                    SetBit(0, 6, value);
                else
                    SetBit(0, 5, value);
            }
        }

        /// <summary>
        /// With a separate elevation bit, the ground plane counts as present only when both the
        /// angles and elevation bits are set, and setting it writes both bits with the same value.
        /// </summary>
        public bool GroundPlanePresent
        {
            get
            {
                if (Flagshift == 1)
                    return GroundPlaneAnglesPresent;
                else
                    return GroundPlaneAnglesPresent && GroundPlaneElevationPresent;
            }
            set
            {
                if (Flagshift == 1)
                    GroundPlaneAnglesPresent = value;
                else
                {
                    GroundPlaneAnglesPresent = value;
                    GroundPlaneElevationPresent = value;
                }
            }
        }
        /// <summary>
        /// Bit 5 under Flagshift 1, bit 4 under Flagshift 0.
        /// </summary>
        public bool OpeningRatioPresent
        {
            get
            {
                return GetBit(0, 4 + Flagshift);
            }
            set
            {
                SetBit(0, 4 + Flagshift, value);
            }
        }
        /// <summary>
        /// Bit 4 under Flagshift 1, bit 3 under Flagshift 0.
        /// </summary>
        public bool PricipalPointRatioPresent
        {
            get
            {
                return GetBit(0, 3 + Flagshift);
            }
            set
            {
                SetBit(0, 3 + Flagshift, value);
            }
        }
        /// <summary>
        /// Bit 3 under Flagshift 1, bit 2 under Flagshift 0.
        /// </summary>
        public bool RadialDistortionPresent
        {
            get
            {
                return GetBit(0, 2 + Flagshift);
            }
            set
            {
                SetBit(0, 2 + Flagshift, value);
            }
        }
        /// <summary>
        /// Bit 2 under Flagshift 1, bit 1 under Flagshift 0.
        /// </summary>
        public bool LensTransferFunctionPresent
        {
            get
            {
                return GetBit(0, 1 + Flagshift);
            }
            set
            {
                SetBit(0, 1 + Flagshift, value);
            }
        }
        /// <summary>
        /// Three-bit field in the byte just after the flag bytes, cast to and from ProjectionType;
        /// the setter truncates the enum value to a byte before writing.
        /// </summary>
        public ProjectionType ProjectionModel
        {
            get
            {
                return (ProjectionType)GetBits((int)Flagbytes, 5, 3);
            }
            set
            {
                SetBits((int)Flagbytes, 5, 3, (byte)value);
            }
        }

        /// <summary>
        /// First 4 bytes of the angles block at Flagbytes + 1, read through GetAngle; returns 0
        /// while the angles flag is clear, and the setter then writes nothing.
        /// </summary>
        public float TiltAngle
        {
            get
            {
                if (GroundPlaneAnglesPresent)
                    return GetAngle(Flagbytes + 1);
                return 0.0f;
            }
            set
            {
                if (GroundPlaneAnglesPresent)
                    SetAngle(Flagbytes + 1, value);
            }
        }

        /// <summary>
        /// Second half of the angles block, 4 bytes after TiltAngle, read with GetAngleNeg rather
        /// than GetAngle.
        /// </summary>
        public float RollAngle
        {
            get
            {
                if (GroundPlaneAnglesPresent)
                    return GetAngleNeg(Flagbytes + 5);
                return 0.0f;
            }
            set
            {
                if (GroundPlaneAnglesPresent)
                    SetAngleNeg(Flagbytes + 5, value);
            }

        }

        /// <summary>
        /// Follows the angles block when that is present. Example: with Flagbytes 1 and angles set
        /// it sits at 1 + 1 + 8 = 10, otherwise at 2.
        /// </summary>
        public float Elevation
        {
            get
            {
                uint reloffset = Flagbytes + 1;
                if (GroundPlaneAnglesPresent)
                    reloffset += 8;
                if (GroundPlaneElevationPresent)
                    return UInt32ToFloat(GetUInt(reloffset, 4));
                return 0.0f;
            }
            set
            {
                if (GroundPlaneElevationPresent)
                {
                    uint reloffset = Flagbytes + 1;
                    if (GroundPlaneAnglesPresent)
                        reloffset += 8;
                    SetUInt(reloffset, 4, FloatToUInt32(value));
                }
            }
        }
        /// <summary>
        /// Unsigned fixed point with 24 fractional bits, so the 32-bit field spans 0 to just under
        /// 256. Example: raw 25165824 / 16777216 reads as 1.5, and setting 1.5 stores 25165824
        /// again.
        /// </summary>
        public float OpeningRatioX
        {
            get
            {
                uint reloffset = Flagbytes + 1;
                if (GroundPlaneAnglesPresent)
                    reloffset += 8;
                if (GroundPlaneElevationPresent)
                    reloffset += 4;
                if (OpeningRatioPresent)
                    return ((float)GetUInt(reloffset, 4)) / ((float)0x1000000); // 2^24
                return 0.0f;
            }
            set
            {
                if (OpeningRatioPresent)
                {
                    uint reloffset = Flagbytes + 1;
                    if (GroundPlaneAnglesPresent)
                        reloffset += 8;
                    if (GroundPlaneElevationPresent)
                        reloffset += 4;
                    // The product is computed in float and the cast truncates, so any fraction
                    // below 2^-24 is dropped.
                    uint ratio = (uint)(value * ((float)0x1000000)); // 2^24
                    SetUInt(reloffset, 4, ratio);
                }
            }
        }
        /// <summary>
        /// Same encoding as OpeningRatioX, starting 4 bytes later (Flagbytes + 5 instead of + 1).
        /// </summary>
        public float OpeningRatioY
        {
            get
            {
                uint reloffset = Flagbytes + 5;
                if (GroundPlaneAnglesPresent)
                    reloffset += 8;
                if (GroundPlaneElevationPresent)
                    reloffset += 4;
                if (OpeningRatioPresent)
                    return ((float)GetUInt(reloffset, 4)) / ((float)0x1000000);
                return 0.0f;
            }
            set
            {
                if (OpeningRatioPresent)
                {
                    uint reloffset = Flagbytes + 5;
                    if (GroundPlaneAnglesPresent)
                        reloffset += 8;
                    if (GroundPlaneElevationPresent)
                        reloffset += 4;
                    uint ratio = (uint)(value * ((float)0x1000000));
                    SetUInt(reloffset, 4, ratio);
                }
            }
        }
        /// <summary>
        /// Signed 32-bit field divided by 2^32, giving values from -0.5 up to just under 0.5.
        /// Example: raw 1073741824 reads as 0.25. It lies after the opening-ratio block, hence the
        /// extra 8 bytes.
        /// </summary>
        public float PrincipalPointRatioX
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
                    return ((float)GetInt(reloffset, 4)) / ((float)0x100000000); // 2^32
                return 0.0f;
            }
            set
            {
                if (PricipalPointRatioPresent)
                {
                    uint reloffset = Flagbytes + 1;
                    if (GroundPlaneAnglesPresent)
                        reloffset += 8;
                    if (GroundPlaneElevationPresent)
                        reloffset += 4;
                    if (OpeningRatioPresent)
                        reloffset += 8;
                    // Casting through int before uint keeps the two's-complement bits of negative
                    // ratios; -0.25 becomes -1073741824 and is stored as 0xC0000000.
                    uint ratio = unchecked((uint)(int)(value * ((float)0x100000000))); // 2^32
                    SetUInt(reloffset, 4, ratio);
                }
            }
        }
        /// <summary>
        /// Y half of the principal-point block, 4 bytes after X, with the same 2^32 scaling.
        /// </summary>
        public float PrincipalPointRatioY
        {
            get
            {
                uint reloffset = Flagbytes + 5;
                if (GroundPlaneAnglesPresent)
                    reloffset += 8;
                if (GroundPlaneElevationPresent)
                    reloffset += 4;
                if (OpeningRatioPresent)
                    reloffset += 8;
                if (PricipalPointRatioPresent)
                    return ((float)GetInt(reloffset, 4)) / ((float)0x100000000);
                return 0.0f;
            }
            set
            {
                if (PricipalPointRatioPresent)
                {
                    uint reloffset = Flagbytes + 5;
                    if (GroundPlaneAnglesPresent)
                        reloffset += 8;
                    if (GroundPlaneElevationPresent)
                        reloffset += 4;
                    if (OpeningRatioPresent)
                        reloffset += 8;
                    uint ratio = unchecked((uint)(int)(value * ((float)0x100000000)));
                    SetUInt(reloffset, 4, ratio);
                }
            }
        }
        /// <summary>
        /// First value of the 8-byte radial-distortion block, read as a signed int through
        /// Int32ToFloat; virtual because VcaGlobalCameraSettings stores a count byte before its
        /// coefficients.
        /// </summary>
        public virtual float RadialDistortionK1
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
                    return Int32ToFloat(GetInt(reloffset, 4));
                return 0.0f;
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
                    SetInt(reloffset, 4, FloatToInt32(value));
                }
            }
        }
        /// <summary>
        /// Second radial value, 4 bytes after K1; the getter divides the signed raw value by 2^16,
        /// so raw 65536 reads as 1.0.
        /// </summary>
        public virtual float RadialDistortionK2
        {
            get
            {
                uint reloffset = Flagbytes + 5;
                if (GroundPlaneAnglesPresent)
                    reloffset += 8;
                if (GroundPlaneElevationPresent)
                    reloffset += 4;
                if (OpeningRatioPresent)
                    reloffset += 8;
                if (PricipalPointRatioPresent)
                    reloffset += 8;
                if (RadialDistortionPresent)
                    return ((float)GetInt(reloffset, 4)) / ((float)0x10000);
                return 0.0f;
            }
            set
            {
                if (RadialDistortionPresent)
                {
                    uint reloffset = Flagbytes + 5;
                    if (GroundPlaneAnglesPresent)
                        reloffset += 8;
                    if (GroundPlaneElevationPresent)
                        reloffset += 4;
                    if (OpeningRatioPresent)
                        reloffset += 8;
                    if (PricipalPointRatioPresent)
                        reloffset += 8;
                    SetInt(reloffset, 4, FloatToInt32(value));
                }
            }
        }
        /// <summary>
        /// Byte length of the transfer-function block: a 2-byte point count, a 2-byte radius
        /// factor, then 4 bytes per point. Example: 3 points give 4 + 3 * 2 * 2 = 16. Returns 0
        /// when the flag is clear.
        /// </summary>
        public virtual uint LensTransferFunctionSize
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
                        reloffset += 8;
                    uint numPoints = GetUInt(reloffset, 2);
                    return 4 + numPoints * 2 * 2;
                }
                return 0;
            }
        }
        /// <summary>
        /// Formats the transfer function as "(t:x, r:y; ...)". It reads the count and radius factor
        /// after the radial block, then count pairs of 2-byte values, advancing reloffset by 2
        /// after each read; an absent block gives an empty string.
        /// </summary>
        public virtual string LensTransferFunction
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
                        reloffset += 8;
                    uint numPoints = GetUInt(reloffset, 2); reloffset += 2;
                    uint radiusFactor = GetUInt(reloffset, 2); reloffset += 2;
                    retval = "(";
                    for (uint i = 0; i < numPoints; i++)
                    {
                        uint sensorX = GetUInt(reloffset, 2); reloffset += 2;
                        uint viewAngle = GetUInt(reloffset, 2); reloffset += 2;
                        // radiusFactor * sensorX is a uint product of two 16-bit values, so it
                        // fits in 32 bits before the float division by 2^24. Example: 512 * 32768
                        // = 16777216 gives 1.0.
                        float x = (float)(radiusFactor * sensorX) / ((float)0x1000000); // 2^24
                        float y = UInt32ToFloat(viewAngle);
                        retval += "t:" + x.ToString() + ", r:" + y.ToString() + "; ";
                    }
                    retval += ")";
                }
                return retval;
            }
        }
        /// <summary>
        /// Adds a line only for blocks whose presence flag is set, so absent blocks print nothing
        /// rather than zeros.
        /// </summary>
        public override string Print(uint maxlength)
        {
            string retval = base.Print(maxlength) +
                            "\n\t\tIsCalibrated: " + Calibrated.ToString() +
                            "\n\t\tProjectionModel: " + ProjectionModel.ToString();
            if (GroundPlaneAnglesPresent)
            {
                retval += "\n\t\tTiltAngle: " + TiltAngle.ToString() + " degree" +
                          "\n\t\tRollAngle: " + RollAngle.ToString() + " degree";
            }
            if (GroundPlaneElevationPresent)
            {
                retval += "\n\t\tElevation: " + Elevation.ToString() + "m";
            }
            if (OpeningRatioPresent)
            {
                retval += "\n\t\tOpening Ratio X: " + OpeningRatioX.ToString() +
                          "\n\t\tOpening Ratio Y: " + OpeningRatioY.ToString();
            }
            if (PricipalPointRatioPresent)
            {
                retval += "\n\t\tPrincipal Point Ratio X: " + PrincipalPointRatioX.ToString() +
                          "\n\t\tPrincipal Point Ratio Y: " + PrincipalPointRatioY.ToString();
            }
            if (RadialDistortionPresent)
            {
                retval += "\n\t\tRadial Distortion K1: " + RadialDistortionK1.ToString() +
                          "\n\t\tRadial Distortion K2: " + RadialDistortionK2.ToString();
            }
            if (LensTransferFunctionPresent)
            {
                retval += "\n\t\tLens Transfer Function: " + LensTransferFunction;
            }
            return retval;
        }
    }
}
