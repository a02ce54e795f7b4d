/*
 * Wraps the native VCA metadata stream on top of the configuration context inherited from
 * VCAConfiguration. CreateVcdStream builds the native context. Connect then hands that context a
 * URL, a line and two callbacks. The native side reports connection states and received SVG frames
 * through handleConnectionState and handleVcdReceived, which forward them to the public
 * ConnectionStateChanged and VCDFrameReceived delegates. Disconnect releases the stream and clears
 * configp, after which Connect, SetDisplayMode and further Disconnect calls do nothing.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Drawing.Design;
using System.Resources;
namespace Ixdalin
{
	/// <summary>
	/// Summary description for VcdStream.
	/// </summary>
	public class VcdStream: Ixdalin.VCAConfiguration
	{
		// attach to VCA metadata stream, that may be 
		// provided by camera (recorded) or workstation (online) as udp datagrams
		// url, an RTSP stream descriptor with optional search string 
		// line, the analog source number on a videoweb
		// sink, callback to cllect the received vidrawobjects_t (array)
		[DllImport("netConfigUm2.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
		private static extern void stream_disconnect(IntPtr configp);

		[DllImport("netConfigUm2.dll",EntryPoint="stream_connect",CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
		private static extern void stream_connect(IntPtr configp,[MarshalAs(UnmanagedType.LPStr)] string url,uint line,ConStateCb conStateCb,VcdReveivedCb vcdRecvdCb);

		// enable or disable displaymode flags
		[DllImport("netConfigUm2.dll",EntryPoint="stream_setDisplayMode", CallingConvention=CallingConvention.Cdecl)]
		private static extern void stream_setDisplayMode(IntPtr configp,int mode);

        /// <summary>
        /// Held in fields rather than locals so the garbage collector does not reclaim the
        /// delegates the native stream calls back through.
        /// </summary>
        private ConStateCb _conStateCb;
        private VcdReveivedCb _vcdReveivedCb;

        private delegate void ConStateCb(IntPtr p,ConnectionStates conState);

        public delegate void ConnectionStateChangedHandler(ConnectionStates state);
        public ConnectionStateChangedHandler ConnectionStateChanged;

        /// <summary>
        /// Values are implicit 0 to 9 and arrive from the native callback as integers, so their
        /// order must match the native side.
        /// </summary>
        public enum ConnectionStates
        {
        	Offline,
        	Connecting,
        	Downloading,
        	Downloaded,
        	Uploading,
        	Uploaded,
        	Online,
            ConnectionFailed,
            DownloadFailed,
            UploadFailed
        }

        private ConnectionStates _connectionState;

        private delegate void VcdReveivedCb(IntPtr p, string svg);
        public delegate void VCDFrameReceivedHandler(String svg);
        public VCDFrameReceivedHandler VCDFrameReceived;

        public ConnectionStates ConnectionState
        {
            get
            {
                return this._connectionState;
            }
        }

		private VcdStream(String path):base(path)
		{
            this._conStateCb = new VcdStream.ConStateCb(this.handleConnectionState);
            this._vcdReveivedCb = new VcdStream.VcdReveivedCb(this.handleVcdReceived);
		}

		/// <summary>
		/// Returns null when config_init produced no context, so callers must check the result
		/// before use.
		/// </summary>
		public static VcdStream CreateVcdStream(String path)
		{
			VcdStream VcdStream = new VcdStream(path);
			if (VcdStream.configp == System.IntPtr.Zero)
			{
				return null;
			}
			return VcdStream;
		}

		~VcdStream()
		{
			this.Disconnect();
		}

		public void Connect(string url,uint line)
		{
			if (this.configp != System.IntPtr.Zero)
			{
				try
				{
                    // Fresh delegates are created and stored in the fields before each connect,
                    // replacing the ones held before.
                    this._vcdReveivedCb = new VcdStream.VcdReveivedCb(this.handleVcdReceived);
                    this._conStateCb = new VcdStream.ConStateCb(this.handleConnectionState);
                    stream_connect(this.configp,url,line,_conStateCb,_vcdReveivedCb);
				}
                catch (Exception e)
                {
                    //Do nothing.
                }
			}
		}

		public void SetDisplayMode(int mode)
		{
			if (this.configp != System.IntPtr.Zero)
			{
				try
				{
					stream_setDisplayMode(this.configp,mode);
				}
                catch (Exception e)
                {
                    //Do nothing.
                }
			}
		}
		/// <summary>
		/// Clears configp before the native call so a second Disconnect, including the one from the
		/// finalizer after an explicit call, skips it; exceptions from the native call are
		/// swallowed.
		/// </summary>
		public void Disconnect()
		{
			if (this.configp != System.IntPtr.Zero)
			{
				IntPtr tCp = this.configp;
				this.configp = IntPtr.Zero;
				try
				{
					stream_disconnect(tCp);
				}
				catch (Exception e)
				{
					//Do nothing.
				}
			}
		}

        /// <summary>
        /// Raises ConnectionStateChanged only when the reported state differs from the stored one,
        /// so repeated reports of the same state are dropped.
        /// </summary>
        private void handleConnectionState(IntPtr p, ConnectionStates state)
        {
            if (this._connectionState != state)
            {
                this._connectionState = state;
                if (this.ConnectionStateChanged != null)
                {
                    this.ConnectionStateChanged(state);
                }
            }
        }

        /// <summary>
        /// Forwards each received SVG frame unchanged; frames are dropped when no handler is
        /// assigned.
        /// </summary>
        private void handleVcdReceived(IntPtr p, String svg)
        {
            if (this.VCDFrameReceived != null)
            {
                this.VCDFrameReceived(svg);
            }
        }
	}
}
