/*
 * Gives typed, property-level access to the payload bytes of camera calibration configuration
 * tags. Each class wraps a VcaConfigTag and reads or writes fields at fixed byte offsets through
 * the base helpers. Raw integers become floats through per-field fixed-point scales, so a value
 * can lose precision where a setter truncates. Variable-length parts (calibration elements,
 * polylines, error entries) are found by walking length-prefixed records from the start on every
 * access. Each Print override appends tab-indented lines to the base text, and setters that change
 * a record count ask the parent, if any, to flush its cache.
 */
using System;
using System.Drawing;

namespace Britetec.VidosLite
{
    /// <summary>
    /// Each value has its own SourceInfo byte just before it. Payload: byte 0 is the model, byte 1
    /// the elevation source, bytes 2..5 the elevation, byte 6 the tilt source, tilt from byte 7,
    /// byte 11 the roll source and roll from byte 12.
    /// </summary>
    public class CalibCameraSurrounding : VcaConfigTag
    {
        #region enums
        public enum SurroundingModelType
        {
            HorizontalGroundPlane = 0,
            InclinedGroundPlane = 1,
        }
        #endregion enums

        /// <summary>
        /// Creates a tag from the constants passed to the base constructor, whereas the other
        /// overload wraps an existing tag.
        /// </summary>
        public CalibCameraSurrounding() : base(4098u, 6)
        { }
        public CalibCameraSurrounding(VcaConfigTag tag) : base(tag) { }

        public SurroundingModelType SurroundingModel
        {
            // The byte is cast straight to the enum, so a value other than 0 or 1 yields an
            // unnamed SurroundingModelType that prints as its number.
            get => (SurroundingModelType)payload[0];
            set => payload[0] = (byte)value;
        }
        public SourceInfo ElevationInfo
        {
            get => GetInfo(1);
            set => SetInfo(1, value);
        }

        /// <summary>
        /// Stored at payload bytes 2..5 as unsigned 16.16 fixed point (raw value / 65536).
        /// </summary>
        public float Elevation
        {
            get => UInt32ToFloat(GetUInt(2, 4));
            set => SetUInt(2, 4, FloatToUInt32(value));
        }
        public SourceInfo TiltAngleInfo
        {
            get => GetInfo(6);
            set => SetInfo(6, value);
        }
        public float TiltAngle
        {
            get => GetAngle(7);
            set => SetAngle(7, value);
        }
        public SourceInfo RollAngleInfo
        {
            get => GetInfo(11);
            set => SetInfo(11, value);
        }
        public float RollAngle
        {
            // Roll goes through the GetAngleNeg/SetAngleNeg pair, the same pair used for roll in
            // CalibCameraSensorOrientationInfo, while tilt uses GetAngle.
            get => GetAngleNeg(12);
            set => SetAngleNeg(12, value);
        }
        public override string Print(uint maxlength)
        {
            string s = base.Print(maxlength)
                + "\n\t\tSurroundingModel: "
                + SurroundingModel.ToString();
            // A value is printed only when its SourceInfo is not Undefined.
            if (ElevationInfo != SourceInfo.Undefined)
            {
                s += "\n\t\tElevation: " + Elevation.ToString() + " m (" + ElevationInfo.ToString() + ")";
            }
            // Tilt and roll are printed only for the inclined ground plane model; for a horizontal
            // plane they are skipped even when their source is defined.
            if (SurroundingModel == SurroundingModelType.InclinedGroundPlane)
            {
                if (TiltAngleInfo != SourceInfo.Undefined)
                {
                    s += "\n\t\tTiltAngle: " + TiltAngle.ToString() + " degree (" + TiltAngleInfo.ToString() + ")";
                }
                if (RollAngleInfo != SourceInfo.Undefined)
                {
                    s += "\n\t\tRollAngle: " + RollAngle.ToString() + " degree (" + RollAngleInfo.ToString() + ")";
                }
            }
            return s;
        }
    }
    /// <summary>
    /// Payload: byte 0 is the source info, bytes 1..2 the number of data points and bytes 3..4 the
    /// theta factor, each a 2-byte unsigned value read by GetUInt.
    /// </summary>
    public class CalibCameraLensFunction : VcaConfigTag
    {
        public CalibCameraLensFunction(VcaConfigTag tag) : base(tag){}

