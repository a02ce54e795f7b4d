/*
 * Runs a native search for stored configurations over a time range and reports each one through
 * Event. Start turns StartTime and StopTime into whole seconds after _base2000 and hands
 * SearchCallback to the native library. The library calls it back with a time in seconds plus
 * milliseconds and a config buffer. The callback copies those bytes into a managed array before
 * raising Event. Url, Track, Layer and both times must be set before Start.
 */
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace Britetec.VidosLite
{
    public class VcaConfigSearchSession
    {
        System.DateTime _base2000 = new System.DateTime(2000, 1, 1, 0, 0, 0, 0);
        IntPtr _vp;
        public string Url;
        public int Track;
        public int Layer = 15;
        public DateTime StartTime;
        public DateTime StopTime;

        public delegate void ConfigEvent(DateTime time, byte[] config);
        public ConfigEvent Event;

        private delegate void ConfigSearchCb(IntPtr p, uint startTime, uint startmsec, uint endTime, uint endmsec, IntPtr config, int len);

        /// <summary>
        /// Held in a field so the delegate stays reachable for as long as native code keeps its
        /// function pointer.
        /// </summary>
        private ConfigSearchCb _searchCb;

        [DllImport("netConfigUm2.dll")]
        private static extern IntPtr VUPL_startConfigSearch(
            [MarshalAs(UnmanagedType.LPStr)] string url,
            int track,
            uint t0, uint t1, int layer, 
            IntPtr cbData, ConfigSearchCb cb);

        [DllImport("netConfigUm2.dll")]
        private static extern void VUPL_stopConfigSearch(IntPtr searchSession);

        private void SearchCallback(IntPtr p, uint startTime, uint startmsec, uint endTime, uint endmsec, IntPtr cconfig, int len)
        {
            var utc = _base2000.AddSeconds(startTime);
            utc = utc.AddMilliseconds(startmsec);

            byte[] config = null;
            // Handlers get null for config when the native pointer is zero; otherwise they receive
            // a managed copy of len bytes.
            if (cconfig != IntPtr.Zero)
            {
                config = new byte[len];
                Marshal.Copy(cconfig, config, 0, len);
            }
            if (Event != null)
            {
                Event(utc, config);
            }

            // A callback with startTime 0 clears the session handle, after which Stop makes no
            // native call.
            if (startTime == 0)
            {
                _vp = IntPtr.Zero;
            }
        }


        public void Start()
        {
            _searchCb = new ConfigSearchCb(SearchCallback);
            // Seconds are truncated, so a StartTime 90.7 s after _base2000 is sent as 90.
            _vp = VUPL_startConfigSearch(Url, Track, (uint)(StartTime - _base2000).TotalSeconds, (uint)(StopTime - _base2000).TotalSeconds, Layer, IntPtr.Zero, _searchCb); 
        }

        public void Stop()
        {
            if (_vp != IntPtr.Zero)
            {
                VUPL_stopConfigSearch(_vp);
            }

        }
    }
}
