/*
 * Decodes a packed camera calibration payload of variable length, in which byte 0 holds eight
 * presence flags. The fields that follow keep a fixed order, and each is present only when its
 * flag is set: projection model (1 byte), sensor width and height (4 + 4), focal length (4),
 * principal point ratio X and Y (4 + 4), radial distortion K1 and K2 (4 + 4), a lens transfer
 * block of (points + 1) * 4 bytes, and then a source byte followed by tilt and roll (4 + 4). Each
 * property recomputes its offset by summing the sizes of the present fields before it. A setter
 * that turns a flag on therefore moves the offset of every later field, so values are best set in
 * layout order.
 */
namespace Britetec.VidosLite
{
    public class VcaInteriorCameraCalibration : VcaConfigTag
    {
        public override string Print(uint maxlength)
        {
            // Each optional section is printed only when its flag is set, while the lens transfer
            // flag and the ground model choice are always printed.
            return base.Print(maxlength) +
                (SensorSizePresent ? "\n\t\tSensor Size [mm]: (" + SensorWidth.ToString() + "x" + SensorHeight.ToString() +
                ")" : "") +
                (FocalLengthPresent ? "\n\t\tFocal Length [mm]: " + FocalLength.ToString() : "") +
                (ProjectionModelPresent ? "\n\t\tProjection Model: " + ProjectionModel.ToString() : "") +
                (PrincipalPointRatioPresent ? "\n\t\tPrincipal Point Ratio: (" + PrincipalPointRatioX.ToString() + "x" +
                PrincipalPointRatioY.ToString() + ")" : "") +
                (RadialDistortionPresent ? "\n\t\tRadial Distortion: (K1 " + RadialDistortionK1.ToString() + "; K2 " +
                RadialDistortionK2.ToString() + ")" : "") + "\n\t\tLensTransferFunctionPresent: " +
                (LensTransferFunctionPresent ? "true " : "false") + (GroundPlaneAnglePresent ?
                "\n\t\tSource:" + Source.ToString() + " TiltAngle: " + TiltAngle.ToString() + " RollAngle : "
                + RollAngle.ToString() : "") + "\n\t\tGroundModel: " +
                (GroundModelByIVA ? "by IVA Config" : "by RCP");
        }

        public VcaInteriorCameraCalibration(VcaConfigTag tag) : base(tag)
        {
        }

        /// <summary>
        /// The base gets 76 and 1; the 1 covers only the flag byte at offset 0.
        /// </summary>
        public VcaInteriorCameraCalibration() : base(76, 1)
        {
        }

        // flags
        public bool SensorSizePresent           // Bit  0
        {
            // The bit numbers in these comments count from the high end: bit 0 is index 7, down to
            // bit 7 at index 0.
            get { return GetBit(0, 7); }
            set { SetBit(0, 7, value); }
        }
        public bool FocalLengthPresent          // Bit  1
        {
            get { return GetBit(0, 6); }
            set { SetBit(0, 6, value); }
        }
        public bool ProjectionModelPresent      // Bit  2
        {
            get { return GetBit(0, 5); }
            set { SetBit(0, 5, value); }
        }
        public bool PrincipalPointRatioPresent  // Bit  3
        {
            get { return GetBit(0, 4); }
            set { SetBit(0, 4, value); }
        } 
        public bool RadialDistortionPresent     // Bit  4
        { 
            get { return GetBit(0, 3); }
            set { SetBit(0, 3, value); }
        }
        public bool LensTransferFunctionPresent // Bit  5
        { 
            get { return GetBit(0, 2); }
            set { SetBit(0, 2, value); }
        }
        public bool GroundModelByIVA            // Bit  6
        { 
            get { return GetBit(0, 1); }
            set { SetBit(0, 1, value); }
        }
        public bool GroundPlaneAnglePresent     // Bit  7
        { 
            get { return GetBit(0, 0); }
            set { SetBit(0, 0, value); }
        }

        public ProjectionType ProjectionModel
        {
            // The model is read with GetBits(1, 5, 3) from byte 1, the first byte after the flags.
            // The setter turns the flag on first, which shifts every later field by one byte.
            get { return ProjectionModelPresent ? (ProjectionType)GetBits(1, 5, 3) : ProjectionType.PerspectiveProjection; }
            set { ProjectionModelPresent = true; SetBits(1, 5, 3, (byte)value); }
        }