        public SourceInfo Info
        {
            get => GetInfo(0);
            set => SetInfo(0, value);
        }

        public uint NumberOfPoints
        {
            get => GetUInt(1, 2);
            set => SetUInt(1, 2, value);
        }
        public uint FactorTheta
        {
            get => GetUInt(3, 2);
            set => SetUInt(3, 2, value);
        }
        public override string Print(uint maxlength)
        {
            string s = base.Print(maxlength);

            // Both counts are printed only when the source info is defined.
            if (Info != SourceInfo.Undefined)
            {
                s += "\n\t\tNumber of data points: "
                        + NumberOfPoints.ToString()
                        + ", factor theta: "
                        + FactorTheta.ToString()
                        + " (" + Info.ToString() + ")";
            }
            return s;
        }
    }
    /// <summary>
    /// Payload bytes 0..3 hold the elevation in metres as unsigned 16.16 fixed point (raw value / 65536).
    /// </summary>
    public class CalibCameraGlobalElevation : VcaConfigTag
    {
        public CalibCameraGlobalElevation(VcaConfigTag tag) : base(tag) {}

        public float Elevation
        {
            get => UInt32ToFloat(GetUInt(0, 4));
            set => SetUInt(0, 4, FloatToUInt32(value));
        }
        /// <summary>
        /// Printed with no SourceInfo check, since this payload has no source byte and the
        /// elevation begins at byte 0.
        /// </summary>
        public override string Print(uint maxlength)
        {
            return base.Print(maxlength)
                + "\n\t\tGlobal elevation: "
                + Elevation.ToString()
                + "m";
        }
    }
    /// <summary>
    /// Payload: byte 0 is the source info, bytes 1..4 the signed raw X centre and bytes 5..8 the
    /// signed raw Y centre.
    /// </summary>
    public class CalibCameraOpticalAxis : VcaConfigTag
    {
        public CalibCameraOpticalAxis(VcaConfigTag tag) : base(tag) {}

        public SourceInfo Info
        {
            get => GetInfo(0);
            set => SetInfo(0, value);
        }
        public float CenterX
        {
            // The raw value carries an offset of 16384 and a scale of 32768: raw 16384 reads as
            // 0.0, raw 32768 as 0.5 and raw 0 as -0.5.
            get => (GetInt(1, 4) - 16384) / 32768f;
            set
            {
                // The cast truncates toward zero. Writing 0.25 stores 8192 + 16384 = 24576
                // exactly, but fractions finer than 1/32768 are dropped.
                SetInt(1, 4, (Int32)(value * 32768 + 16384));
            }
        }
        public float CenterY
        {
            get => (GetInt(5, 4) - 16384) / 32768f;
            set
            {
                SetInt(5, 4, (Int32)(value * 32768 + 16384));
            }
        }
        public override string Print(uint maxlength)
        {
            string s = base.Print(maxlength);

            if (Info != SourceInfo.Undefined)
            {
                s += "\n\t\tOptical center: " + CenterX.ToString() + ", " + CenterY.ToString()
                                + ") (" + Info.ToString() + ")";
            }
            return s;
        }
    }
    /// <summary>
    /// Payload: byte 0 is the source info, and bytes 1..4 hold the focal length in thousandths of
    /// the millimetre unit that Print shows.
    /// </summary>
    public class CalibCameraFocalLength : VcaConfigTag
    {
        public CalibCameraFocalLength() : 
            base(4130u, 5)
        { }
        public CalibCameraFocalLength(VcaConfigTag tag) : base(tag) {}

