/*
 * Gives typed access to three kinds of calibration and VCA tag payloads, each reading and writing
 * its bytes through the big-endian helpers inherited from VcaConfigTag. VcaSensitiveArea keeps a
 * flag in byte 0 and passes the rest of its payload to a polygon or block mask view.
 * CalibCameraOrientation stores pan, tilt and roll, each as a source byte followed by a 4-byte
 * angle. CalibCameraPosition stores a source byte, a coordinate system byte, then either
 * geographic or local coordinates at shared offsets. Each Print starts from the base hex dump and
 * appends the decoded fields.
 */
namespace Britetec.VidosLite
{
    /// <summary>
    /// Byte 0 bit 7 selects the mask kind, and payload bytes from index 1 to the end hold the mask
    /// itself.
    /// </summary>
    public class VcaSensitiveArea : VcaConfigTag
    {
        public VcaSensitiveArea(VcaConfigTag tag) : base(tag)
        {

        }

        /// <summary>
        /// Bit 7 is the most significant bit of byte 0, since GetBit counts bits from the low end.
        /// </summary>
        public bool UsePolygon
        {
            get { return GetBit(0, 7); }
            set { SetBit(0, 7, value);  }
        }

        public VcaSensitivityMaskPolygonBased SensitivityPolygonMask
        {
            // Each read builds a fresh tag from a copy of payload bytes 1 onward, so edits to the
            // returned mask never reach this tag's payload. With a null payload the mask tag gets
            // no payload either.
            get { return new VcaSensitivityMaskPolygonBased (new VcaConfigTag(0x44, payload, 1, (uint) (payload != null ? payload.Length-1 : 1))); }
        }

        public VcaSensitivityMaskBlockBased SensitivityBlockMask
        {
            // Reads the same bytes as SensitivityPolygonMask under a different tag id; only
            // UsePolygon decides which of the two views Print shows.
            get { return new VcaSensitivityMaskBlockBased (new VcaConfigTag(0x43, payload, 1, (uint) (payload != null ? payload.Length-1 : 1))); }
        }

        public override string Print(uint maxlength)
        {
            var result = base.Print(maxlength) + "\n\t\tMask:";

            if (UsePolygon)
            {
                result += SensitivityPolygonMask.ToString();
            }
            else
            {
                result += SensitivityBlockMask.ToString();
            }

            result += "\n\t\t" + (UsePolygon ? "Polygon-based" : "Block-based") + " sensitive mask flag";
            return result;
        }
    }

    /// <summary>
    /// The payload holds three 5-byte groups, each a source byte then a 4-byte angle: pan at 0,
    /// tilt at 5 and roll at 10.
    /// </summary>
    public class CalibCameraOrientation : VcaConfigTag
    {
        /// <summary>
        /// Allocates a zero-filled 15-byte payload, exactly the three groups, so every angle reads
        /// as 0 and every source as Undefined.
        /// </summary>
        public CalibCameraOrientation() : base (4096, 15) 
        {
        }
        public CalibCameraOrientation(VcaConfigTag tag) : base(tag) { }

        public VcaConfigTag.SourceInfo PanAngleInfo
        {
            get { return GetInfo(0); }
            set { SetInfo(0, value); }
        }

        public float PanAngle
        {
            // Pan is read in the 0 to 360 degree range, while tilt and roll go through GetAngleNeg
            // and come back in -180 to 180.
            get { return GetAngle(1); }
            set { SetAngle(1 , value); }
        }


        public VcaConfigTag.SourceInfo TiltAngleInfo
        {
            get { return GetInfo(5); }
            set { SetInfo(5, value); }
        }

        public float TiltAngle
        {
            get { return GetAngleNeg(6); }
            set { SetAngleNeg(6, value); }
        }

        public VcaConfigTag.SourceInfo RollAngleInfo
        {
            get { return GetInfo(10); }
            set { SetInfo(10, value); }
        }

        public float RollAngle
        {
            get { return GetAngleNeg(11); }
            set { SetAngleNeg(11, value); }
        }


