/*
 * Holds one tag of a binary VCA configuration: a 16-bit Id and a payload byte array. The parsing
 * constructor reads a big-endian Id and a 2- or 4-byte length from a buffer, and CopyTo writes the
 * same header form back. Protected big-endian accessors for bits, integers, fixed point, angles,
 * points, strings and source bytes let subclasses read fields at fixed offsets. Every setter that
 * writes bytes calls parent.FlushCache when the tag has a parent. Factory replaces a generic tag
 * with the subclass chosen by its Id and attaches that parent, so setters on a tag that never
 * passed through Factory notify nobody.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace Britetec.VidosLite
{
    public class VcaConfigTag
    {
        /// <summary>
        /// Tag body without its header. It is null after the length constructor gets 0 or a
        /// constructor gets a null buffer, and GetBit, GetPointF, CopyTo and Print index it without
        /// a null check.
        /// </summary>
        protected byte[] payload;

        /// <summary>
        /// Assigned in Factory; when non-null, setters call its FlushCache after changing bytes.
        /// </summary>
        protected VcaConfiguration parent;

        public virtual uint Length
        {
            // A null payload counts as length 0, so the range checks in GetInt, GetUInt, GetString
            // and GetInfo treat it as empty.
            get {  return payload != null ? (uint)payload.Length : 0; }
        }

        public bool Extension
        {
            // Uses the same threshold as CopyTo: bodies of 32768 bytes or more need the 6-byte
            // header, because the short form gives up the top bit of its 2-byte length as the
            // long-form flag.
            get { return Length >= 32768; }
        }

        public uint HeaderLength
        {
            get { return Extension ? 6U :4U; }
        }

        public uint Id { get; private set; }

        public virtual byte[] Payload
        {
            get { return payload; }
        }

        /// <summary>
        /// The payload is zero-filled; a length of 0 leaves it null rather than an empty array.
        /// </summary>
        public VcaConfigTag(uint tagId, uint taglength)
        {
            Id = tagId;

            if (taglength > 0)
            {
                payload = new byte[(int)taglength];
            }
        }

        /// <summary>
        /// Goes through the buffer constructor, so the new tag gets its own copy of the bytes and
        /// edits to it do not touch the original; a null payload stays null.
        /// </summary>
        public VcaConfigTag(VcaConfigTag tag) : this(tag.Id, tag.Payload)
        {
            
        }

        public VcaConfigTag(uint tagId, byte[] tagpayload) : this(tagId, tagpayload, 0, (uint)(tagpayload != null ? tagpayload.Length : 0))
        {

        }

        /// <summary>
        /// Copies taglength bytes starting at index into a new array. A null buffer leaves the
        /// payload null even when taglength is nonzero.
        /// </summary>
        public VcaConfigTag(uint tagId, byte[] buffer, uint index, uint taglength)
        {
            Id = tagId;

            if (buffer != null)
            {
                payload = new byte[(int)taglength];
                Array.Copy(buffer, index, payload, 0, taglength);                
            }
        }

        public VcaConfigTag(byte[] buffer, uint offset)
        {
            if (buffer == null)
            {
                payload = null;
                return;
            }
            uint tagLength = 0;

            // At least 4 bytes must follow offset; with fewer, Id stays 0 and tagLength stays 0,
            // so the tag ends up with an empty payload.
            if (buffer.Length > (offset + 3))
            {
                // Big-endian Id: bytes 10 00 give 0x1000.
                Id = ((uint)buffer[offset] << 8) + buffer[offset + 1];

                offset += 2;
                // A set top bit marks the long form. For example, 80 00 9C 40 gives length 40000
                // with data starting 6 bytes after the tag start; 00 0F gives length 15 with data
                // starting after 4 bytes.
                if ((buffer[offset] & 128) != 0)
                {
                    tagLength = ((uint)(buffer[offset] & 0x7f) << 24) + ((uint)buffer[offset+1]<<16) +((uint)buffer[offset+2]<<8) + buffer[offset+3];
                    offset += 4;
                }
                else
                {
                    tagLength = ((uint)buffer[offset] << 8) + buffer[offset + 1];
                    offset += 2;
                }
            }


            if (tagLength == 0)
            {
                // A zero length yields an empty array, not null, unlike the length constructor.
                payload = Array.Empty<byte>();
            }
            else if (buffer.Length >= (offset + tagLength))
            {
                payload = new byte[tagLength];
                Array.Copy(buffer, offset, payload, 0, tagLength);
            }
            else
            {
                // When the declared length runs past the end of the buffer, the payload is null
                // and Length reports 0.
                payload = null;
            }
        }

        /// <summary>
        /// Copy a tag to byte array and return the length from [buffer]
        /// </summary>
        public int CopyTo(byte[] buffer, int offset)
        {
            // Writes the short 4-byte header, or the long 6-byte header for lengths of 32768 or
            // more; the buffer needs room for length plus the header.
            var length = payload.Length;
            var header = 4;
            buffer[offset] = (byte)(Id >> 8);
            buffer[offset + 1] = (byte)(Id & 0xff);
            if (length >= 32768)
            {
                // Sets the top bit to mark the long form that the parsing constructor checks for;
                // 40000 (0x9C40) is written as 80 00 9C 40.
                buffer[offset + 2] = (byte)(((length >> 24) & 0x7f) | 0x80);
                buffer[offset + 3] = (byte)((length >> 16) & 0xff);
                buffer[offset + 4] = (byte)((length >> 8) & 0xff);
                buffer[offset + 5] = (byte)(length & 0xff);
                header = 6;
            }
            else
            {
                // Lengths below 32768 fit in 15 bits, so the flag bit at offset + 2 stays clear.
                buffer[offset + 2] = (byte)(length >> 8);
                buffer[offset + 3] = (byte)(length & 0xff);
            }

            Array.Copy(payload, 0, buffer, offset + header, length);
            // Returns the total bytes written, so the caller can advance its offset to the next
            // tag.
            return length + header;
        }

        protected bool GetBit(int nbyte, int mbit)
        {
            // Bit 0 is the least significant bit; an index outside the payload throws.
            return Convert.ToBoolean((payload[nbyte] >> mbit) & 0x01);
        }

        protected void SetBit(int nbyte, int mbit, bool value)
        {
            byte mask;
           
            mask = (byte) (1 << mbit);

            if (value == true)
            { 
                payload[nbyte] |= mask;
            }
            else
            {
                // Clears only the chosen bit; the & 0xFF keeps the inverted mask within byte
                // range.
                payload[nbyte] &= (byte)(~mask & 0xFF);
            }
            if (parent != null) parent.FlushCache();

        }

        protected byte GetBits(int nbyte, int mbit, int size)
        {
            int f;
            byte mask = 1;

            // Builds size low one-bits; size 3 gives 0b111, and size 0 or 1 leaves the mask at 1.
            for (f = 1; f < size; f++)
            {
                mask <<= 1;
                mask |= 1;
            }

            // With mbit 2 and size 3 this returns bits 2 to 4 shifted down to the low end.
            return (byte)((payload[nbyte] >> mbit) & mask);
        }

        protected void SetBits(int nbyte, int mbit, int size, byte value)
        {
            int f;
            byte mask = 1;

            for (f = 1; f < size; f++)
            {
                mask <<= 1;
                mask |= 1;
            }

            // Moves the field into place. With size 2, mbit 4 and value 2, the mask becomes 0x30,
            // and a byte of 0x0F ends up as 0x2F.
            mask <<= mbit;

            value <<= mbit;

            payload[nbyte] &= (byte)(~mask & 0xFF);
            // Value bits wider than size are cut off by the mask, so neighbouring bits keep their
            // values.
            payload[nbyte] |= (byte)(mask & value);

            if (parent != null) parent.FlushCache();

        }

        /// <summary>
        /// Get a signed integer of a given size
        /// </summary>
        protected int GetInt(uint pos, uint nobytes)
        {
            int result = 0;

            // An out-of-range read returns 0, which cannot be told apart from a stored zero.
            if (((pos + nobytes) > Length))
            {
                return 0;
            }

            for (uint i = 0; i < nobytes; i++)
            {
                // Big-endian accumulation with no sign extension: FF FF read as 2 bytes gives
                // 65535, and only a 4-byte read can return a negative value.
                result = (result << 8) | payload[i + pos];
            }

            return result;
        }

        /// <summary>
        /// Set a signed integer of a given size
        /// </summary>
        protected bool SetInt(uint pos, uint nobytes, int value)
        {
            // Returns false without writing or calling FlushCache.
            if ((pos + nobytes) > Length)
            {
                return false;
            }

            // Fills from the last byte backwards, so the least significant byte lands at pos +
            // nobytes - 1. Writing 0x01020304 into 2 bytes stores 03 04 and drops the higher
            // bytes.
            for (int i = (int)(nobytes - 1); i >= 0; i--)
            {
                payload[i + pos] = (byte)(value & 0xff);
                value >>= 8;
            }
            if (parent != null) parent.FlushCache();

            return true;
        }



        public class Point {
            public uint X;
            public uint Y;

            public Point(uint x, uint y) {
                this.X = x;
                this.Y = y;
            }

            public override string ToString() {
                return "("+ X +"," + Y + ")";
            }
        }

        public class PointF {
            public float X;
            public float Y;

            public PointF(float x, float y) {
                this.X = x;
                this.Y = y;
            }

            public override string ToString() {
                return "("+ X +"," + Y + ")";
            }
        }

        public enum ProjectionType
        { 
            PerspectiveProjection,
            EquidistantProjection
        };

        public enum SourceInfo
        {
            Undefined,                  ///< The information is not defined.
            FixedByUser,                ///< The information is fixed by the user.
            Calculated,                 ///< The information is calculated by the algorithm.
            InternalSetting,            ///< The information is an internal setting.
            InternalSensor,             ///< The information is from an internal sensor.
            MovingCameraInfo            ///< The information is received from the moving camera.
        };

        /// <summary>
        /// Get a single-precision floating point between -1 and 1
        /// </summary>
        protected PointF GetPointF(uint pos, uint size)
        {
            PointF p = null;
            // Returns null when the payload is shorter than pos + size.
            if (payload.Length >= pos + size) {
                // Each half of size is read as an unsigned value, divided by 16384 and reduced by
                // 1. With size 4, a raw 0 gives -1.0, 0x4000 gives 0.0 and 0x8000 gives 1.0.
                p = new PointF( GetUInt(pos, size/2)/16384.0F -1.0F, GetUInt(pos + size/2, size/2)/16384.0F -1.0F); 
            }
            return p;
        }

        /// <summary>
        /// Set a single-precision floating point between -1 and 1
        /// </summary>
        protected void SetPointF(uint pos, PointF p, uint size) {
            if (payload.Length >= pos + size) {
                // Inverse of GetPointF with rounding: 0.5 becomes 1.5 × 16384 = 24576.
                SetUInt(pos, size/2, (uint) ((p.X+1.0F)*16384 + 0.5F));
                SetUInt(pos + size/2, size/2, (uint) ((p.Y+1.0F)*16384 + 0.5F));
            }
           // FlushCache runs even when the range check skipped the write.
           if (parent != null) parent.FlushCache();
        }

        /// <summary>
        /// Get a point with two unsigned integers
        /// </summary>
        protected Point GetPoint(uint pos, uint size)
        {
            Point p = null;
            if (payload.Length >= pos + size) {
                // Splits size into two equal unsigned fields; size 4 reads X from pos and Y from
                // pos + 2.
                p = new Point( GetUInt(pos, size/2), GetUInt(pos + size/2, size/2));
            }
            return p;
        }

        /// <summary>
        /// Set a point with two unsigned integers
        /// </summary>
        protected void SetPoint(uint pos, Point p, uint size) {
            if (payload.Length >= pos + size) {
                SetUInt(pos, size/2, p.X);
                SetUInt(pos + size/2, size/2, p.Y);
            }
            // FlushCache runs even when nothing was written.
            if (parent != null) parent.FlushCache();
        }

        /// <summary>
        /// Get a large signed integer of a given size
        /// </summary>
        protected long GetInt64(uint pos, uint nobytes)
        {
            long result = 0;

            // Same bounds rule as GetInt: an out-of-range read returns 0.
            if (((pos + nobytes) > Length))
            {
                return 0;
            }

            for (uint i = 0; i < nobytes; i++)
            {
                result = (result << 8) | payload[i + pos];
            }

            return result;
        }

        /// <summary>
        /// Set a large signed integer of a given size
        /// </summary>
        protected bool SetInt64(uint pos, uint nobytes, long value)
        {
            if ((pos + nobytes) > Length)
            {
                return false;
            }

            // Same backward, big-endian fill as SetInt, over up to 8 bytes.
            for (int i = (int)(nobytes - 1); i >= 0; i--)
            {
                payload[i + pos] = (byte)(value & 0xff);
                value >>= 8;
            }
            if (parent != null) parent.FlushCache();

            return true;
        }

        /// <summary>
        /// Get an unsigned integer of a given size
        /// </summary>
        protected uint GetUInt(uint pos, uint nobytes)
        {
            uint result = 0;

            // Same bounds rule as GetInt; the point and angle helpers read through this.
            if (((pos + nobytes) > Length))
            {
                return 0;
            }

            for (uint i = 0; i < nobytes; i++)
            {
                result = (result << 8) | payload[i + pos];
            }

            return result;
        }

        /// <summary>
        /// Set an unsigned integer of a given size
        /// </summary>
        protected bool SetUInt(uint pos, uint nobytes, uint value)
        {
            if ((pos + nobytes) > Length)
            {
                return false;
            }

            // Big-endian write used by SetPoint, SetPointF and SetAngle.
            for (int i = (int)(nobytes - 1); i >= 0; i--)
            {
                payload[i + pos] = (byte)(value & 0xff);
                value >>= 8;
            }
            if (parent != null) parent.FlushCache();

            return true;
        }

        /// <summary>
        /// Get an angle (0-360 degree) converted from a 4 byte unsigned int
        /// </summary>
        protected float GetAngle(uint pos)
        {
            ulong t; // Keep intermediate calcs as unsigned 64-bit
            // The 64-bit intermediate is needed because a raw value times 360000 can exceed 32
            // bits.
            t = GetUInt(pos, 4);
            t *= 360000ul;
            // Scales the full 32-bit range onto millidegrees: a raw 0x40000000 gives 2^30 × 360000
            // >> 32 = 90000, which is 90.000 degrees.
            t >>= 32;

            return (float)t / 1000.0f;
        }

        /// <summary>
        /// Set an angle (0-360 degree) as a 32-bit unsigned integer
        /// </summary>
        protected bool SetAngle(uint pos, float value)
        {
            // The value is truncated to whole millidegrees before scaling.
            ulong t = (ulong)(value * 1000.0f);

            t <<= 32;
            // 90.0 becomes 90000 << 32 / 360000 = 0x40000000. 360.0 gives 2^32, which the uint
            // cast wraps to 0, the same as 0 degrees.
            t /= 360000;
            return SetUInt(pos, 4, (uint)t);
        }

        /// <summary>
        /// Get an angle (0-360 degree) converted from a integer
        /// </summary>
        protected double GetAngle64(uint pos)
        {
            double t; 
            t = GetInt64(pos, 8);
            // Reads 8 signed bytes and divides by the same factor that SetAngle64 multiplies by,
            // so negative angles survive a round trip apart from truncation.
            t /= 5.124095576030431e16;

            return t;
        }

        /// <summary>
        /// Set an angle (0-360 degree) as a 64-bit signed integer
        /// </summary>
        protected bool SetAngle64(uint pos, double value)
        {
            return SetInt64(pos, 8, (long) (value * 5.124095576030431e16));
        }

        /// <summary>
        /// Get an angle (-180 - 180 degrees) converted from a signed integer
        /// </summary>
        protected float GetAngleNeg(uint pos)
        {
            float result;

            result = GetAngle(pos);

            // We wrote it modulo 360 - this shows as values > 180 in buidler.
            if (result > 180.0f)
            {
                // A stored 270 comes back as -90, while exactly 180 stays 180.
                result -= 360.0f;
            }

            return result;
        }

        /// <summary>
        /// Set an angle (-180 - 180 degrees) converted bounded modulo 360 to unsigned integer
        /// </summary>
        protected bool SetAngleNeg(uint pos, float value)
        {
            float t = value;

            // Adds 360 until the value is non-negative: -90 becomes 270, and -450 becomes 270
            // after two passes. Values of 360 or more are passed on unchanged.
            while (t < 0)
            {
                t += 360.0f;
            }

            return SetAngle(pos, t);
        }

        /// <summary>
        /// Get a string of bytes
        /// </summary>
        protected string GetString(uint pos, uint nobytes)
        {
            // Returns an empty string when the range passes the end of the payload.
            if (pos + nobytes > Length)
            {
                return "";
            }

            // Decodes exactly nobytes as UTF-8; zero bytes inside the range stay in the string as
            // characters.
            return System.Text.UTF8Encoding.UTF8.GetString(payload, (int)pos, (int)nobytes);
        }

        public string PrintID()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("TagId: 0x");
            // The Id is printed as four hex digits, followed by its TagID name; an Id with no enum
            // member prints as its number.
            sb.Append(this.Id.ToString("x4"));
            sb.Append(" ");
            sb.Append(((TagID)this.Id).ToString());
            sb.Append(" - ");
            sb.Append(Length);
            sb.Append(" bytes");

            return sb.ToString();
        }

        public virtual string ToString()
        {
            // Produces hyphen-separated hex such as 01-A0; VcaSensitiveArea.Print uses it for its
            // mask views.
            return BitConverter.ToString(payload);
        }

        public virtual string Print(uint maxlength)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(PrintID());
            sb.Append("\n\t\t");

            // Dumps at most maxlength bytes of the payload as hex.
            sb.Append(this.payload.Length <= maxlength ?
                BitConverter.ToString(this.payload) :
                BitConverter.ToString(this.payload, 0, (int)maxlength));

            return sb.ToString();
        }

        /// <summary>
        /// If array changed size, make array larger and copy all data
        /// </summary>
        protected void Resize(int taglength)
        {
            if (payload.Length != taglength)
            {
                // Array.Resize keeps the leading bytes and pads with zeros when growing or cuts
                // off the tail when shrinking. FlushCache is not called here.
                Array.Resize(ref payload, taglength);
            }
        }

        public override int GetHashCode()
        {
            // Hashes only the Id, which stays consistent with Equals because equal tags share an
            // Id.
            return (int)Id;
        }

        public override bool Equals(object obj) {
            // Requires the exact same runtime type, so a generic tag and the subclass Factory
            // builds from it never compare equal.
            if (obj == null || GetType() != obj.GetType()) {
                return false;
            }

            var _obj = (VcaConfigTag)obj;

            // Tags whose payload is null never compare equal.
            if (Length == _obj.Length && 
                Id == _obj.Id && 
                payload != null && _obj.payload != null && 
                payload.SequenceEqual(_obj.payload)) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Based on the tagId, simply create the concrete class.
        /// </summary>
        public static VcaConfigTag Factory(VcaConfigTag tag, VcaConfiguration parent)
        {
            if (tag == null)
            {
                // Factory throws on a null tag before the switch reads Id.
                throw new Exception("tag is null!");
            }

            // For an Id listed below, the result is a new subclass instance built from the tag.
            // For any other Id the same object comes back, only with parent attached.
            switch ((TagID)tag.Id)
            {
                case TagID.TamperDetection:
                    tag = new VcaConfigTamperDetection(tag);
                    break;

                case TagID.TamperDetection2:
                    tag = new VcaConfigTamperDetection2(tag);
                    break;

                case TagID.TamperDetection3:
                    tag = new VcaConfigTamperDetection3(tag);
                    break;

                case TagID.TamperDetection4:
                    tag = new VcaConfigTamperDetection4(tag);
                    break;

                case TagID.FlameDetectionSettings:
                    tag = new VcaConfigFlameDetection(tag);
                    break;

                case TagID.SmokeDetectionSettings:
                    tag = new VcaConfigSmokeDetection(tag);
                    break;

                case TagID.FrameResolution:
                    tag = new VcaFrameResolution(tag);
                    break;

                case TagID.SensitivitySettingsObjectBasedVca:
                    tag = new VcaSensitivitySettingsObjectBasedVca(tag);
                    break;

                case TagID.BasicSettingsObjectBasedVca2:
                    tag = new VcaBasicSettingsObjectBasedVca2(tag);
                    break;

                case TagID.IdleObjectDetectionSettings:
                    tag = new VcaIdleObjectDetectionSettings(tag);
                    break;

                case TagID.ObjectSizeSettings:
                    tag = new VcaObjectSizeSettings(tag);
                    break;

                case TagID.TrackingSettings:
                    tag = new VcaTrackingSettings(tag);
                    break;

                case TagID.SnapshotExtractionSettings:
                    tag = new VcaSnapshotExtractionSettings(tag);
                    break;

                case TagID.GunTrackingSettings:
                    tag = new VcaGunTrackingSettings(tag);
                    break;

                case TagID.BrightnessTamperDetection:
                    tag = new VcaBrightnessTamperDetection(tag);
                    break;

                case TagID.FaceDetectionSettings:
                    tag = new VcaFaceDetectionSettings(tag);
                    break;

                case TagID.ConnectedTrailerSettings:
                    tag = new VcaConnectedTrailerSettings(tag);
                    break;

                case TagID.ObjectOutputSettings:
                    tag = new VcaObjectOutputSettings(tag);
                    break;

                case TagID.TrafficDetector:
                    tag = new VcaTrafficDetector(tag);
                    break;

                case TagID.TrafficDetectorIds:
                    tag = new VcaTrafficDetectorIds(tag);
                    break;

                case TagID.FireDetectionSettings:
                    tag = new VcaFireDetectionSettings(tag);
                    break;

                case TagID.CameraSettings:
                    tag = new VcaCameraSettings(tag);
                    break;

                case TagID.CameraSettingsWorldCoordinateSystem:
                    tag = new VcaCameraSettingsWorldCoordinateSystem(tag);
                    break;

                case TagID.GlobalCameraSettings:
                    tag = new VcaGlobalCameraSettings(tag);
                    break;

                case TagID.GlobalCameraSettingsWorldCoordinateSystem:
                    tag = new VcaCameraSettingsWorldCoordinateSystem(tag);
                    break;

                case TagID.NoiseSuppressionSettings:
                    tag = new VcaNoiseSuppressionSettings(tag);
                    break;

                case TagID.SettingsBlockBasedVMD:
                    tag = new VcaConfigSettingsBlockBasedVMD(tag);
                    break;

                case TagID.SettingsBlockBasedVMD2:
                    tag = new VcaConfigSettingsBlockBasedVMD2(tag);
                    break;

                case TagID.CrowdDensityEstimatorSettings2:
                    tag = new VcaCrowdDensityEstimatorSettings2(tag);
                    break;

                case TagID.SensitiveArea3:
                    tag = new VcaSensitiveArea(tag);
                    break;

                case TagID.ManOverboardDetection:
                    tag = new VcaManOverboardDetection(tag);
                    break;

                case TagID.ManOverboardMaskStartArea:
                    tag = new VcaManOverboardMaskStartArea(tag);
                    break;

                case TagID.ManOverboardCameraSettings:
                    tag = new VcaManOverboardCameraSettings(tag);
                    break;

                case TagID.ManOverboardAccentuatedStartArea:
                    tag = new VcaManOverboardAccentuatedStartArea(tag);
                    break;

                case TagID.FireDetectionMask:
                    tag = new VcaFireDetectionMask(tag);
                    break;

                case TagID.SensitivityMaskPolygonBased:
                    tag = new VcaSensitivityMaskPolygonBased(tag);
                    break;

                case TagID.SensitivityMaskBlockBased:
                    tag = new VcaSensitivityMaskBlockBased(tag);
                    break;

                case TagID.AlarmBitMask:
                    tag = new VcaConfigAlarmBitMask(tag);
                    break;

                case TagID.VcaContainer:
                    // The container also receives the parent at construction.
                    tag = new VcaConfigContainer(tag, parent);
                    break;

                case TagID.ObjectClasses:
                    tag = new VcaObjectClasses(tag);
                    break;

                case TagID.ObjectAttributes:
                    tag = new VcaObjectAttributes(tag);
                    break;

                case TagID.ParameterRange:
                    tag = new VcaParameterRange(tag);
                    break;

                case TagID.ConfigName:
                    tag = new VcaConfigName(tag);
                    break;

                case TagID.DeviceCapabilities:
                    tag = new VcaDeviceCapabilities(tag);
                    break;

                case TagID.ConfigInfo:
                    tag = new VcaConfigInfo(tag);
                    break;

                case TagID.Script:
                    tag = new VcaScript(tag);
                    break;

                case TagID.SODDetector:
                    tag = new VcaSODDetector(tag);
                    break;

                case TagID.SODDetectorName:
                    tag = new VcaSODDetectorName(tag);
                    break;

                case TagID.SODSamples:
                    tag = new VcaSODSamples(tag);
                    break;

                case TagID.SODSampleZipFile:
                    tag = new VcaSODSampleZipFile(tag);
                    break;

                case TagID.AdditionalCalibrationInformation:
                    tag = new VcaAdditionalCalibrationInformation(tag);
                    break;

                case TagID.AggregationTime:
                    tag = new VcaConfigAggregationTime(tag);
                    break;

                case TagID.MotionDebounceTime:
                    tag = new VcaConfigMotionDebounceTime(tag);
                    break;

                case TagID.InteriorCameraCalibration:
                    tag = new VcaInteriorCameraCalibration(tag);
                    break;

                case TagID.DomePTZPosition:
                    tag = new VcaDomePTZPosition(tag);
                    break;

                case TagID.Limits:
                    tag = new VcaConfigLimits(tag);
                    break;

                case TagID.LineSettings:
                    tag = new VcaConfigLineSettings(tag);
                    break;

                case TagID.ImageArea:
                    tag = new VcaConfigImageArea(tag);
                    break;

                case TagID.CameraOrientation:
                    tag = new CalibCameraOrientation(tag);
                    break;

                case TagID.CameraPosition:
                    tag = new CalibCameraPosition(tag);
                    break;

                case TagID.CameraSurrounding:
                    tag = new CalibCameraSurrounding(tag);
                    break;

                case TagID.CameraLensFunction:
                    tag = new CalibCameraLensFunction(tag);
                    break;

                case TagID.CameraGlobalElevation:
                    tag = new CalibCameraGlobalElevation(tag);
                    break;

                case TagID.CameraOpticalAxis:
                    tag = new CalibCameraOpticalAxis(tag);
                    break;

                case TagID.CameraFocalLength:
                    tag = new CalibCameraFocalLength(tag);
                    break;

                case TagID.CameraOpeningRatios:
                    tag = new CalibCameraOpeningRatios(tag);
                    break;

                case TagID.CameraCalibrationElements:
                    tag = new CalibCameraCalibrationElements(tag);
                    break;

                // Several Ids share one class: adjusted calibration elements, the internal lens,
                // optical-axis and focal-length variants, and the global world-coordinate camera
                // settings.
                case TagID.CameraAdjustedCalibrationElements:
                    tag = new CalibCameraCalibrationElements(tag);
                    break;

                case TagID.CameraCalibrationElementsPosition:
                    tag = new CalibCameraCalibrationElementsPosition(tag);
                    break;

                case TagID.CameraHorizonLine:
                    tag = new CalibCameraHorizonLine(tag);
                    break;

                case TagID.CameraDetectionLimitLine:
                    tag = new CalibCameraDetectionLimitLine(tag);
                    break;

                case TagID.CameraCalibrationEstimationInfo:
                    tag = new CalibCameraCalibrationEstimationInfo(tag);
                    break;

                case TagID.CameraLensFunctionInternal:
                    tag = new CalibCameraLensFunction(tag);
                    break;

                case TagID.CameraOpticalAxisInternal:
                    tag = new CalibCameraOpticalAxis(tag);
                    break;

                case TagID.CameraFocalLengthInternal:
                    tag = new CalibCameraFocalLength(tag);
                    break;

                case TagID.CameraEffectiveSensorSize:
                    tag = new CalibCameraEffectiveSensorSize(tag);
                    break;

                case TagID.CameraMovingPlatformOrientation:
                    tag = new CalibCameraMovingPlatformOrientation(tag);
                    break;

                case TagID.CameraSensorOrientationInfo:
                    tag = new CalibCameraSensorOrientationInfo(tag);
                    break;

                case TagID.CameraErrorDescription:
                    tag = new CalibCameraErrorDescription(tag);
                    break;
            }

            // Attaches the parent to the returned object, so its setters reach FlushCache.
            tag.parent = parent;
            return tag;
        }

        /// <summary>
        /// Convert a double to a 16.16 fixed point integer
        /// </summary>
        protected int DoubleToInt32(double val)
        {
            // 16.16 encoding with rounding: 1.5 × 65536 + 0.5 = 98304.5, stored as 98304.
            return (int)(val * 65536.0 + 0.5);
        }

        /// <summary>
        /// Convert a 16.16 fixed point integer to a double
        /// </summary>
        protected double Int32ToDouble(int val)
        {
            // 98304 / 65536 gives back 1.5.
            return val / 65536.0;
        }

        /// <summary>
        /// Convert a float to a 16.16 fixed point integer
        /// </summary>
        protected int FloatToInt32(float val)
        {
            return (int)(val * 65536.0f + 0.5f);
        }

        /// <summary>
        /// Convert a 16.16 fixed point integer to a float
        /// </summary>
        protected float Int32ToFloat(int val)
        {
            return val / 65536.0f;
        }

        /// <summary>
        /// Convert a float to a 16.16 fixed point unsigned integer
        /// </summary>
        protected uint FloatToUInt32(float val)
        {
            // Same 16.16 scaling as FloatToInt32 but unsigned: 2.25 becomes 147456.
            return (uint)(val * 65536.0f + 0.5f);
        }

        /// <summary>
        /// Convert a 16.16 fixed point unsigned integer to a float
        /// </summary>
        protected float UInt32ToFloat(uint val)
        {
            return (float)val / 65536.0f;
        }

        /// <summary>
        /// Get the source of an information from a single byte
        /// </summary>
        protected SourceInfo GetInfo(uint pos)
        {
            // Positions past the payload read as Undefined, which the Print overrides use to skip
            // fields.
            if (pos >= Length)
            {
                return SourceInfo.Undefined;
            }

            return (SourceInfo)payload[pos];
        }

        /// <summary>
        /// Set the source of an information as a single byte
        /// </summary>
        protected void SetInfo(uint pos, SourceInfo value)
        {
            // Out-of-range positions are ignored without error, though FlushCache still runs.
            if (pos < Length)
            {
                payload[pos] = (byte)value;
            }
            if (parent != null) parent.FlushCache();
        }
    }
}