        public SourceInfo Info
        {
            get => GetInfo(0);
            set => SetInfo(0, value);
        }
        public float FocalLength
        {
            get => GetInt(1,4) / 1000.0f;
            set
            {
                // Adding 0.5 before the cast rounds to nearest for non-negative values. 4.0007
                // becomes 4000.7 + 0.5 = 4001.2, is stored as 4001 and reads back as 4.001.
                SetInt(1,4, (Int32)(value * 1000 + 0.5f));
            }
        }
        public override string Print(uint maxlength)
        {
            string s = base.Print(maxlength);

            if (Info != SourceInfo.Undefined)
            {
                s += "\n\t\tFocal length: " + FocalLength.ToString() + " mm (" + Info.ToString() + ")";
            }
            return s;
        }

    }
    /// <summary>
    /// Payload: byte 0 is the source info, and bytes 1..4 (X) and 5..8 (Y) hold unsigned values
    /// with 24 fractional bits.
    /// </summary>
    public class CalibCameraOpeningRatios : VcaConfigTag
    {
        public CalibCameraOpeningRatios(VcaConfigTag tag) : base(tag) {}

        public SourceInfo Info
        {
            get => GetInfo(0);
            set => SetInfo(0, value);
        }
        public float OpeningRatioX
        {
            // The raw value is divided by 2^24 = 16777216, so raw 25165824 reads as 1.5; the
            // setter's cast truncates any finer fraction.
            get => GetUInt(1, 4) / (float)(1u << 24);
            set
            {
                SetUInt(1, 4, (uint)(value * (1u<<24)));
            }
        }
        public float OpeningRatioY
        {
            get => GetUInt(5, 4) / (float)(1u<<24);
            set
            {
                SetUInt(5, 4, (uint)(value * (1u << 24)));
            }
        }
        public override string Print(uint maxlength)
        {
            string s = base.Print(maxlength);
            if (Info != SourceInfo.Undefined)
            {
                s += "\n\t\tOpening ratio X,Y: (" +
                    OpeningRatioX.ToString() +
                    ", " + OpeningRatioY.ToString() + ") (" + Info.ToString() + ")";
            }
            return s;
        }
    }
    /// <summary>
    /// Payload: byte 0 is the element count, followed by that many records, each made of a type
    /// byte, a length byte and that many data bytes.
    /// </summary>
    public class CalibCameraCalibrationElements : VcaConfigTag
    {
        public CalibCameraCalibrationElements(VcaConfigTag tag) : base(tag) {}

        public byte NumberOfElements
        {
            get => this.payload[0];
            set
            {
                this.payload[0] = value;
                // Only the count byte changes; no records are added or removed, so callers must
                // keep the records matching the count. The parent, if any, is then asked to flush
                // its cache.
                parent?.FlushCache();
            }
        }
        /// <summary>
        /// Walks from byte 1 past i records on every call, so one wrong length byte misplaces every
        /// later element. With a first record of length 20, i = 1 moves pos from 1 to 2, then to 2
        /// + 20 + 1 = 23, the start of the second record.
        /// </summary>
        public Element GetElement(uint i)
        {
            uint pos = 1;
            for (int j = 0; j < i; j++)
            {
                pos++; //type
                pos += (uint)(payload[pos] + 1);
            }
            return new Element(payload, pos);
        }

