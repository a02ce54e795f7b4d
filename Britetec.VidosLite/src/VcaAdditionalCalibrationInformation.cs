/*
 * Decodes an additional-calibration tag. Byte 0 of its payload holds five "fixed" flags in bits 0
 * to 4, byte 1 holds an element count, and a packed sequence of calibration elements starts at
 * byte 2. Each element starts with a type byte, followed by 2-byte X/Y point pairs. Line elements
 * carry two points and a 4-byte reference size (13 bytes), the angle element carries three points
 * and a 4-byte reference angle (17 bytes), and the right-angle element carries three points only
 * (13 bytes). Print and GetElementTag both walk this sequence using these same element sizes, so a
 * layout change must be made in both.
 */
using System;
using System.Windows.Forms;

namespace Britetec.VidosLite
{
    /// <summary>
    /// Options of the VcaAdditionalCalibrationInformation tag
    /// </summary>
    public class VcaAdditionalCalibrationInformation : VcaConfigTag
    {
        /// <summary>
        /// Values are the type bytes stored at the start of each element in the payload.
        /// </summary>
        public enum CalibrationElement
        {
            LineOnPlane = 1,
            VerticalLine = 2,
            HorizontalLine = 3,
            RightAngleOnPlane = 4,
            AngleOnPlane = 5
        }

 
        public override string Print(uint maxlength)
        {
            string txt = base.Print(maxlength);

            txt += "\n\t\t" + ((TiltAngleFixed) ? "Tilt angle fixed, " : "") +
                ((RollAngleFixed) ? "Roll angle fixed, " : "") +
                ((ElevationFixed) ? "Elevation fixed, " : "") +
                ((MappingFactorFixed) ? "Mapping factor fixed," : "") +
                ((AspectRatioFixed) ? "Aspect ratio fixed, " : "") +
                "\n\t\tNumber of elements: " + NumberOfElements;

            txt += "\n\t\t";

            // Elements begin after the flag byte and the count byte.
            uint idx = 2;
            try
            {
                for (uint i = 0; i < NumberOfElements; i++)
                {
                    // Only the position of the type byte is checked against the tag length; any
                    // exception from reading the element body is caught below and its message
                    // appended to the text.
                    if (idx >= Length)
                    {
                        txt += "Error: Tag size smaller than number of elements requires!\n";
                        return txt;
                    }

                    var elType = (CalibrationElement) payload[idx];

                    txt += elType.ToString() + ": ";
                    switch (elType)
                    {
                        case CalibrationElement.LineOnPlane:
                        case CalibrationElement.VerticalLine:
                        case CalibrationElement.HorizontalLine:
                            for (uint j=0; j< 2; j++)
                            {
                                // Point j sits at element offset 1 + 4j, with X in its first two
                                // bytes and Y in the next two.
                                txt += "(" + GetUInt(idx + 1 + j * 4, 2) + "," +
                                    GetUInt(idx + 3 + j * 4, 2) + ") ";
                             }

                            // The size is a 16.16 fixed-point value in metres: a stored 98304
                            // prints as 1.5 m.
                            float size = (float)GetUInt(idx + 1 + 8, 4) / 65536.0f;
                            // 1 type byte + 2 points of 4 bytes + 4 size bytes = 13.
                            idx += 13;
                            txt += "Ref. Size: " + size.ToString() + " m";
                            break;
                        case CalibrationElement.AngleOnPlane:
                            for (uint j=0; j<3; j++)
                            {
                                txt += "(" + GetUInt(idx + 1 + j * 4, 2) + "," +
                                    GetUInt(idx + 3 + j * 4, 2) + ") ";
                            }      

                            // The full 32-bit range maps to one turn, so a stored 0x40000000
                            // (1073741824) gives 90 degrees.
                            float angle = (float)GetUInt(idx + 1 + 12, 4) * (360.0f / 4294967296.0f);
                            // 1 type byte + 3 points of 4 bytes + 4 angle bytes = 17.
                            idx += 17;
                            txt += "Ref. Angle: " + angle.ToString() + " degree";
                            break;
                        case CalibrationElement.RightAngleOnPlane:
                            for (uint j=0; j<3; j++)
                            {
                                txt += "(" + GetUInt(idx + 1 + j * 4, 2) + "," + 
                                    GetUInt(idx + 3 + j * 4, 2) + ") ";
                            }
                            // 1 type byte + 3 points of 4 bytes = 13; this element carries no
                            // reference value.
                            idx += 13;

                            break;
                        default:
                            txt += "!!unknown!!";
                            break;
                    }

                    if (i+1 < NumberOfElements)
                    {
                        txt += "\n\t\t";
                    }
                }

            }
            catch (Exception e)
            {
                txt += " " + e.Message + "\n";
            }

            return txt;
        }

        public VcaAdditionalCalibrationInformation(VcaConfigTag tag) :
            base(tag)
        {

        }

        public VcaAdditionalCalibrationInformation():
            base(0x20, 2)
        {

        }

        /// <summary>
        /// Bits 0 to 4 of byte 0 hold the five fixed flags in the order tilt, roll, elevation,
        /// mapping factor, aspect ratio.
        /// </summary>
        public bool TiltAngleFixed
        {
            set { SetBit(0, 0, value); }
            get { return GetBit(0, 0); }
        }

        public bool RollAngleFixed
        {
            set { SetBit(0, 1, value); }
            get { return GetBit(0, 1); }
        }

        public bool ElevationFixed
        {
            set { SetBit(0, 2, value); }
            get { return GetBit(0, 2); }
        }


        public bool MappingFactorFixed
        {
            set { SetBit(0, 3, value); }
            get { return GetBit(0, 3); }
        }

        public bool AspectRatioFixed
        {
            set { SetBit(0, 4, value); }
            get { return GetBit(0, 4); }
        }

        /// <summary>
        /// Read-only and taken straight from byte 1, so it ranges from 0 to 255 whatever the
        /// payload length.
        /// </summary>
        public int NumberOfElements
        {
            get { return payload[1]; }
        }

        /// <summary>
        /// Finds the type of element i by skipping earlier elements from offset 2, advancing 17
        /// bytes past an AngleOnPlane and 13 past any other type; with an AngleOnPlane followed by
        /// a LineOnPlane, element 2 is read at 2 + 17 + 13 = 32.
        /// </summary>
        public CalibrationElement GetElementTag(int i)
        {
            int j = 2;
            for (int x=0; x<i; x++)
            {
                if ((CalibrationElement)payload[j] == CalibrationElement.AngleOnPlane)
                {
                    j += 17;
                }
                else
                {
                    j += 13;
                }
            }

            return (CalibrationElement)payload[j];
        }
    }
}
