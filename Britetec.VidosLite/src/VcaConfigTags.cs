namespace Britetec.VidosLite
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Tag interpreting XML configuration of tracking modes and masks.
    /// </summary>
    public class VcaAttributedMask : VcaConfigTag
    {
        /// <summary>
        /// Types of masks.
        /// </summary>
        public enum MaskType
        {
            SensitivityMask = 0,
            FlameMask = 1,
            SmokeMask = 2,
            FlameAndSmokeMask = 3,
            SmokeVerificationArea = 4,
            AccentuatedStartArea = 5,
            Undefined = 255

        }

        /// <summary>
        /// Tag with fire detection mask and verification area type.
        /// </summary>
        /// <param name="tag">Existing VcaConfigTag.</param>
        public VcaAttributedMask(VcaConfigTag tag) : base(tag)
        {
        }

        /// <summary>
        /// Tag with fire detection mask and verification area.
        /// </summary>
        /// <param name="tagId">Id of the mask type.</param>
        /// <param name="tagpayload">Raw data of the configuraiton tag.</param>
        public VcaAttributedMask(uint tagId, byte[] tagpayload) :
            base(tagId, tagpayload)
        {
        }

        /// <summary>
        /// Number of areas.
        /// </summary>
        public byte NumberOfAreas
        {
            get { return payload[0]; }
            set { payload[0] = value; parent?.FlushCache(); }
        }

        /// <summary>
        /// Position of area at index i in the payload.
        /// </summary>
        /// <param name="no">Index.</param>
        /// <returns>Position in the payload.</returns>
        public int GetImageAreaPos(uint no)
        {
            // Payload byte 0 holds the area count, so the first area record starts at offset 1.
            // Each record is a header byte, a type/count byte, the vertices at 4 bytes each, and
            // then the attribute payloads.
            int pos = 1;

            for (int i = 0; i < no; i++)
            {
                // The low nibble of the second header byte is the attribute count (0..15). It must
                // be read before pos moves past the header.
                int attributes = payload[pos + 1] & ((1 << 4) - 1);
                // The low 6 bits of the header byte store vertices minus 3. For example, a header
                // of 0x02 means 5 vertices, so the record skips 2 + 5*4 = 22 bytes before its
                // attributes.
                pos += 2 + (((payload[pos] & ((1 << 6) - 1)) + 3) * 4);
                for (int k = 0; k < attributes; k++)
                {
                    // Each attribute is one type/length byte followed by up to 15 value bytes. Its
                    // length is the low nibble of that byte.
                    pos += 1 + ((int)payload[pos] & ((1 << 4) - 1));
                    // Running past the payload yields -1. Callers treat that as "area not
                    // present".
                    if (pos >= Length)
                    {
                        pos = -1;
                        break;
                    }
                }
            }

            return pos;
        }

        /// <summary>
        /// Type of the mask.
        /// </summary>
        /// <param name="area">Index of the area.</param>
        /// <returns>Mask type.</returns>
        public MaskType GetMaskType(uint area)
        {
            int pos = GetImageAreaPos(area);
            if (pos < 0)
            {
                return MaskType.Undefined;
            }

            // The mask type is the high nibble of the second header byte. Unknown values still
            // cast to MaskType without any check.
            return (MaskType)(payload[pos + 1] >> 4);
        }

        /// <summary>
        /// Number of attributes defined for this area.
        /// </summary>
        /// <param name="area">Index of the area.</param>
        /// <returns>Number of attributes.</returns>
        public uint GetNumberOfAttributes(uint area)
        {
            int pos = GetImageAreaPos(area);
            if (pos < 0)
            {
                return 0;
            }
            // The low nibble gives at most 15 attributes per area.
            return (uint)payload[pos + 1] & 0x0f;
        }

        /// <summary>
        /// Object attribute.
        /// </summary>
        public class VcaAttribute
        {
            /// <summary>
            /// Identify the nature of the attribute - allowed attributes to
            /// be configured: 0 Importance and 1 Orientation.
            /// </summary>
            public byte Type { get; set; }

            /// <summary>
            /// Length of the value in byte between 1 and 15.
            /// </summary>
            public byte Length { get; set; }

            /// <summary>
            /// Value of the attribute.
            /// </summary>
            public Int64 Value { get; set; }

            /// <summary>
            /// Attribute with options.
            /// </summary>
            /// <param name="type">Type of the value:
            /// 0 Importance and 1 Orientation.</param>
            /// <param name="length">Length of the value in Byte.</param>
            /// <param name="value">Value of the attribute.</param>
            public VcaAttribute(byte type, byte length, Int64 value)
            {
                this.Type = type;
                this.Length = length;
                this.Value = value;
            }

            /// <summary>
            /// Formatted attribute.
            /// </summary>
            /// <returns>Formatted string.</returns>
            public override string
                ToString()
            {
                return "Type " + Type.ToString() + " Length " + Length.ToString()
                    + " Value 0x" + Value.ToString("x");
            }
        }

        /// <summary>
        /// The i-th attribute of the 
        /// i-th attributed area. The configured number of attributes determines how 
        /// many attribute payloads follow. 
        /// </summary>
        /// <param name="area">Area i.</param>
        /// <param name="i">i-th attribute.</param>
        /// <returns>Retruns the i-th atribute</returns>
        public VcaAttribute GetAttribute(uint area, uint i)
        {
            // The attribute block starts right after the vertex list. This offset arithmetic must
            // match GetImageAreaPos.
            int pos = GetImageAreaPos(area);
            int attributes = payload[pos + 1] & ((1 << 4) - 1);
            pos += 2 + (((payload[pos] & ((1 << 6) - 1)) + 3) * 4);
            if (i >= attributes)
            {
                return null;
            }
            for (int k = 0; k < i; k++)
            {
                pos += 1 + ((int)payload[pos] & ((1 << 4) - 1));
                if (pos >= Length)
                {
                    return null;
                }
            }

            // The attribute header puts the type in the high nibble and the value length in the
            // low nibble.
            byte type = (byte)(payload[pos] >> 4);
            byte length = (byte)(payload[pos] & ((1 << 4) - 1));
            Int64 value = 0;
            // Value bytes are big-endian. For example, length 2 with bytes 0x01 0x2C gives 0x012C.
            // Lengths above 8 shift the leading bytes out of the Int64.
            for (int j = 1; j <= length; j++)
            {
                value <<= 8;
                value += payload[pos + j];
            }

            return new VcaAttribute(type, length, value);
        }


        /// <summary>
        /// The number of vertices in the image area polygon.
        /// </summary>
        /// <param name="i">The ith image area polygon</param>
        /// <returns>The number of vertices of the polygon [3..36], or zero if not defined.</returns>
        public uint NumberOfVertices(uint i)
        {
            int pos = GetImageAreaPos(i);
            if (pos < 0)
            {
                return 0;
            }
            // The stored value is vertices minus 3, so 0..33 maps to 3..36.
            return (uint)(GetBits(pos, 0, 6) + 3);
        }

        /// <summary>
        /// Writes the stored field as value - 3 into the 6-bit count. This changes only the header;
        /// the vertex bytes that follow are not resized.
        /// </summary>
        public bool SetNumberOfVertices(uint i, uint value)
        {
            int pos = GetImageAreaPos(i);
            if (pos < 0)
            {
                return false;
            }
            // something wrong - number must be within 3..36
            if (value < 3 || value > 36)
            {
                return false;
            }
            // The count is stored as vertices minus 3.
            SetBits(pos, 0, 6, (byte)(value - 3));
            return true;
        }

        /// <summary>
        /// The x-coordinate of the ith polygon image area's kth vertex.
        /// </summary>
        /// <param name="i">The ith polygon in the image area</param>
        /// <param name="k">The kth vertex of the polygon</param>
        /// <returns>The x-coordinate of the ith polygon image area's kth vertex or 0 if undefined.</returns>
        public uint VertexX(uint i, uint k)
        {
            int pos = GetImageAreaPos(i);
            if (pos < 0)
            {
                return 0;
            }
            // Each vertex is 4 bytes, X then Y as 2-byte fields, after the 2 header bytes. For
            // example, k = 1 puts X at pos + 6.
            return GetUInt((uint)(pos + 2 + k * 4), 2);
        }

        /// <summary>
        /// Sets the x-coordinate of the ith polygon image area's kth vertex.
        /// </summary>
        /// <param name="i">The ith polygon in the image area</param>
        /// <param name="k">The kth vertex of the polygon</param>
        /// <param name="value">The x-coordinate to be set</param>
        /// <returns>True if the coordinate is set successfully</returns>
        public bool SetVertexX(uint i, uint k, uint value)
        {
            int pos = GetImageAreaPos(i);
            if (pos < 0)
            {
                return false;
            }
            // k is not checked against the vertex count.
            SetUInt((uint)(pos + 2 + k * 4), 2, value);
            return true;
        }

        /// <summary>
        /// The y-coordinate of the ith polygon image area's kth vertex.
        /// </summary>
        /// <param name="i">The ith polygon in the image area</param>
        /// <param name="k">The kth vertex of the polygon</param>
        /// <returns>The y-coordinate of the ith polygon image area's kth vertex or 0 if undefined.</returns>
        public uint VertexY(uint i, uint k)
        {
            int pos = GetImageAreaPos(i);
            if (pos < 0)
            {
                return 0;
            }
            // Y comes 2 bytes after X within each 4-byte vertex.
            return GetUInt((uint)(pos + 4 + k * 4), 2);
        }

        /// <summary>
        /// Sets the y-coordinate of the ith polygon image area's kth vertex.
        /// </summary>
        /// <param name="i">The ith polygon in the image area</param>
        /// <param name="k">The kth vertex of the polygon</param>
        /// <param name="value">The y-coordinate to be set</param>
        /// <returns>True if the coordinate is set successfully</returns>
        public bool SetVertexY(uint i, uint k, uint value)
        {
            int pos = GetImageAreaPos(i);
            if (pos < 0)
            {
                return false;
            }
            SetUInt((uint)(pos + 4 + k * 4), 2, value);
            return true;
        }

        /// <summary>
        /// Sets the polygon binary blob of a image area polygon. The polygon must have
        /// the same length (number of vertices) as the area already has.
        /// </summary>
        /// <param name="index">The number (index from 0..) of the polygon to be changed/set.</param>
        /// <param name="polygon">The polygon mask byte array to be set. It must have the same
        /// length as the byte[] array that can be gotten via getPolygon().</param>
        /// <returns>True if polygon is set successfully, else false</returns>
        public bool SetPolygon(uint index, byte[] polygon)
        {
            int pos = GetImageAreaPos(index);
            if (pos < 0)
            {
                return false;
            }
            try
            {
                // The blob overwrites the record in place, header included. Its length must match
                // the existing record or the following areas shift out of sync. An overrun throws
                // and is reported as false.
                System.Buffer.BlockCopy(polygon, 0, payload, pos, polygon.Length);
            }
            catch (Exception)
            {
                return false;
            }
            // Notifies the owning container that the raw bytes changed.
            parent?.FlushCache();
            return true;
        }

        /// <summary>
        /// Formatted string.
        /// </summary>
        /// <param name="maxlength">Maximum string length.</param>
        /// <returns>Formatted string.</returns>
        public override string Print(uint maxlength)
        {
            // Areas are walked by index. Each lookup rescans the payload from the start, so
            // printing is quadratic in the area count.
            int numberOfAreas = NumberOfAreas;
            string outputString = base.Print(maxlength)
                + "\n\t\tNumber of attribute areas: " + numberOfAreas.ToString();
            for (uint area = 0; area < numberOfAreas; area++)
            {
                outputString += "\n\t\tArea " + (area + 1).ToString();
                outputString += "\n\t\t\tMask type: " + GetMaskType(area).ToString();
                uint vertices = NumberOfVertices(area);
                outputString += "\n\t\t\tNumber of vertices: " + vertices.ToString();
                outputString += "\n\t\t\t";
                for (uint k = 0; k < vertices; k++)
                {
                    outputString += "(0x" + VertexX(area, k).ToString("x") + ", 0x"
                        + VertexY(area, k).ToString("x") + ") ";
                }
                uint attributes = GetNumberOfAttributes(area);
                outputString += "\n\t\t\tNumber of attributes: " + (attributes).ToString();
                for (uint k = 0; k < attributes; k++)
                {
                    outputString += "\n\t\t\t";
                    // GetAttribute returns null if the attribute runs past the payload, and that
                    // null is dereferenced here.
                    outputString += GetAttribute(area, k).ToString();
                }
            }
            return outputString;
        }

    }

    /// <summary>
    /// Configuration for fire detection mask.
    /// It can contain exactly one non zero sized area at a time,
    /// and depending on the ParameterComponentCapabilities up to five
    /// non zero sized areas shall be supported.
    /// The first configured non zero sized area defines the default mask type.
    /// </summary>
    public class VcaFireDetectionMask : VcaAttributedMask
    {
        /// <summary>
        /// Tag interpreting XML configuration of fire detection masks.
        /// </summary>
        /// <param name="tag">VcaConfigTag</param>
        public VcaFireDetectionMask(VcaConfigTag tag) : base(tag)
        {
        }

        /// <summary>
        /// Tag interpreting XML configuration of fire detection masks.
        /// </summary>
        /// <param name="tagPayload">Raw data of the configuration.</param>
        public VcaFireDetectionMask(byte[] tagPayload) : base(81, tagPayload)
        {
        }

        /// <summary>
        /// Formatted string with configured masks.
        /// </summary>
        /// <param name="maxlength">Limits string to maxlength</param>
        /// <returns>Formatted string.</returns>
        public override string Print(uint maxlength)
        {
            // The label list describes how the mask types are numbered in this tag.
            return base.Print(maxlength)
                + "\n\t\tAttribute Type: 1:Flame Mask, 2:Smoke Mask, 3:Flame and Smoke Mask, 4:Smoke Verification Area, 5:Flame Verification Area";
        }
    }

    /// <summary>
    /// Manual-man-overboard attributed mask
    /// </summary>
    public class VcaManOverboardAccentuatedStartArea : VcaAttributedMask
    {
        /// <summary>
        /// Tag interpreting XML configuration of man overboard specific masks.
        /// </summary>
        /// <param name="tag">VcaConfigTag</param>
        public VcaManOverboardAccentuatedStartArea(VcaConfigTag tag) : base(tag)
        {
        }

        /// <summary>
        /// Formatted string with configured masks.
        /// </summary>
        /// <param name="maxlength">Limits string to maxlength</param>
        /// <returns>Formatted string.</returns>
        public override string Print(uint maxlength)
        {
            return base.Print(maxlength)
                + "\n\t\tAttribute Type: 1:Orientation, 2:DistanceToReferencePlane";
        }
    }

    /// <summary>
    /// VCA configuration object class list.
    /// </summary>
    public class VcaObjectClasses : VcaConfigTag
    {
        /// <summary>
        /// Known object classes.
        /// </summary>
        public enum ClassId
        {
            Unknown = 0,
            Person = 1,
            Head = 2,
            Car = 3,
            Group = 4,
            Bike = 5,
            Truck = 6,
            SmallObject = 7,
            Face = 8,
            SOD = 9,
            Vehicle = 10,
            Outlier = 11,
            Belonging = 12,
            Smoke = 253,
            Fire = 254,
            Bicycle = 261,
            Motorcycle = 517,
            Coupes = 0x103,
            Sedan = 0x203,
            Hatchback = 0x303,
            SUV = 0x106,
            Pickup = 0x206,
            Van = 0x306,
            BoxTruck = 0x406,
            Bus = 0x506,
            SemiTrailer = 0x606,
            Weapon = 0x60c,
        }

        private readonly uint[] _id2Class;
        private readonly SortedDictionary<byte, List<uint>> _trackingMode2ClassList =
            new SortedDictionary<byte, List<uint>>();

        public VcaObjectClasses(VcaConfigTag tag) : base(tag)
        {
            // Decode content
            uint bytesPerClass = (uint)(1 + (payload[0] >> 6));
            _id2Class = new uint[NumberOfClasses];
            // Byte 1 holds the class count and is consumed by NumberOfClasses. Class ids start at
            // offset 2.
            uint pos = 2; // reserved byte separates
            for (uint i = 0; i < NumberOfClasses; i++)
            {
                uint classId = 0;
                for (int k = 0; k < bytesPerClass; k++)
                {
                    // Class ids are little-endian, unlike the attribute values in
                    // VcaAttributedMask.
                    classId |= (uint)payload[pos] << (k * 8);
                    pos++;
                }
                // A class id may span more than one byte. For example, the bytes 0x03 0x01 give
                // 0x103, which is Coupes in ClassId.
                _id2Class[i] = classId;
            }

            // Each group is a mode count, the mode bytes, and then a class bitmap.
            for (uint groupIndex = 0; groupIndex < NumberOfTrackingGroups; ++groupIndex)
            {
                uint numModes = payload[pos++];
                byte[] modeList = new byte[numModes];
                for (uint k = 0; k < numModes; k++)
                {
                    modeList[k] = payload[pos++];
                }

                // now get a list of classes per this mask
                int numBytes = (NumberOfClasses + 7) / 8;
                List<uint> classList = new List<uint>();
                uint classIndex = 0;
                for (uint i = 0; i < numBytes; ++i)
                {
                    byte b = payload[pos++];
                    // Bits are read from the MSB first. Bit 7 of the first byte is class index 0.
                    int k = 0b111;
                    while (k > -1)
                    {
                        // Padding bits past NumberOfClasses are ignored.
                        if ((classIndex < NumberOfClasses) && ((b & (1 << k)) != 0))
                        {
                            classList.Add(_id2Class[classIndex]);
                        }

                        --k;
                        classIndex++;
                    }
                }

                foreach (var trackingMode in modeList)
                {
                    // All modes in a group share the same list instance. A mode repeated across
                    // groups makes Add throw.
                    _trackingMode2ClassList.Add(trackingMode, classList);
                }
            }
        }

        /// <summary>
        /// Number of tracking mode masks groups in the configuration.
        /// </summary>
        public byte NumberOfTrackingGroups
        {
            // Only the low 6 bits are used; the top 2 bits are the class-id width.
            get { return (Length < 1) ? (byte)0 : (byte)(payload[0] & ((1 << 6) - 1)); }
        }

        /// <summary>
        /// Number of tracking modes.
        /// </summary>
        public int NumberOfTrackingModes => _trackingMode2ClassList?.Count ?? 0;

        /// <summary>
        /// Number of supported object classes.
        /// </summary>
        public byte NumberOfClasses
        {
            get { return (Length < 2) ? (byte)0 : payload[1]; }
        }

        /// <summary>
        /// The VCA object class IDs
        /// </summary>
        /// <param name="i">Which class (0..)</param>
        /// <returns>Returns the class id as uint.</returns>
        public uint ObjectClass(uint i)
        {
            return _id2Class[i];
        }

        /// <summary>
        /// Object classes configured for a tracking mode.
        /// </summary>
        /// <param name="i">Tracking mode.</param>
        public List<uint> TrackingModeClasses(byte i)
        {
            // Throws KeyNotFoundException for a mode that is not configured.
            return _trackingMode2ClassList[i];
        }

        /// <summary>
        /// Returns a string describing the object class configuration.
        /// </summary>
        /// <param name="maxlength">Limits string to maxlength</param>
        /// <returns>Formatted string.</returns>
        public override string Print(uint maxlength)
        {
            int numberOfDetectorClasses = NumberOfClasses;
            string outputString = base.Print(maxlength)
                + "\n\t\tNumber of Classes: " + numberOfDetectorClasses.ToString();

            outputString += "\n\t\tNumber of Tracking Modes: " + NumberOfTrackingModes.ToString();
            foreach (var entry in _trackingMode2ClassList)
            {
                outputString += "\n\t\tTracking Mode " + entry.Key.ToString();
                outputString += ": ";

                foreach (var cid in entry.Value)
                {
                    try
                    {
                        // Specific subclasses such as Sedan (0x203) are named directly. Otherwise
                        // the name falls back to the low byte, the base class, so 0x703 prints as
                        // Car.
                        outputString += Enum.GetName(typeof(ClassId), (int)cid)
                            ?? Enum.GetName(typeof(ClassId), (int)(cid & 0xff));
                    }
                    catch (Exception)
                    {
                        outputString = outputString ?? "";
                    }

                    outputString += " (" + cid.ToString("x") + "), ";
                }
            }
            return outputString;
        }
    }

    /// <summary>
    /// Category Map.
    /// </summary>
    public class VcaCategoryMap : SortedDictionary<UInt16, string>
    { }

    /// <summary>
    /// Attribute defined in VA 00.201 Metadata stream - chapter 9.28.2.
    /// </summary>
    public class VcaObjectAttribute
    {
        /// <summary>
        /// Attribute type.
        /// </summary>
        public byte Type;

        /// <summary>
        /// Attribute ID value. 
        /// </summary>
        public uint Id;

        /// <summary>
        /// Human readable attribute name.
        /// </summary>
        public string Name;

        /// <summary>
        /// Category map group.
        /// </summary>
        public UInt16 CategoryGroup;
    }

    /// <summary>
    /// Object attributes and category maps.
    /// </summary>
    public class VcaObjectAttributes : VcaConfigTag
    {
        /// <summary>
        /// Known attribute ID's.
        /// </summary>
        public enum AttributeId
        {
            license_plate_number = 0x00,
            license_plate_type = 0x01,
            license_plate_country_code = 0x02,
            license_plate_issuing_entity = 0x03,
            vehicle_type = 0x04,
            vehicle_brand = 0x05,
            vehicle_model = 0x06,
            hazard_identification_number = 0x07,

            verified_class = 0x09,

            hair_length = 0x0e,
            hair_color = 0x0f,

            glasses = 0x13,

            top_type = 0x14,
            top_color = 0x16,

            bottom_type = 0x1c,
            bottom_color = 0x1e,

            hat_type = 0x24,

            has_backpack = 0x2a,
            has_bag = 0x2c,

            high_visibility_top_clothes = 0x31,
        };

        /// <summary>
        /// Number of object attributes.
        /// </summary>
        public uint NumberOfAttributes;

        /// <summary>
        /// Number of category groups, i.e. maps of category names and IDs.
        /// </summary>
        public uint NumberOfCategoryGroups;

        private VcaObjectAttribute[] _attributes;
        private VcaCategoryMap[] _categoryGroups;

        public VcaObjectAttributes(VcaConfigTag tag) : base(tag)
        {
            // The top 2 bits of byte 0 give the width of the count and id fields (1..4 bytes). Bit
            // 5 gives the width of category keys (1 or 2 bytes).
            uint bytesPerLength = (uint)(1 + (payload[0] >> 6));
            uint bytesPerCategoryKey = (uint)(1 + ((payload[0] >> 5) & 1));

            NumberOfAttributes = 0;
            // Bytes 1..2 hold ExtractionTimeWindow, so the counts start at offset 3.
            uint pos = 3;
            for (int i = 0; i < bytesPerLength; i++)
            {
                // All multi-byte fields in this tag are big-endian.
                NumberOfAttributes <<= 8;
                NumberOfAttributes |= payload[pos];
                pos++;
            }

            _attributes = new VcaObjectAttribute[NumberOfAttributes];

            NumberOfCategoryGroups = 0;
            for (int i = 0; i < bytesPerCategoryKey; i++)
            {
                NumberOfCategoryGroups <<= 8;
                NumberOfCategoryGroups |= payload[pos];
                pos++;
            }

            _categoryGroups = new VcaCategoryMap[NumberOfCategoryGroups];

            for (uint n = 0; n < NumberOfAttributes; n++)
            {
                _attributes[n] = new VcaObjectAttribute();
                _attributes[n].Type = payload[pos];
                pos++;
                uint id = 0;
                for (int i = 0; i < bytesPerLength; i++)
                {
                    id <<= 8;
                    id |= payload[pos];
                    pos++;
                }
                _attributes[n].Id = id;
                // Only type 0 attributes carry a category group key. Any other type goes straight
                // to the name length.
                if (_attributes[n].Type == 0)
                {
                    UInt16 catGrp = 0;
                    for (int i = 0; i < bytesPerCategoryKey; i++)
                    {
                        catGrp <<= 8;
                        catGrp |= payload[pos];
                        pos++;
                    }
                    _attributes[n].CategoryGroup = catGrp;
                }
                // Name lengths are one byte each, so names are at most 255 bytes. With a zero
                // length, Name stays null.
                uint nameLength = (uint)payload[pos];
                pos++;
                if (nameLength > 0)
                {
                    _attributes[n].Name = GetString(pos, nameLength);
                    pos += nameLength;
                }
            }

            for (uint cg = 0; cg < NumberOfCategoryGroups; cg++)
            {
                UInt16 numCategories = 0;
                _categoryGroups[cg] = new VcaCategoryMap();
                for (int i = 0; i < bytesPerCategoryKey; i++)
                {
                    numCategories <<= 8;
                    numCategories |= payload[pos];
                    pos++;
                }

                for (uint c = 0; c < numCategories; c++)
                {
                    UInt16 key = 0;
                    for (int i = 0; i < bytesPerCategoryKey; i++)
                    {
                        key <<= 8;
                        key |= payload[pos];
                        pos++;
                    }
                    uint nameLength = (uint)payload[pos];
                    pos++;
                    if (nameLength > 0)
                    {
                        // A duplicate key overwrites the earlier name. A zero-length name leaves
                        // the key absent from the map.
                        _categoryGroups[cg][key] = GetString(pos, nameLength);
                        pos += nameLength;
                    }
                }
            }
        }

        /// <summary>
        /// Minimum delay from start of passing though detection area before 
        /// metadata is returned (fixed point 24.8 format, value in seconds).
        /// </summary>
        public UInt16 ExtractionTimeWindow
        {
            get { return (UInt16)GetUInt(1, 2); }
            set { SetUInt(1, 2, value); }
        }

        /// <summary>
        /// Get the i-th attribute
        /// </summary>
        public VcaObjectAttribute Attribute(uint i)
        {
            return _attributes[i];
        }

        /// <summary>
        /// Formatted string.
        /// </summary>
        /// <param name="maxlength">Limits string to maxlength</param>
        /// <returns>Formatted string.</returns>
        public override string Print(uint maxlength)
        {
            string outputString = base.Print(maxlength)
                + "\n\t\tExtraction time window: " + (ExtractionTimeWindow / 256.0).ToString() + "s"
                + "\n\t\tNumber of Attributes: " + NumberOfAttributes.ToString();

            outputString += "\n\t\tNumber of Category Groups: " + NumberOfCategoryGroups.ToString();

            foreach (var attribute in _attributes)
            {
                outputString += "\n\t\t\tAttribute " + attribute.Name + ": " + attribute.Id.ToString();

                if (attribute.Type == 0)
                {
                    outputString += " CategoryGroup: " + attribute.CategoryGroup.ToString();
                }
                else
                {
                    outputString += " Type : " + attribute.Type.ToString();
                }
            }

            outputString += "\n";

            int cgc = 0;
            foreach (var cg in _categoryGroups)
            {
                outputString += "\n\t\t\tCategoryGroup: " + cgc.ToString();
                foreach (var c in cg)
                {
                    outputString += "\n\t\t\t\tCategory " + c.Value + ": " + c.Key.ToString();
                }

                ++cgc;
            }

            outputString += "\n";

            return outputString;
        }
    }


    /// <summary>
    /// Supported parameters ranges.
    /// </summary>
    public class VcaParameterRange : VcaConfigTag
    {
        /// <summary>
        /// Known parameters, see VA00_207 Table 13.
        /// </summary>
        public enum Type
        {
            SmokeVerificationTimeRange = 0x01,
            SmokeMaskVerificationTimeRange = 0x02,
            FlameVerificationTimeRange = 0x03,
            FlameMaskVerificationTimeRange = 0x04,
            ReferenceImageCheckCycleTimeRange = 0x05,
        }

        /// <summary>
        /// Known parameters, see VA00_207 Table 13 min, max and increment.
        /// </summary>
        private readonly Dictionary<Type, Tuple<uint, uint, uint>> _range =
            new Dictionary<Type, Tuple<uint, uint, uint>>();

        /// <summary>
        /// Builds the built-in range table, for use when no tag was received. These are the only
        /// ranges whose increment is not 1.
        /// </summary>
        public VcaParameterRange() :
            base(96, 1)
        {
            _range.Add(Type.SmokeVerificationTimeRange, new Tuple<uint, uint, uint>(10, 30, 1));
            _range.Add(Type.FlameVerificationTimeRange, new Tuple<uint, uint, uint>(4, 16, 4));
            _range.Add(Type.SmokeMaskVerificationTimeRange, new Tuple<uint, uint, uint>(5, 120, 1));
            _range.Add(Type.FlameMaskVerificationTimeRange, new Tuple<uint, uint, uint>(4, 16, 4));
            _range.Add(Type.ReferenceImageCheckCycleTimeRange, new Tuple<uint, uint, uint>(5, 9999, 1));
        }

        /// <summary>
        /// Tag interpreting the configuration of supported parameter ranges.
        /// </summary>
        /// <param name="tag">VcaConfigTag</param>
        public VcaParameterRange(VcaConfigTag tag) : base(tag)
        {
            for (uint i = 0; i < NumberOfParameters(); ++i)
            {
                // Each entry is 5 bytes: a type byte, then 2-byte min and 2-byte max, after the
                // count byte. For example, entry 1 starts at offset 6. A duplicate type makes Add
                // throw.
                _range.Add((Type)(uint)payload[i * 5 + 1], new Tuple<uint, uint, uint>(
                            GetUInt(i * 5 + 2, 2),
                            GetUInt(i * 5 + 4, 2),
                            1));
            }
        }

        public uint NumberOfParameters()
        {
            return payload[0];
        }

        public uint Min(Type type)
        {
            if (_range.ContainsKey(type))
            {
                return _range[type].Item1;
            }
            // An unknown parameter reports 0 for min and max but 1 for the increment, so step
            // arithmetic never divides by zero.
            return 0;
        }

        public uint Max(Type type)
        {
            if (_range.ContainsKey(type))
            {
                return _range[type].Item2;
            }
            return 0;
        }

        public uint Increment(Type type)
        {
            if (_range.ContainsKey(type))
            {
                return _range[type].Item3;
            }
            return 1;
        }

        public override string Print(uint maxlength)
        {
            uint numberOfParameters = NumberOfParameters();
            string outputString = base.Print(maxlength)
                + "\n\t\tNumber of Parameters: " + numberOfParameters.ToString();

            foreach (var entry in _range)
            {
                outputString += "\n\t\tParameter " + entry.Key.ToString();
                outputString += ": ";
                outputString += " (" + entry.Value.Item1.ToString() + " - " + entry.Value.Item2.ToString() + ")";
            }
            return outputString;
        }
    }

    /// <summary>
    /// Configuration for Sensitivity Mask, polygon based.
    /// </summary>
    public class VcaSensitivityMaskPolygonBased : VcaConfigTag
    {
        /// <summary>
        /// Image area polygon definition where a polygon is defined as a
        /// closed hull of 3-36 points, and that must not have any crossing boundary lines inside the image.
        /// </summary>
        private readonly uint _singlePolygonLength;

        /// <summary>
        /// The number of pixel image polygons.
        /// </summary>
        public byte NumberOfImageAreas
        {
            get => Length != 0 ? payload[0] : (byte)0;
            private set { payload[0] = value; parent?.FlushCache(); }
        }

        /// <summary>
        /// Position of area at index i in the payload.
        /// </summary>
        /// <param name="no">Index.</param>
        /// <returns>Position in the payload.</returns>
        public int GetImageAreaPos(uint no)
        {
            int pos = 1;

            for (int i = 0; i < no; i++)
            {
                // The same layout as VcaAttributedMask but with no attribute section. Each record
                // is 2 header bytes plus 4 bytes per vertex.
                pos += 2 + (((payload[pos] & ((1 << 6) - 1)) + 3) * 4);
                // Unlike the attributed variant, this checks after each record. The position of
                // the last record may still be returned when it lies within Length.
                if (pos >= Length)
                {
                    pos = -1;
                    break;
                }
            }

            return pos;
        }

        /// <summary>
        /// Indicates whether the ith sensitivity mask is active or not
        /// </summary>
        /// <param name="i">Which sensitivity mask to check - the ith</param>
        /// <returns>True if the ith sensitivity mask is active (enabled)</returns>
        public bool Activation(uint i)
        {
            int pos = GetImageAreaPos(i);
            // Bit 7 of the header byte is activation, bit 6 is coverage, and bits 0..5 are the
            // vertex count minus 3.
            return pos >= 0 && GetBit(pos, 7);
        }

        /// <summary>
        /// Tells whether the ith sensitivity mask is active / should be active.
        /// Pixels in an inactive sensitivity mask are ignored in VCA detectors.
        /// </summary>
        /// <param name="i">Which image area the activation setting to set</param>
        /// <param name="active">True if the ith sensitivity mask is to be set as active</param>
        /// <returns>True if the ith sensitivity mask is set successfully</returns>
        public bool SetActivation(uint i, bool active)
        {
            int pos = GetImageAreaPos(i);
            if (pos < 0)
            {
                return false;
            }
            SetBit(pos, 7, active);
            return true;
        }

        /// <summary>
        /// Indicates if the ith sensitivity mask is sensitive (true) or insensitive (false)
        /// </summary>
        /// <returns>True if the ith sensitivity mask is sensitive</returns>
        public bool Coverage(uint i)
        {
            int pos = GetImageAreaPos(i);
            return pos >= 0 && GetBit(pos, 6);
        }

        /// <summary>
        /// Set whether the ith sensitivity mask is sensitive or insensitive
        /// </summary>
        /// <param name="i">Which image area the coverage setting to set</param>
        /// <param name="coverage">True if the ith sensitivity mask is to be sensitive, False otherwise</param>
        /// <returns>True if the ith sensitivity mask is set successfully</returns>
        public bool SetCoverage(uint i, bool coverage)
        {
            var pos = GetImageAreaPos(i);
            if (pos < 0)
            {
                return false;
            }
            SetBit(pos, 6, coverage);
            return true;
        }

        /// <summary>
        /// The number of vertices in the ith polygon image area (range 3..36)
        /// </summary>
        /// <param name="i">The ith image area polygon</param>
        /// <returns>The number of vertices of the polygon</returns>
        public uint NumberOfVertices(uint i)
        {
            int pos = GetImageAreaPos(i);
            if (pos < 0)
            {
                return 0;
            }
            return (uint)(GetBits(pos, 0, 6) + 3);
        }
        
        /// <summary>
        /// Sets the number of vertices in the ith polygon image area
        /// </summary>
        /// <param name="i">The ith image area polygon</param>
        /// <param name="value">The number of vertices (3..36) to be set for polygon i</param>
        /// <returns>True if the number of vertices were set successfully</returns>
        public bool SetNumberOfVertices(uint i, uint value)
        {
            int pos = GetImageAreaPos(i);
            if (pos < 0)
            {
                return false;
            }
            // something wrong - number must be within 3..36
            if (value < 3 || value > 36)
            {
                return false;
            }
            SetBits(pos, 0, 6, (byte)(value - 3));
            return true;
        }

        /// <summary>
        /// The x-coordinate of the ith polygon image area's kth vertex.
        /// </summary>
        /// <param name="i">The ith polygon in the image area</param>
        /// <param name="k">The kth vertex of the polygon</param>
        /// <returns>The x-coordinate of the ith polygon image area's kth vertex or 0 if undefined.</returns>
        public uint VertexX(uint i, uint k)
        {
            int pos = GetImageAreaPos(i);
            if (pos >= 0)
            {
                return GetUInt((uint)(pos + 2 + k * 4), 2);
            }
            return 0;
        }

        /// <summary>
        /// Sets the x-coordinate of the ith polygon image area's kth vertex.
        /// </summary>
        /// <param name="i">The ith polygon in the image area</param>
        /// <param name="k">The kth vertex of the polygon</param>
        /// <param name="value">The x-coordinate to be set</param>
        /// <returns>True if the coordinate is set successfully</returns>
        public bool SetVertexX(uint i, uint k, uint value)
        {
            int pos = GetImageAreaPos(i);
            if (pos < 0)
            {
                return false;
            }
            SetUInt((uint)(pos + 2 + k * 4), 2, value);
            return true;
        }

        /// <summary>
        /// The y-coordinate of the ith polygon image area's kth vertex.
        /// </summary>
        /// <param name="i">The ith polygon in the image area</param>
        /// <param name="k">The kth vertex of the polygon</param>
        /// <returns>The y-coordinate of the ith polygon image area's kth vertex or 0 if undefined.</returns>
        public uint VertexY(uint i, uint k)
        {
            int pos = GetImageAreaPos(i);
            if (pos >= 0)
            {
                return GetUInt((uint)(pos + 4 + k * 4), 2);
            }
            return 0;
        }

        /// <summary>
        /// Sets the y-coordinate of the ith polygon image area's kth vertex.
        /// </summary>
        /// <param name="i">The ith polygon in the image area</param>
        /// <param name="k">The kth vertex of the polygon</param>
        /// <param name="value">The y-coordinate to be set</param>
        /// <returns>True if the coordinate is set successfully</returns>
        public bool SetVertexY(uint i, uint k, uint value)
        {
            int pos = GetImageAreaPos(i);
            if (pos < 0)
            {
                return false;
            }
            SetUInt((uint)(pos + 4 + k * 4), 2, value);
            return true;
        }

        /// <summary>
        /// Sets the polygon binary blob of a image area polygon. The polygon must have
        /// the same length (number of vertices) as the area already has, and the length
        /// corresponds to the PPS capabilities PolygonSizeMax
        /// </summary>
        /// <param name="index">The number (index from 0..) of the polygon to be changed/set.</param>
        /// <param name="polygon">The polygon mask byte array to be set. It must have the same
        /// length as the byte[] array that can be gotten via GetPolygon()</param>
        /// <returns>True if polygon is set successfully, else false</returns>
        public bool SetPolygon(uint index, byte[] polygon)
        {
            int pos = GetImageAreaPos(index);
            if (pos < 0)
            {
                return false;
            }
            // _singlePolygonLength is only set by the sizing constructor. Instances built any
            // other way have 0, so every non-empty polygon is rejected.
            if (polygon.Length != _singlePolygonLength)
            {
                return false;
            }
            try
            {
                System.Buffer.BlockCopy(polygon, 0, payload, pos, polygon.Length);
            }
            catch (Exception)
            {
                return false;
            }
            parent?.FlushCache();
            return true;
        }
        
        /// <summary>
        /// Dump object
        /// </summary>
        /// <param name="maxlength">Limits string to maxlength</param>
        /// <returns>Number of image areas, sensitivity mask, polygons</returns>
        public override string Print(uint maxlength)
        {
            int numberOfImageAreas = NumberOfImageAreas;
            string outputString = base.Print(maxlength)
                + "\n\t\tNumber of Image Areas: " + numberOfImageAreas.ToString();
            for (uint area = 0; area < numberOfImageAreas; area++)
            {
                outputString += "\n\t\tArea " + (area + 1).ToString();
                outputString += "\n\t\t\tActivation: " + Activation(area).ToString();
                outputString += "\n\t\t\tCoverage: " + Coverage(area).ToString();
                uint vertices = NumberOfVertices(area);
                outputString += "\n\t\t\tNumberOfVertices: " + vertices.ToString();
                outputString += "\n\t\t\t";
                for (uint k = 0; k < vertices; k++)
                {
                    outputString += "(0x" + VertexX(area, k).ToString("x") + ", 0x"
                        + VertexY(area, k).ToString("x") + ") ";
                }
            }
            return outputString;
        }


        /// <summary>
        /// Creats a new object with a data blob sent from the server.
        /// </summary>
        /// <param name="tag">The VcaConfigTag to fill into the object.</param>
        public VcaSensitivityMaskPolygonBased(VcaConfigTag tag) : base(tag)
        {
        }

        /// <summary>
        /// Creats a new object. The data is empty as locally created object. 
        /// </summary>
        public VcaSensitivityMaskPolygonBased() : base(68, 1)
        {
        }

        /// <summary>
        /// Creats a new object. The data buffer is resized to the specified initial capacities.
        /// </summary>
        /// <param name="numberOfImageAreas">The number of image areas to first allocate in the buffer</param>
        /// <param name="maxnodes">The maximum number of vertices per polygon</param>
        public VcaSensitivityMaskPolygonBased(byte numberOfImageAreas, byte maxnodes) : 
            base(68, (uint)(4 * maxnodes + 2) * numberOfImageAreas + 1)
        {
            // Writing the count requires the payload allocated by the base call above.
            NumberOfImageAreas = numberOfImageAreas;
            _singlePolygonLength = (uint) (4 * maxnodes + 2);
        }
    }

    /// <summary>
    /// Crowd detection, crowd density and flow velocity configuration.
    /// </summary>
    public class VcaCrowdDensityEstimatorSettings2 : VcaConfigTag
    {

        /// <summary>
        /// Number of image areas used for crowd density estimation
        /// at the same time [1..16].
        /// </summary>
        public byte NumberOfImageAreas
        {
            get { return payload[0]; }
            set {
                payload[0] = value;
                parent?.FlushCache();
            }
        }

        /// <param name="maxlength">Limits string to maxlength</param>
        /// <returns>Formatted string.</returns>
        public override string Print(uint maxlength)
        {
            return base.Print(maxlength)
                + "\n\t\tNumber of Image Areas: " + NumberOfImageAreas.ToString()
                + "\n";
        }

        public VcaCrowdDensityEstimatorSettings2(VcaConfigTag tag) : base(tag)
        {
        }

        public VcaCrowdDensityEstimatorSettings2() : base(74, 1)
        {
        }
    }

    /// <summary>
    /// Configuration of block based VMD.
    /// </summary>
    public class VcaConfigSettingsBlockBasedVMD2 : VcaConfigTag
    {
        public byte MotionDetectionSensitivity
        {
            get { return payload[0]; }
            set { 
                payload[0] = value;
                parent?.FlushCache();
            }
        }

        /// <param name="maxlength">Limits string to maxlength</param>
        /// <returns>Formatted string.</returns>
        public override string Print(uint maxlength)
        {
            return base.Print(maxlength)
                + "\n\t\tSensitivity: " + MotionDetectionSensitivity.ToString()
                + "\n";
        }

        public VcaConfigSettingsBlockBasedVMD2(VcaConfigTag tag) : base(tag)
        {
        }

        public VcaConfigSettingsBlockBasedVMD2() : base(72, 1)
        {
        }
    }

    /// <summary>
    /// MaximumNodes
    /// 
    /// The value 4 corresponds to a line rectangle. VA should verify
    /// that line rectangle is supported, i.e. ParameterComponentCapabilities indicates that ImageLine
    /// Detectors are supported.
    /// 
    /// The value 2 corresponds to a filled rectangle. VA should verify
    /// that filled rectangle is supported, i.e. ParameterComponentCapabilities indicates that ImageArea
    /// Detectors are supported.
    /// </summary>
    public class VcaConfigLimits : VcaConfigTag
    {
        /// <param name="maxlength">Limits string to maxlength</param>
        /// <returns>Formatted string.</returns>
        public override string Print(uint maxlength)
        {
            return base.Print(maxlength)
                + "\n\tMaximum Number of Nodes: " + MaximumNodes.ToString()
                + "\n";
        }

        public VcaConfigLimits(VcaConfigTag tag) : base(tag)
        {
        }

        public VcaConfigLimits() : base(63, 1)
        {
        }

        public byte MaximumNodes
        {
            get { return payload[0]; }
            set
            {
                payload[0] = value;
                parent?.FlushCache();
            }
        }

        public bool RectangleMode
        {
            // Node count 2 denotes rectangle mode.
            get { return payload[0] == 2; }
            set
            {
                if (value)
                {
                    payload[0] = 2;
                }
                else if (payload[0] == 2)
                {
                    payload[0] = 4;
                }
                parent?.FlushCache();
            }
        }
    }

    /// <summary>
    /// Configuration of a single Image Line Configuration detector.
    /// </summary>
    public class VcaConfigLineSettings : VcaConfigTag
    {
        public enum DirectionMode
        {
            Any = 0,
            Forward = 1,
            Backward = 2
        }

        public uint VertexX(uint k)
        {
            // Line vertices start at offset 8 and take 8 bytes each, a 4-byte X then a 4-byte Y.
            return GetUInt(8 + k * 8, 4);
        }

        public uint VertexY(uint k)
        {
            return GetUInt(8 + k * 8 + 4, 4);
        }

        public bool SetVertexX(uint k, uint value)
        {
            SetUInt(8 + k * 8, 4, value);
            return true;
        }

        public bool SetVertexY(uint k, uint value)
        {
            SetUInt(8 + k * 8 + 4, 4, value);
            return true;
        }

        /// <summary>
        /// The vertex count comes from the blob size, 8 bytes per vertex. If the count is out of
        /// range, the header is left unchanged but the bytes are still copied.
        /// </summary>
        public bool SetVertices(uint id, byte[] polygon)
        {
            DetectorId = id;
            SetNumberOfVertices((uint)polygon.Length / 8);
            try
            {
                System.Buffer.BlockCopy(polygon, 0, payload, 8, polygon.Length);
            }
            catch (Exception)
            {
                return false;
            }
            parent?.FlushCache();
            return true;
        }

        /// <param name="maxlength">Limits string to maxlength</param>
        /// <returns>Formatted string.</returns>
        public override string Print(uint maxlength)
        {
            string outputString = base.Print(maxlength);
            outputString += "\n\t\tId " + DetectorId.ToString();
            outputString += "\n\t\t\tDebounceTime: " + DebounceTime.ToString();
            outputString += "\n\t\t\tDirection: " + Direction.ToString();
            uint vertices = NumberOfVertices;
            outputString += "\n\t\t\tNumberOfVertices: " + vertices.ToString();
            outputString += "\n\t\t\t";
            for (uint k = 0; k < vertices; k++)
            {
                outputString += "(0x" + VertexX(k).ToString("x") + ", 0x"
                    + VertexY(k).ToString("x") + ") ";
            }
            outputString += "\n";
            return outputString;
        }

        public VcaConfigLineSettings(VcaConfigTag tag) : base(tag)
        {
        }

        public VcaConfigLineSettings() : base(20, 8)
        {
        }

        /// <summary>
        /// An 8-byte header plus 8 bytes per node.
        /// </summary>
        public VcaConfigLineSettings(byte maxnodes) : base(20, (8 * (uint)maxnodes) + 8)
        {
        }

        public uint DetectorId
        {
            get { return GetUInt(0, 2); }
            set { SetUInt(0, 2, value); }
        }

        public uint DebounceTime
        {
            get { return GetUInt(2, 2); }
            set { SetUInt(2, 2, value); }
        }

        public DirectionMode Direction
        {
            get { return (DirectionMode)payload[4]; }
            set { payload[4] = (byte)value; parent?.FlushCache(); }
        }

        public uint NumberOfVertices
        {
            // Byte 5 holds the vertex count, after the id (0..1), debounce (2..3) and direction
            // (4).
            get { return payload[5]; }
        }

        /// <summary>
        /// Set number of vertices
        /// Allows to change polygon/multiline to/from rectangle.
        /// </summary>
        /// <returns>false if number is out of limits</returns>
        public bool SetNumberOfVertices(uint value)
        {
            // something wrong - number must be at least 2
            if (value < 2)
            {
                return false;
            }

            // something is wrong - number of vertices must not exeed the
            // limitation
            if (value > 16)
            {
                return false;
            }
            payload[5] = (byte)value;
            parent?.FlushCache();
            return true;
        }
    }

    /// <summary>
    /// A single image area detector configuration.
    /// </summary>
    public class VcaConfigImageArea : VcaConfigTag
    {
        /// <summary>
        /// Inside mode to detect trigger.
        /// </summary>
        public enum InsideMode
        {
            Any = 1,
            All = 2,
            CenterPoint =  4,
            BasePoint = 8
        }

        public uint VertexX(uint k)
        {
            return GetUInt(8 + k * 8, 4);
        }

        public uint VertexY(uint k)
        {
            return GetUInt(8 + k * 8 + 4, 4);
        }

        public bool SetVertexX(uint k, uint value)
        {
            SetUInt(8 + k * 8, 4, value);
            return true;
        }

        public bool SetVertexY(uint k, uint value)
        {
            SetUInt(8 + k * 8 + 4, 4, value);
            return true;
        }

        public bool SetVertices(uint id, byte[] polygon)
        {
            DetectorId = id;
            SetNumberOfVertices((uint)polygon.Length / 8);
            try
            {
                System.Buffer.BlockCopy(polygon, 0, payload, 8, polygon.Length);
            }
            catch (Exception)
            {
                return false;
            }
            parent?.FlushCache();
            return true;
        }

        public override string Print(uint maxlength)
        {
            string outputString = base.Print(maxlength);
            outputString += "\n\t\tId " + DetectorId.ToString();
            outputString += "\n\t\t\tDebounceTime: " + DebounceTime.ToString();
            outputString += "\n\t\t\tInsideMode: " + Inside.ToString();
            uint vertices = NumberOfVertices;
            outputString += "\n\t\t\tNumberOfVertices: " + vertices.ToString();
            outputString += "\n\t\t\t";
            for (uint k = 0; k < vertices; k++)
            {
                outputString += "(0x" + VertexX(k).ToString("x") + ", 0x"
                    + VertexY(k).ToString("x") + ") ";
            }
            outputString += "\n";
            return outputString;
        }


        public VcaConfigImageArea(VcaConfigTag tag) : base(tag)
        {
        }

        public VcaConfigImageArea() : base(2, 8)
        {
        }

        public VcaConfigImageArea(byte maxnodes) : base(2, (8 * (uint)maxnodes) + 8)
        {
        }

        public uint DetectorId
        {
            get { return GetUInt(0, 2); }
            set { SetUInt(0, 2, value); }
        }

        public uint DebounceTime
        {
            get { return GetUInt(2, 2); }
            set { SetUInt(2, 2, value); }
        }

        public InsideMode Inside
        {
            // InsideMode values are single bits. A combined byte casts to a value with no name.
            get { return (InsideMode)payload[4]; }
            set { payload[4] = (byte)value; parent?.FlushCache(); }
        }

        public byte AreaMode
        {
            get { return payload[5]; }
            set { payload[5] = value; parent?.FlushCache(); }
        }

        public uint NumberOfVertices
        {
            // Unlike line settings, byte 5 here is AreaMode, so the vertex count moves to byte 6.
            get { return payload[6]; }
        }

        /// <summary>
        /// Set number of vertices
        /// </summary>
        /// <returns>false if number is out of limits</returns>
        public bool SetNumberOfVertices(uint value)
        {
            // something wrong - number must be at least 3
            if (value < 3)
            {
                return false;
            }

            // something is wrong - number of vertices must not exeed the
            // limitation
            if (value > 16)
            {
                return false;
            }
            payload[6] = (byte)value;
            parent?.FlushCache();
            return true;
        }
    }

    /// <summary>
    /// PTZ position for auto tracking in fisheye dome views.
    /// </summary>
    public class VcaDomePTZPosition : VcaConfigTag
    {
        public override string Print(uint maxlength)
        {
            return base.Print(maxlength)
                + "\n\t\tPanAngle:" + PanAngle.ToString()
                + " TiltAngle: " + TiltAngle.ToString()
                + " ZoomFactor : " + Zoomfactor.ToString();
        }


        public VcaDomePTZPosition(VcaConfigTag tag) : base(tag)
        {
        }

        /// <summary>
        /// 12 bytes: pan at offset 0, tilt at 4, zoom at 8, each 4 bytes.
        /// </summary>
        public VcaDomePTZPosition() : base(87, 12)
        {
        }

        public float PanAngle
        {
            get { return GetAngle(0); }
            set { SetAngle(0, value); }
        }

        public float TiltAngle
        {
            get { return GetAngle(4); }
            set { SetAngle(4, value); }
        }

        public float Zoomfactor
        {
            // Zoom is stored as unsigned 16.16 fixed point (raw value / 65536), not in the angle format.
            get { return UInt32ToFloat(GetUInt(8, 4)); }
            set { SetUInt(8, 4, FloatToUInt32(value)); }
        }
    }
}