        public override string Print(uint maxlength)
        {
            string s = base.Print(maxlength)
                + "\n\t\tNumber of elements: "
                + NumberOfElements.ToString();
            for (uint i = 0; i < NumberOfElements; i++)
            {
                // Each element is read inside its own try, so a record that runs past the payload
                // adds the exception message and the loop goes on to the next index.
                try
                {
                    Element e = GetElement(i);
                    s += "\n\t\t" + e.ToString();
                }
                catch (System.Exception e)
                {
                    s += "\n" + e.Message + "\n";
                }
            }
            return s;
        }
        /// <summary>
        /// Views one element record as its own tag. The base constructor receives the type byte,
        /// the buffer, the data start two bytes further on and the length byte. Points take 8 bytes
        /// each from the data start, and the size value follows the last point.
        /// </summary>
        public class Element : VcaConfigTag
        {
            private enum Type
            {
                LineInGroundPlane = 1,
                LinePerpendicularOnGroundPlane = 2,
                RightAngleInGroundPlane = 4,
                AngleInGroundPlane = 5
            }
            readonly uint _numberofPoints;
            public Element(byte[] buffer, uint offset)
                    : base(buffer[offset], buffer, offset + 2, buffer[offset + 1])
            {
                // Types 1 and 2 are lines with two points, and types 4 and 5 are angles with
                // three. Any other type gets zero points, so its Size is read from data offset 0.
                switch (Id)
                {
                    case (uint)Type.LineInGroundPlane:
                    case (uint)Type.LinePerpendicularOnGroundPlane:
                        _numberofPoints = 2;
                        break;
                    case (uint)Type.RightAngleInGroundPlane:
                    case (uint)Type.AngleInGroundPlane:
                        _numberofPoints = 3;
                        break;
                    default:
                        _numberofPoints = 0;
                        break;
                }
            }
            public float Size
            {
                get
                {
                    // A right angle stores no size and always reports 90. A general angle reads
                    // its angle at offset 24, directly after its three 8-byte points.
                    if (Id == (uint)Type.RightAngleInGroundPlane) { return 90; }
                    if (Id == (uint)Type.AngleInGroundPlane) { return GetAngle(24); }
                    // Lines read a 16.16 value placed after their points, so two points put it at
                    // offset 16.
                    return UInt32ToFloat(GetUInt(_numberofPoints * 8, 4));
                }
                set
                {
                    if (Id == (uint)Type.AngleInGroundPlane) { SetAngle(24, value); }
                    // Ids below 4 are the two line types plus unknown ids 0 and 3. A right angle
                    // ignores writes, since its size is fixed.
                    if (Id < (uint)Type.RightAngleInGroundPlane)
                    {
                        SetUInt(_numberofPoints * 8, 4, FloatToUInt32(value));
                    }
                }
            }
            public uint NumberOfPoints() { return _numberofPoints; }
            /// <summary>
            /// Point index i maps to data offset i*8 with an 8-byte size; GetPoint reads the same
            /// bytes as an integer Point.
            /// </summary>
            public PointF GetPointF(uint i) { return GetPointF(i * 8, 8); }
            public Point GetPoint(uint i)
            {
                return GetPoint(i * 8,8);
            }
            public void SetPointF(uint i, PointF p)
            {
                SetPointF(i * 8, p, 8);
            }

            public override string Print(uint maxlength)
            {

                string s = ((Type)Id).ToString();
                for (uint i = 0; i < NumberOfPoints(); i++)
                {
                    s += "\n\t\t" + GetPointF(i) + "\t" + GetPoint(i);
                }
                s += "\n\t\t" + Size;
                // The unit follows the type: metres for ids below 4, and degrees for ids 4 and
                // above.
                if (Id < (int)Type.RightAngleInGroundPlane)
                {
                    s += " [m]";
                }
                else
                {
                    s += " [degree]";
                }
                return s;
            }
        }

    }
    /// <summary>
    /// Byte 0 holds two presence flags, bit 7 for zoom and bit 6 for pan/tilt. The fields after it
    /// are packed with no gaps, so their offsets depend on which flags are set.
    /// </summary>
    public class CalibCameraCalibrationElementsPosition : VcaConfigTag
    {
        public CalibCameraCalibrationElementsPosition(VcaConfigTag tag) : base(tag) {}

