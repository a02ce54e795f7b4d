/*
 * Starts a native search over a time range using the configuration bytes in Config and reports
 * time, progress and alarm state through Event. Start copies Config into unmanaged memory and
 * passes it to the native library, together with the times in whole seconds after _base2000 and
 * the SearchCallback delegate. The returned handle is kept in _vp. That handle gates Stop,
 * SetOption and GetOption, and it is cleared when the search reports its end or Stop runs.
 */
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace Britetec.VidosLite
{
    public class VcaSearchSession
    {
        System.DateTime _base2000 = new System.DateTime(2000, 1, 1, 0, 0, 0, 0);
        IntPtr _vp;
        public string Url;
        public int Track;
        public int Layer = -1;
        public byte[] Config;
        public DateTime StartTime;
        public DateTime StopTime;

        public delegate void SearchEvent(DateTime time, int progress, int alarmState);
        public SearchEvent Event;

        delegate void SearchCb(IntPtr p, uint time, int msec, int progress, int alarmState);
        /// <summary>
        /// Held in a field so the delegate stays reachable for as long as native code keeps its
        /// function pointer.
        /// </summary>
        private SearchCb _searchCb;
        [DllImport("netConfigUm2.dll")]
        private static extern IntPtr VUPL_startSearch(
            [MarshalAs(UnmanagedType.LPStr)] string url,
            int track,
            IntPtr config, int configLen,
            uint t0, uint t1, int layer,
            IntPtr cbData, SearchCb cb);

        [DllImport("netConfigUm2.dll")]
        private static extern void VUPL_stopSearch(IntPtr searchSession);

        [DllImport("netConfigUm2.dll")]
        private static extern int VUPL_setOption(IntPtr searchSession,
            [MarshalAs(UnmanagedType.LPStr)] string option,
            [MarshalAs(UnmanagedType.LPWStr)] string value);

        [DllImport("netConfigUm2.dll")]
        private static extern int VUPL_getOption(IntPtr searchSession,
            [MarshalAs(UnmanagedType.LPStr)] string option,
            IntPtr buf, int bufSize);


        private void SearchCallback(IntPtr p, uint time, int msec, int progress, int alarmState)
        {
            // Rebuilds the time as seconds after _base2000 plus milliseconds; a time of 60 with
            // msec 250 is 60.25 s after that base.
            var utc = _base2000.AddSeconds(time);
            utc = utc.AddMilliseconds(msec);

            if (Event != null)
            {
                Event(utc, progress, alarmState);
            }
            // Progress of 100, or any negative value, ends the session. The handle is dropped, so
            // later Stop, SetOption or GetOption calls no longer reach the native library.
            if ((progress == 100) || (progress < 0))
            {
                _vp = IntPtr.Zero;
            }
        }


        public void Start()
        {
            // Config must be set before Start. Its unmanaged copy exists only for the duration of
            // the VUPL_startSearch call and is freed right after it returns.
            IntPtr configPtr = Marshal.AllocHGlobal(Config.Length);
            Marshal.Copy(Config, 0, configPtr, Config.Length);

            _searchCb = new SearchCb(SearchCallback);
            _vp = VUPL_startSearch(Url, Track, configPtr, Config.Length, 
                (uint)(StartTime - _base2000).TotalSeconds, (uint)(StopTime - _base2000).TotalSeconds, Layer, 
                IntPtr.Zero, _searchCb);

            Marshal.FreeHGlobal(configPtr);
        }

        public void Stop()
        {
            if (_vp != IntPtr.Zero)
            {
                VUPL_stopSearch(_vp);
                _vp = IntPtr.Zero;
            }
        }


        public int SetOption(string option, string value)
        {
            // Returns -1 when there is no active session; otherwise returns the native result.
            if (_vp == IntPtr.Zero)
            {
                return -1;
            }
            return VUPL_setOption(_vp, option, value);
        }

        public string GetOption(string opt)
        {
            if (_vp == IntPtr.Zero)
            {
                return null;
            }
            // Allocates 4096 bytes and passes 2048 as the size. The buffer is decoded as UTF-16
            // only when the native call returns a positive value; otherwise the result is null.
            var mp = Marshal.AllocHGlobal(4096);

            int v = VUPL_getOption(_vp, opt, mp, 2048);

            string result = null;
            if (v > 0)
            {
                result = Marshal.PtrToStringUni(mp);
            }
            Marshal.FreeHGlobal(mp);

            return result;
        }
    }
}