        public float SensorWidth
        {
            // Width comes right after the optional projection byte, at offset 1 or 2, and is
            // stored in thousandths of a millimetre: 6.4 is stored as 6400.
            get { return SensorSizePresent ? ((float)GetUInt((uint)(1 + (ProjectionModelPresent ? 1 : 0) ), 4) / 1000.0f) : 0.0f; }
            set { SensorSizePresent = true; SetUInt((uint)(1 + (ProjectionModelPresent ? 1 : 0)), 4, (uint)((value) * 1000.0f)); }
        }
        public float SensorHeight
        {
            // Height follows width four bytes later, at offset 5 or 6, with the same thousandths
            // scale.
            get { return SensorSizePresent ? ((float)GetUInt((uint)(5 + (ProjectionModelPresent ? 1 : 0) ), 4) / 1000.0f) : 0.0f; }
            set { SensorSizePresent = true; SetUInt((uint)(5 + (ProjectionModelPresent ? 1 : 0) ), 4, (uint)((value) * 1000.0f)); }
        }

        public float FocalLength
        {
            get
            {
                // Skips the flag byte, the projection byte if present and the 8 sensor bytes if
                // present: with both present the offset is 1 + 1 + 8 = 10.
                uint offset = (uint)(1 + (ProjectionModelPresent ? 1 : 0) + (SensorSizePresent ? 8 : 0));
                return FocalLengthPresent ? ((float)GetUInt(offset, 4) / 1000.0f) : 0.0f;
            }

            set
            {
                uint offset = (uint)(1 + (ProjectionModelPresent ? 1 : 0) + (SensorSizePresent ? 8 : 0));
                FocalLengthPresent = true; SetUInt(offset, 4, (uint)((value) * 1000.0f));
            }
        }

        public float PrincipalPointRatioX
        {
            get
            {
                // With the projection, sensor and focal length fields all present, X starts at 1 +
                // 1 + 8 + 4 = 14, and Y starts four bytes later at 18.
                uint offset = (uint)(1 + (ProjectionModelPresent ? 1 : 0) + (SensorSizePresent ? 8 : 0) + (FocalLengthPresent ? 4 : 0) );
                // The ratio is a fraction of uint.MaxValue, so 0.5 is stored as about half of that
                // value, and an absent pair reads as 0.
                return PrincipalPointRatioPresent ? ((float)GetUInt(offset, 4) / (float)(uint.MaxValue)) : 0.0f;
            }

            set
            {
                uint offset = (uint)(1 + (ProjectionModelPresent ? 1 : 0) + (SensorSizePresent ? 8 : 0) + (FocalLengthPresent ? 4 : 0));
                PrincipalPointRatioPresent = true; SetUInt(offset, 4, (uint)((value) * (float)(uint.MaxValue)));
            }
        }

        public float PrincipalPointRatioY
        {
            get
            {
                uint offset = (uint)(5 + (ProjectionModelPresent ? 1 : 0) + (SensorSizePresent ? 8 : 0) + (FocalLengthPresent ? 4 : 0) );
                return PrincipalPointRatioPresent ? ((float)GetUInt(offset, 4) / (float)(uint.MaxValue)) : 0.0f;
            }

            set
            {
                uint offset = (uint)(5 + (ProjectionModelPresent ? 1 : 0) + (SensorSizePresent ? 8 : 0) + (FocalLengthPresent ? 4 : 0));
                PrincipalPointRatioPresent = true; SetUInt(offset, 4, (uint)((value) * (float)(uint.MaxValue)));
            }
        }

        public float RadialDistortionK1
        {
            get
            {
                // K1 comes after the 8 principal point bytes when those are present: with every
                // earlier field present it starts at 1 + 1 + 8 + 4 + 8 = 22, and K2 starts at 26.
                uint offset = (uint)(1 + (ProjectionModelPresent ? 1 : 0) + (SensorSizePresent ? 8 : 0) + (FocalLengthPresent ? 4 : 0) + (PrincipalPointRatioPresent ? 8 : 0) );
                // K1 and K2 are stored as unsigned 16.16 fixed point through UInt32ToFloat (raw value / 65536).
                return RadialDistortionPresent ? UInt32ToFloat(GetUInt(offset, 4)) : 0.0F;
            }

            set
            {
                uint offset = (uint)(1 + (ProjectionModelPresent ? 1 : 0) + (SensorSizePresent ? 8 : 0) + (FocalLengthPresent ? 4 : 0) + (PrincipalPointRatioPresent ? 8 : 0));
                RadialDistortionPresent = true;
                SetUInt(offset, 4, FloatToUInt32(value));
            }
        }

        public float RadialDistortionK2
        {
            get
            {
                uint offset = (uint)(5 + (ProjectionModelPresent ? 1 : 0) + (SensorSizePresent ? 8 : 0) + (FocalLengthPresent ? 4 : 0) + (PrincipalPointRatioPresent ? 8 : 0) );
                return RadialDistortionPresent ? UInt32ToFloat(GetUInt(offset, 4)) : 0.0F;
            }

            set
            {
                uint offset = (uint)(5 + (ProjectionModelPresent ? 1 : 0) + (SensorSizePresent ? 8 : 0) + (FocalLengthPresent ? 4 : 0) + (PrincipalPointRatioPresent ? 8 : 0));
                RadialDistortionPresent = true;
                SetUInt(offset, 4, FloatToUInt32(value));
            }
        }