        public bool ZoomInfoPresent { get => GetBit(0, 7); set => SetBit(0, 7, value); }
        public bool PTInfoPresent { get => GetBit(0, 6); set => SetBit(0, 6, value); }
        public float FocalLength
        {
            get
            {
                // Uses the same offset-16384, scale-32768 encoding as the optical centre, and
                // reads 0 when the zoom flag is clear.
                if (ZoomInfoPresent) { return (GetInt(1, 4) - 16384) / 32768f; }
                return 0;
            }
            set
            {

                // Writing sets the zoom flag, which moves pan and tilt 4 bytes later; values
                // already written at the old offsets are not moved.
                if (!ZoomInfoPresent) { ZoomInfoPresent = true; }
                SetInt(1, 4, (Int32)(value * 32768 + 16384));
            }
        }
        public float PanAngle
        {
            get
            {
                // With zoom present, pan is at byte 5 and tilt at byte 9; without it, pan is at
                // byte 1 and tilt at byte 5. Both read 0 when the pan/tilt flag is clear.
                if (PTInfoPresent) { return GetAngle((uint)(ZoomInfoPresent ? 5 : 1)); }
                return 0;
            }
            set
            {
                // Setting either angle sets the shared pan/tilt flag, so the other angle then
                // reads whatever bytes sit at its offset.
                if (!PTInfoPresent) { PTInfoPresent = true; }
                SetAngle((uint)(ZoomInfoPresent ? 5 : 1), value);
            }
        }
        public float TiltAngle
        {
            get
            {
                if (PTInfoPresent) { return GetAngle((uint)(ZoomInfoPresent ? 9 : 5)); }
                return 0;
            }
            set
            {
                if (!PTInfoPresent) { PTInfoPresent = true; }
                SetAngle((uint)(ZoomInfoPresent ? 9 : 5), value);
            }
        }
        public override string Print(uint maxlength)
        {
            string s = base.Print(maxlength);
            if (ZoomInfoPresent) { s += "\n\t\tFocal length: " + FocalLength.ToString(); }
            if (PTInfoPresent)
            {
                s += "\n\t\tPanAngle: " + PanAngle.ToString() + " degree";
                s += "\n\t\tTiltAngle: " + TiltAngle.ToString() + " degree";
            }
            return s;
        }
    }
    /// <summary>
    /// From Offset on, the payload holds a polyline count byte, then, for each polyline, a
    /// point-count byte followed by that many 4-byte points. Offset stays 0 unless a subclass moves
    /// it.
    /// </summary>
    public class PolyLineTag : VcaConfigTag
    {
        protected uint Offset;

        public PolyLineTag(VcaConfigTag tag) : base(tag) {}

        /// <summary>
        /// Changing the count adds or removes no point data; the parent, if any, is asked to flush
        /// its cache.
        /// </summary>
        public byte NumberOfPolylines { get => this.payload[Offset]; set { this.payload[Offset] = value; parent?.FlushCache(); }
        }
        /// <summary>
        /// Skips the earlier polylines starting from Offset + 1. At Offset 0 with a first polyline
        /// of 3 points, polyline 1 begins at 1 + 1 + 3*4 = 14.
        /// </summary>
        protected uint PolylinePosition(uint polygon)
        {
            uint pos = Offset + 1;
            for (uint i = 0; i < polygon; i++) { pos += 1 + (uint)payload[pos] * 4; }
            return pos;
        }
        public byte GetNumberOfPoints(uint polygon)
        {
            return payload[PolylinePosition(polygon)];
        }
        public PointF GetPolygonPoint(uint polygon, uint point)
        {
            // Points follow the count byte at 4 bytes each, so point 2 of a polyline starting at
            // 14 lies at 14 + 1 + 8 = 23.
            return GetPointF(PolylinePosition(polygon) + 1 + point * 4, 4);
        }
        public void SetPolygonPoint(uint polygon, uint point, Point p)
        {
            // The setter takes an integer Point while the getter returns PointF; both treat points
            // as 4 bytes wide.
            SetPoint(PolylinePosition(polygon) + 1 + point * 4, p,4);
        }

