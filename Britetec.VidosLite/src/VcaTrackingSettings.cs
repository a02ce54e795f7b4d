/*
 * Holds the tracking mode as a raw byte at payload byte 0 and prints the number followed by a
 * label. TrackingModeTypes lists the mode numbers 0 to 16.
 */
namespace Britetec.VidosLite
{
    public class VcaTrackingSettings : VcaConfigTag
    {
        public enum TrackingModeTypes
        {
            MuseumsMode = 0,
            PerimeterTracking2D = 1,
            PerimeterTracking3D = 2,
            PeopleTracking3D = 3,
            ShipTracking2D = 4,
            TrafficTracking3D = 5,
            TrafficTracking2D = 6,
            BaseTracking = 7,
            VisualGunTracking = 8,
            PpeMonitoring = 9,
            AppearanceSearch = 10,
            LiteTracking2D = 11,
            LiteTracking3D = 12,
            ShipTracking3D = 13,
            AttributeTracking3D = 14,
            TunnelTracking2D = 15,
            TunnelTracking3D = 16,
        };

        /// <summary>
        /// Stored as a byte, not as the enum, so cast to TrackingModeTypes to compare it with named
        /// modes. Setting it flushes the parent's cache when a parent is set.
        /// </summary>
        public byte TrackingMode
        {
            get { return payload[0]; }
            set { payload[0] = value; parent?.FlushCache(); }
        }

        public override string Print(uint maxlength)
        {
            string s = base.Print(maxlength) + "\n\t\tTracking mode: (" + TrackingMode.ToString() + ") ";

            // Only modes 0 through 4 get a label, and those labels are worded differently from the
            // enum names. Any other mode prints only the number in parentheses.
            switch (TrackingMode)
            {
                case 0: s += "Touch detection"; break;
                case 1: s += "Standard 2D tracking"; break;
                case 2: s += "3D tracking"; break;
                case 3: s += "3D only people"; break;
                case 4: s += "water vehicles"; break;
            }
            return s;
        }
        public VcaTrackingSettings(VcaConfigTag tag) : base(tag)
        {
        }

        /// <summary>
        /// The base gets 70 and 2, although only payload byte 0 is read here.
        /// </summary>
        public VcaTrackingSettings() : base(70, 2)
        {
        }
    }
}