        public ushort LensTransferDataPoints
        {
            get
            {
                // All eight radial distortion bytes are counted here, matching the
                // K1/K2 offsets, which allow for eight.
                uint offset = (uint)(1 + (RadialDistortionPresent ? 8 : 0) + (ProjectionModelPresent ? 1 : 0) + (SensorSizePresent ? 8 : 0) + (FocalLengthPresent ? 4 : 0) + (PrincipalPointRatioPresent ? 8 : 0));
                // Reads the two-byte count at the start of the lens transfer block, or returns 0
                // when the flag is clear.
                return LensTransferFunctionPresent ? (ushort)GetUInt(offset, 2) : (ushort)0;
            }
        }

        public uint LensTransferFunctionSize
        {
            // The block takes four bytes for each data point plus four more, so 3 points occupy 16
            // bytes. Source and the two angles use this size to skip the block.
            get { return LensTransferFunctionPresent ? (LensTransferDataPoints + 1u) * 4 : 0; }
        }

        public enum SourceType
        {
            InertialMeasurementUnit = 1,
            PTZController = 2
        };

        public SourceType Source
        {
            get
            {
                // The source byte comes after every earlier section, including the lens transfer
                // block, and is read with GetBits(offset, 4, 4). Unlike the angles, it is read and
                // written without checking GroundPlaneAnglePresent.
                uint offset = (uint)(1 + (RadialDistortionPresent ? 8 : 0) + (int)LensTransferFunctionSize + (ProjectionModelPresent ? 1 : 0) + (SensorSizePresent ? 8 : 0) + (FocalLengthPresent ? 4 : 0) + (PrincipalPointRatioPresent ? 8 : 0));
                return (SourceType)GetBits((int)offset, 4, 4);
            }
            set
            {
                uint offset = (uint)(1 + (RadialDistortionPresent ? 8 : 0) + (int)LensTransferFunctionSize + (ProjectionModelPresent ? 1 : 0) + (SensorSizePresent ? 8 : 0) + (FocalLengthPresent ? 4 : 0) + (PrincipalPointRatioPresent ? 8 : 0));
                SetBits((int)offset, 4, 4, (byte)value);
            }
        }

        public float TiltAngle
        {
            get
            {
                // Tilt starts one byte after the source byte, so its base is 2 rather than 1. With
                // every section present and 3 transfer points, it sits at 2 + 8 + 16 + 1 + 8 + 4 +
                // 8 = 47.
                uint offset = (uint)(2 + (RadialDistortionPresent ? 8 : 0) + (int)LensTransferFunctionSize + (ProjectionModelPresent ? 1 : 0) + (SensorSizePresent ? 8 : 0) + (FocalLengthPresent ? 4 : 0) + (PrincipalPointRatioPresent ? 8 : 0));
                return GroundPlaneAnglePresent ? GetAngle(offset) : 0.0f;
            }
            set
            {
                uint offset = (uint)(2 + (RadialDistortionPresent ? 8 : 0) + (int)LensTransferFunctionSize + (ProjectionModelPresent ? 1 : 0) + (SensorSizePresent ? 8 : 0) + (FocalLengthPresent ? 4 : 0) + (PrincipalPointRatioPresent ? 8 : 0));
                // Writes only when GroundPlaneAnglePresent is already set. Unlike the other
                // setters it does not turn its flag on, so a write to a tag without the flag
                // changes nothing.
                if (GroundPlaneAnglePresent) SetAngle(offset, value);
            }
        }
        public float RollAngle
        {
            get
            {
                // Roll follows the four tilt bytes, so its base is 6, and it is decoded with
                // GetAngleNeg rather than GetAngle.
                uint offset = (uint)(6 + (RadialDistortionPresent ? 8 : 0) + (int)LensTransferFunctionSize + (ProjectionModelPresent ? 1 : 0) + (SensorSizePresent ? 8 : 0) + (FocalLengthPresent ? 4 : 0) + (PrincipalPointRatioPresent ? 8 : 0));
                return GroundPlaneAnglePresent ? GetAngleNeg(offset) : 0.0f;
            }
            set
            {
                uint offset = (uint)(6 + (RadialDistortionPresent ? 8 : 0) + (int)LensTransferFunctionSize + (ProjectionModelPresent ? 1 : 0) + (SensorSizePresent ? 8 : 0) + (FocalLengthPresent ? 4 : 0) + (PrincipalPointRatioPresent ? 8 : 0));
                if (GroundPlaneAnglePresent) SetAngleNeg(offset, value);
            }
        }

    }
}
