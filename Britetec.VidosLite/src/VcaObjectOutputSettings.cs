/*
 * Exposes seven output switches packed into payload byte 0 and prints each on its own line after
 * the base tag text. The switches cover polygon shape, color, IVA objects, SOD objects, 3D
 * bounding boxes, stationary vehicles and stationary persons.
 */
namespace Britetec.VidosLite
{
    public class VcaObjectOutputSettings : VcaConfigTag
    {
        public override string Print(uint maxlength)
        {
            // Every flag is printed whatever its state, and the trailing space pads "enabled " to
            // the eight characters of "disabled".
            return base.Print(maxlength) +
            "\n\t\tPolygonShape: " + (PolygonShape ? "enabled " : "disabled") +
            "\n\t\tColor: " + (Color ? "enabled " : "disabled") +
            "\n\t\tIVA objects: " + (IVAObjects ? "enabled " : "disabled") +
            "\n\t\tSOD objects: " + (SODObjects ? "enabled " : "disabled") +
            "\n\t\t3D BoundingBox: " + (BoundingBox3D ? "enabled " : "disabled") +
            "\n\t\tStationary vehicles: " + (StationaryVehicles ? "enabled " : "disabled") +
            "\n\t\tStationary persons: " + (StationaryPersons ? "enabled " : "disabled");
        }

        public VcaObjectOutputSettings(VcaConfigTag tag) : base(tag)
        {
        }

        /// <summary>
        /// The base gets 90 and 1, a single byte that holds all seven flags.
        /// </summary>
        public VcaObjectOutputSettings() : base(90, 1)
        {
        }

        // flags
        public bool PolygonShape        // Bit  0
        {
            // Bit n in these comments is index 7 - n, so bits 0 through 6 use indices 7 down to 1,
            // and no property here touches index 0.
            get { return GetBit(0, 7); }
            set { SetBit(0, 7, value); }
        }
        public bool Color               // Bit  1
        {
            get { return GetBit(0, 6); }
            set { SetBit(0, 6, value); }
        }
        public bool IVAObjects          // Bit  2
        {
            get { return GetBit(0, 5); }
            set { SetBit(0, 5, value); }
        }
        public bool SODObjects          // Bit  3
        {
            get { return GetBit(0, 4); }
            set { SetBit(0, 4, value); }
        }
        public bool BoundingBox3D       // Bit  4
        {
            get { return GetBit(0, 3); }
            set { SetBit(0, 3, value); }
        }
        public bool StationaryVehicles  // Bit  5
        {
            get { return GetBit(0, 2); }
            set { SetBit(0, 2, value); }
        }
        public bool StationaryPersons   // Bit  6
        {
            get { return GetBit(0, 1); }
            set { SetBit(0, 1, value); }
        }
    }
}
