/*
 * Reads a counted list of detector IDs, with the count in payload byte 0 and four-byte IDs
 * following from offset 1. Print lists each ID by its ObjectClass name, separated by spaces.
 */
namespace Britetec.VidosLite
{
    public class VcaTrafficDetectorIds : VcaConfigTag
    {
        public enum ObjectClass
        {
            Person = 0x10000000,
            Vehicle = 0x20000000,
            Bike = 0x21000000,
            Car = 0x22000000,
            SUV = 0x22010000,
            Truck = 0x23000000,
            PickupTruck = 0x23010000,
            Van = 0x23020000,
            SemiTrailerTruck = 0x23030000,
            Bus = 0x24000000
        };

        public override string Print(uint maxlength)
        {
            string detectors = "";
            uint n = NumberOfDetectors;
            for (uint i = 0; i < n; i++)
                detectors += DetectorName(i) + " ";

            return base.Print(maxlength) + "\n\t\tNumberOfDetectors: " + n.ToString() + "\n\t\t" + detectors;
        }
        public VcaTrafficDetectorIds(VcaConfigTag tag) : base(tag)
        {
        }

        public VcaTrafficDetectorIds() : base(273, 1)
        {
        }

        public byte NumberOfDetectors
        {
            get { return payload[0]; }
            // Changes only the count byte; this setter neither adds nor removes any ID bytes.
            set { payload[0] = value; }
        }
        public uint DetectorID(uint i)
        {
            // An index at or past the count returns 0, which is not an ObjectClass value.
            if (i >= payload[0])
                return 0;
            else
                return GetUInt(i * 4 + 1, 4);
        }
        public string DetectorName(uint i)
        {
            // A value that ObjectClass does not define, including the 0 returned for an
            // out-of-range index, prints as its decimal number.
            return ((ObjectClass)DetectorID(i)).ToString();
        }
    }
}