        public override string Print(uint maxlength)
        {
            string s = base.Print(maxlength) + "\n\t\tNumber of polylines: "
                                                + NumberOfPolylines.ToString();
            for (uint i = 0; i < NumberOfPolylines; i++)
            {
                uint points = GetNumberOfPoints(i);
                s += "\n\t\t\tNumber of points: " + points.ToString() + "\n\t\t\t";
                for (uint j = 0; j < points; j++)
                {
                    s += GetPolygonPoint(i, j) + " ";
                }
            }
            return s;
        }

    }
    public class CalibCameraHorizonLine : PolyLineTag
    {
        public CalibCameraHorizonLine(VcaConfigTag tag) : base(tag) { }
    }
    public class CalibCameraDetectionLimitLine:PolyLineTag
    {
        public CalibCameraDetectionLimitLine(VcaConfigTag tag): base(tag)
        {
            // Offset 3 skips the source byte and the 2-byte object height, so the polyline data
            // starts at byte 3.
            Offset = 3;
        }
        public SourceInfo Info
        {
            get => GetInfo(0);
            set => SetInfo(0, value);
        }

        public uint ObjectHeight
        {
            get => GetUInt(1, 2);
            set => SetUInt(1, 2, value);
        }
        public override string Print(uint maxlength)
        {
            string s = base.Print(maxlength) + "\n\t\tNumber of polylines: "
                                                + NumberOfPolylines.ToString();
            for (uint i = 0; i < NumberOfPolylines; i++)
            {
                uint points = GetNumberOfPoints(i);
                s += "\n\t\t\tNumber of points: " + points.ToString() + "\n\t\t\t";
                for (uint j = 0; j < points; j++)
                {
                    s += GetPointF(i, j) + " ";
                }
            }
            return s;
        }
    }

    /// <summary>
    /// Adds no typed fields and no Print override, so only the base output is shown.
    /// </summary>
    public class CalibCameraCalibrationEstimationInfo : VcaConfigTag
    {
        public CalibCameraCalibrationEstimationInfo(VcaConfigTag tag) : base(tag) { }
    }
    /// <summary>
    /// Payload: byte 0 is the source info, and bytes 1..4 and 5..8 hold the raw unsigned width and
    /// height. The metric values divide by 1000 and print as millimetres, so raw 6400 reads as 6.4.
    /// </summary>
    public class CalibCameraEffectiveSensorSize : VcaConfigTag
    {
        public CalibCameraEffectiveSensorSize(VcaConfigTag tag) : base(tag){}

        public SourceInfo Info
        {
            get => GetInfo(0);
            set => SetInfo(0, value);
        }
        public uint Width
        {
            get => GetUInt(1, 4);
            set => SetUInt(1, 4, value);
        }
        public uint Height
        {
            get => GetUInt(5, 4);
            set => SetUInt(5, 4, value);
        }
        public float MetricWidth => GetUInt(1, 4) / 1000.0f;
        public float MetricHeight => GetUInt(5, 4) / 1000.0f;
        public override string Print(uint maxlength)
        {
            string s = base.Print(maxlength);
            if (Info != SourceInfo.Undefined)
            {
                s += "\n\t\tEffective sensor size V/H [mm]: ("
                      + MetricWidth.ToString() + ", " + MetricHeight.ToString()
                      + ") (" + Info.ToString() + ")";
            }
            return s;
        }
    }
    /// <summary>
    /// Pan sits at bytes 0..3 and tilt at bytes 4..7. With no source byte, both are always printed.
    /// </summary>
    public class CalibCameraMovingPlatformOrientation : VcaConfigTag
    {
        public CalibCameraMovingPlatformOrientation(VcaConfigTag tag) : base(tag) {}

