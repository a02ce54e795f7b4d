/*
 * Maps an idle and removed object payload of variable length: a flag byte, a two-byte idle time at
 * offset 1, an optional two-byte stopped idle time at offset 3 and optional area limits at offsets
 * 5 through 12. The optional parts are detected from Length rather than from flags. On a shorter
 * payload the stopped idle time falls back to the idle time and the area values read as zero.
 * Print shows each optional part only when Length says it is there.
 */
namespace Britetec.VidosLite
{
    public class VcaIdleObjectDetectionSettings : VcaConfigTag
    {
        public override string Print(uint maxlength)
        {
            return base.Print(maxlength) +
                (       "\n\t\tIdle objects " + (IdleObject ? "enabled" : "disabled") + ", idle time: " + IdleTime.ToString() +
                    "\n\t\tStarted stopped detection: " +
                    (StartedStoppedObjectDetection ? "enabled" : "disabled") +
                        (StoppedIdleTimeAvailable ? ", stopped idle time: " + StoppedIdleTime.ToString() : "") +
                    "\n\t\tRemoved objects " + (RemovedObject ? "enabled" : "disabled") +
                        (AreaAvailable ? ", Area (min/max): (" + MinArea.ToString() + "qm / " + MaxArea.ToString() +
                    "qm) (" + MinAreaPercent.ToString() + "% / " + MaxAreaPercent.ToString() + "%)" : "")); 
        }

        public VcaIdleObjectDetectionSettings(VcaConfigTag tag) : base(tag)
        {
        }

        public VcaIdleObjectDetectionSettings() : 
            base(69, 5)
            {
            }

        public bool IdleObject                      // Bit     0
        {
            get { return GetBit(0, 7); }
            set { SetBit(0, 7, value); }
        }
        public bool RemovedObject                   // Bit     1
        {
            get { return GetBit(0, 6); }
            set { SetBit(0, 6, value); }
        }
        public bool StartedStoppedObjectDetection   // Bit     2
        {
            get { return GetBit(0, 5); }
            set { SetBit(0, 5, value); }
        }

        public ushort IdleTime      // Offset  1 Length 2
        {
            get { return (ushort)GetUInt(1, 2); }
            set { SetUInt(1, 2, value); }
        }

        /// <summary>
        /// True when Length is 5 or more, enough for the flag byte and both two-byte times, so
        /// bytes 3 and 4 exist.
        /// </summary>
        public bool StoppedIdleTimeAvailable
        {
            get { return Length > (3 + 1); }
        }

        public ushort StoppedIdleTime      // Offset  3 Length 2
        {
            get
            {
                if (StoppedIdleTimeAvailable)
                    return (ushort)GetUInt(3, 2);
                else
                    return IdleTime;
            }
            // On a short payload the value goes into IdleTime, so setting the stopped time there
            // changes the idle time as well.
            set
            {
                if (StoppedIdleTimeAvailable)
                    SetUInt(3, 2, value);
                else
                    IdleTime = value;
            }
        }

        /// <summary>
        /// True when Length is 13 or more, enough for the four two-byte area values that end at
        /// offset 12.
        /// </summary>
        public bool AreaAvailable
        {
            get { return Length > (5 + 6 + 1); }
        }

        public float MinArea      // Offset  5 Length 2
        {
            // Stored in hundredths of the printed qm unit: a raw value of 250 reads as 2.5, and 0
            // is returned when the area block is absent.
            get { return AreaAvailable ? (float)GetUInt(5, 2) / (float)100 : 0.0F; }
        }
        public float MaxArea      // Offset  7 Length 2
        {
            get { return AreaAvailable ? (float)GetUInt(7, 2) / (float)100 : 0.0F; }
        }
        public float MinAreaPercent      // Offset  9 Length 2
        {
            // Stored so that 32768 means 100 percent: a raw value of 16384 divided by 327.68 gives
            // 50.
            get { return AreaAvailable ? (float)GetUInt(9, 2) / (float)327.68 : 0.0F; }
        }
        public float MaxAreaPercent      // Offset  11 Length 2
        {
            get { return AreaAvailable ? (float)GetUInt(11, 2) / (float)327.68 : 0.0F; }
        }
    }
}