        public override string Print(uint maxlength)
        {
            var result = base.Print(maxlength);

            // Angles whose source byte is Undefined are left out of the printout, and so are
            // angles past the end of a short payload, because GetInfo reports Undefined there.
            if (PanAngleInfo != SourceInfo.Undefined)
            {
                result += "\n\t\tPanAngle: " + PanAngle.ToString() + " degree (" + PanAngleInfo.ToString() + ")";
            }
            if (TiltAngleInfo != SourceInfo.Undefined)
            {
                result += "\n\t\tTiltAngle: " + TiltAngle.ToString() + " degree (" + TiltAngleInfo.ToString() +")";
            }
            if (RollAngleInfo != SourceInfo.Undefined)
            {
                result += "\n\t\tRollAngle: " + RollAngle.ToString() + " degree (" + RollAngleInfo.ToString() +")";
            }

            return result;
        }
    }

    /// <summary>
    /// Byte 0 is the source and byte 1 the coordinate system; the rest depends on it. The
    /// geographic layout puts latitude at bytes 2-9, longitude at 10-17 and height at 18-21. The
    /// local layout puts X at 2-5, Y at 6-9 and Z at 10-13, so writing one layout overwrites the
    /// other.
    /// </summary>
    public class CalibCameraPosition : VcaConfigTag
    {
        public enum CoordinateSystemType
        {
            NotSet,
            Local,
            WGS1984
        }
        public CalibCameraPosition(VcaConfigTag tag) : base(tag) { }
         
        public VcaConfigTag.SourceInfo Info
        {
            get { return GetInfo(0); }
            set { SetInfo(0, value); }
        }

        public CoordinateSystemType CoordinateSystem
        {
            // Indexes the payload directly, so it needs at least 2 bytes, and a byte outside the
            // enum comes back as its numeric value.
            get { return (CoordinateSystemType)payload[1]; }
            // Writes the byte itself rather than through a helper, so it calls FlushCache here the
            // way the inherited setters do.
            set { payload[1] = (byte)value; if (parent != null) parent.FlushCache(); }
        }

        #region WGS1984 Coordinate System
        public double Latitude
        {
            get { return GetAngle64(2); }
            set { SetAngle64(2, value); }
        }

        public double Longitude
        {
            get { return GetAngle64(10); }
            set { SetAngle64(10, value); }
        }

        public float Height
        {
            // Signed 16.16 fixed point: a stored 98304 reads as 1.5, and a field beyond a short
            // payload reads as 0.
            get { return Int32ToFloat(GetInt(18,4)); }
            set { SetInt(18, 4, FloatToInt32(value)); }
        }
        #endregion
        #region Local Coordinate System
        public double X
        {
            // Exposed as a double but stored in 32 bits of 16.16 fixed point, so values move in
            // steps of 1/65536 and stay within about ±32768.
            get { return Int32ToDouble(GetInt(2,4)); }
            set { SetInt(2, 4, DoubleToInt32(value)); }
        }

        public double Y
        {
            get { return Int32ToDouble(GetInt(6,4)); }
            set { SetInt(6, 4, DoubleToInt32(value)); }
        }

        public float Z
        {
            get { return Int32ToFloat(GetInt(10,4)); }
            set { SetInt(10, 4, FloatToInt32(value)); }
        }

        #endregion

        public override string Print(uint maxlength)
        {
            var result = base.Print(maxlength);

            if (Info != SourceInfo.Undefined)
            {
                result += "\n\t\tCoordinateSystem: " + CoordinateSystem.ToString();
            }

            // Coordinates are printed only for Local or WGS1984 and only with a defined source;
            // NotSet adds nothing.
            switch (CoordinateSystem)
            {
                case CoordinateSystemType.Local:
                    if (Info != SourceInfo.Undefined)
                    {
                        result += "\n\t\t" + Info.ToString() + ": (X,Y,Z) : (" + X.ToString() + ", " + Y.ToString() + ", " + Z.ToString() + ")";
                    }
                    break;

                case CoordinateSystemType.WGS1984:
                    if (Info != SourceInfo.Undefined)
                    {
                        result += "\n\t\t" + Info.ToString() + "(Lat,Long,Height) : (" + Latitude.ToString() + ", " + Longitude.ToString() + ", " + Height.ToString() + ")";
                    }
                    break;
            }

            return result;
        }
    }

}