        public float PanAngle
        {
            get => GetAngle(0);
            set => SetAngle(0, value);
        }
        public float TiltAngle
        {
            get => GetAngle(4);
            set => SetAngle(4, value);
        }
        public override string Print(uint maxlength)
        {
            return base.Print(maxlength)
                + "\n\t\tPanAngle: " + PanAngle.ToString() + " degree "
                + "\n\t\tTiltAngle: " + TiltAngle.ToString() + " degree ";
        }
    }
    /// <summary>
    /// Tilt starts at byte 0 and roll at byte 4, with roll using the GetAngleNeg pair; there is no
    /// source byte, so both are always printed.
    /// </summary>
    public class CalibCameraSensorOrientationInfo : VcaConfigTag
    {
        public CalibCameraSensorOrientationInfo(VcaConfigTag tag) : base(tag){}

        public float TiltAngle
        {
            get => GetAngle(0);
            set => SetAngle(0, value);
        }
        public float RollAngle
        {
            get => GetAngleNeg(4);
            set => SetAngleNeg(4, value);
        }
        public override string Print(uint maxlength)
        {
            return base.Print(maxlength)
                + "\n\t\tTiltAngle: " + TiltAngle.ToString() + " degree "
                + "\n\t\tRollAngle: " + RollAngle.ToString() + " degree ";
        }
    }

    /// <summary>
    /// Payload: byte 0 is the error count, followed by records of an error type byte, a length byte
    /// and that many data bytes.
    /// </summary>
    public class CalibCameraErrorDescription : VcaConfigTag
    {
        private enum ErrorType
        {
            None = 0,
            InputOutOfRange = 1,
            InputInconsistent = 4,
            NotEnoughCalibInfo = 7,
            CalibInfoNotSuitable = 16,
            Internal = 253
        };

        public CalibCameraErrorDescription(VcaConfigTag tag) : base(tag) { }

        public byte NumberOfElements
        {
            // An empty payload reads as zero errors, but the setter still writes byte 0 and so
            // needs at least one byte.
            get => payload.Length > 0 ? payload[0] : (byte)0;
            set
            {
                this.payload[0] = value;
                parent?.FlushCache();
            }
        }
        /// <summary>
        /// Collects only each record's type byte, skipping its length byte and data. A payload of
        /// {2, 1, 0, 7, 1, 9} gives the list {1, 7}, with p moving from 1 to 3 to 6.
        /// </summary>
        public System.Collections.Generic.List<byte> ErrorTags()
        {
            int n = NumberOfElements;
            int p = 1;
            System.Collections.Generic.List<byte> list = new System.Collections.Generic.List<byte>();
            for (int i = 0; i < n; i++)
            {
                list.Add(payload[p]);
                p++;
                p += payload[p] + 1;
            }
            return list;
        }

        public override string Print(uint maxlength)
        {

            string s = base.Print(maxlength)
                + "\n\t\tNumber of errors: "
                + NumberOfElements.ToString();
            var list = ErrorTags();
            foreach (var i in list)
            {
                // Type bytes outside the enum fall to the default branch and are printed by their
                // number.
                switch ((ErrorType)i)
                {
                    case ErrorType.None:
                        s += "\n\t\t No error.";
                        break;
                    case ErrorType.InputOutOfRange:
                        s += "\n\t\t Input out of range.";
                        break;
                    case ErrorType.InputInconsistent:
                        s += "\n\t\t Input is inconsitent.";
                        break;
                    case ErrorType.NotEnoughCalibInfo:
                        s += "\n\t\t Not enough calibration information.";
                        break;
                    case ErrorType.CalibInfoNotSuitable:
                        s += "\n\t\t Calibration information is not suitable.";
                        break;
                    case ErrorType.Internal:
                        s += "\n\t\t Internal error.";
                        break;
                    default: s += "\n\t\t Unknown error tag " + i.ToString(); break;
                }
            }
            return s;
        }
    }
}
