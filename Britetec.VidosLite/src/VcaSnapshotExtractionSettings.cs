namespace Britetec.VidosLite
{
    public class VcaSnapshotExtractionSettings : VcaConfigTag
    {
        public enum SnapshotExtractionModeType
        {
            Off = 0,            // snapshot extraction is turned off
            All,                // snapshot data will be computed and sent for every object instance
            AttributesOnly      // snapshot data will be computed and sent only once per object attribute
        };

        /// <summary>
        /// Values 0–2 match SnapshotExtractionModeType. The setter flushes the parent cache after
        /// each change.
        /// </summary>
        public byte SnapshotExtractionMode
        {
            get { return payload[0]; }
            set { payload[0] = value; parent?.FlushCache(); }
        }
        

        public override string Print(uint maxlength)
        {
            // Enum.GetName returns null for undefined values, so concatenation prints nothing
            // after the number.
            return base.Print(maxlength) + "\n\tSnapshot extraction mode: (" + SnapshotExtractionMode.ToString() + ") " + System.Enum.GetName(typeof(SnapshotExtractionModeType), SnapshotExtractionMode);
        }
        public VcaSnapshotExtractionSettings(VcaConfigTag tag) : base(tag)
        {
        }

        public VcaSnapshotExtractionSettings() : base(100, 1)
        {
        }
    }
}
