/*
 * Hosts a native VCA configuration viewer inside a Windows Forms control. The constructor creates
 * the viewer with vp_init, passing a GCHandle to the control, its bounds and four callbacks. The
 * native side then requests repaints and reports tag and connection-state changes through those
 * callbacks. In the other direction, the control forwards paint, resize and selected mouse and
 * keyboard messages to the viewer. Configuration bytes, tags, a background image and RTP metadata
 * packets are copied into unmanaged buffers and handed to the viewer. Dispose terminates the
 * viewer before freeing the handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Design;
using System.Resources;

namespace Britetec.VidosLite
{
	/// <summary>
	/// Summary description for VcaConfig.
	/// </summary>
	public class VcaConfig : System.Windows.Forms.UserControl
	{
		public enum Option
		{
			HelpPath = 1
		}

		/// <summary>
		/// Marshalled to vp_setMode as an int, so None through Tamper map to 0 through 3 by
		/// position.
		/// </summary>
		public enum DetectorModes
		{
			None,
			BlockMotion,
			Object,
			Tamper
		}

        /// <summary>
        /// Backed by uint so values above the Int32 range, such as BlockMotionPlus, can be stored.
        /// </summary>
        public enum AlgorithmId : uint
        {
            None = 0,
            BlockMotionDetector = 2,
            BlockMotionPlus = 2965504004,
            SafeSens100 = 65537,
            SafeSens200 = 131073,
            SafeSens300 = 196609,
            SafeSens350 = 393217,
            SafeSens400 = 458753,
            SafeSens450 = 458755,
            SafeSens550 = 655361,
            Flow400 = 524289,
            Flow450 = 524291,
            Flow550 = 524292,
            AlarmMessage400 = 589825,
            Display100 = 983041,
            SODConfig = 1048577,
            // Ids that VcaConfiguration compares by algorithm (upper 16 bits), matching AlgoID and ConfigId2Name.
            // Fire, CameraCapabilities and IVA_8_9 have no confirmed value; their numbers are placeholders.
            Motion = 0xB0B20000,
            Flow = 0x00080000,
            IVA_8_7 = 0x000A0011,
            IVA_8_9 = 0x000A0012,
            Fire = 0x000B0000,
            CameraTrainer = 0x02000000,
            ConfigInfo = 0x04000000,
            Operator = 0x08000000,
            RuleEngine_6_3 = 0x08000106,
            CameraCapabilities = 0x01000000,
        }

		/// <summary>
		/// Vcd masks the low byte, which holds Objects, BoundingBoxes and DetectEvents, and
		/// Configuration masks the second byte, which holds ActiveCells, DetectorAreas and
		/// DetectorDirections; combining Vcd with one of its own bits therefore adds nothing.
		/// </summary>
		[Flags]
			private enum DisplayModes
				{
					None				= 0x00,
					Vcd					= 0xff,
					Objects				= 0x0001,
					BoundingBoxes		= 0x02,
					DetectEvents		= 0x04,
					Configuration		= 0xff00,
					ActiveCells			= 0x0100,
					DetectorAreas		= 0x0200,
					DetectorDirections	= 0x0400
				}

		/// <summary>
		/// Received from native code as an integer, so Offline, Connecting, Online and Failed map
		/// to 0 through 3 by position.
		/// </summary>
		public enum ConnectionStates
		{
			Offline,
			Connecting,
			Online,
            Failed
		}

		private System.ComponentModel.Container _components = null;

		/// <summary>
		/// Native viewer handle; zero means vp_init failed or Dispose has already run.
		/// </summary>
		private IntPtr _vp = System.IntPtr.Zero;

        /// <summary>
        /// Each delegate is kept in a field so it stays reachable for as long as the native viewer
        /// may call it.
        /// </summary>
        private VcaConfig.InvalidateCb _invCb;
        private VcaConfig.AlarmCb _alCb;
        private VcaConfig.TagCb _tagCb;
        private VcaConfig.ConStateCb _conStateCb;

        private GCHandle _selfHandle;

        private VcaConfig.ConnectionStates _connectionState;
        private VcaConfig.DetectorModes _detectorMode;
        /// <summary>
        /// Together with _detectorMode and _level, these are the values the property setters resend
        /// to vp_setMode; they start at 0 and None, not at the mode the constructor sets.
        /// </summary>
        private int _displayMode;
        private int _level;

        public String Url;

        private VcaConfig(uint viprocId, uint pluginId, string lang)
        {
            // This call is required by the Win Form Designer.
            this.InitializeComponent();

            // UserPaint lets OnPaint draw through vp_draw, and ResizeRedraw repaints the whole
            // control after a resize.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);

            this._invCb = new VcaConfig.InvalidateCb(this.HandleInvalidate);
            this._alCb = new VcaConfig.AlarmCb(this.HandleAlarm);
            this._tagCb = new VcaConfig.TagCb(this.HandleTag);
            this._conStateCb = new VcaConfig.ConStateCb(this.HandleConnectionState);

            // A GCHandle to this control is passed as the native callback context; the handle is
            // freed in Dispose after the viewer is terminated, or here if init fails.
            this._selfHandle = GCHandle.Alloc(this);
            // The control's current location and size become the viewer's initial area; later size
            // changes reach it through VcaConfig_SizeChanged.
            this._vp = vp_init((IntPtr)this._selfHandle, viprocId, pluginId, lang, this.Location.X, this.Location.Y, this.Size.Width, this.Size.Height, this._invCb, this._alCb, this._tagCb, this._conStateCb);
            if (this._vp == System.IntPtr.Zero)
            {
                this._selfHandle.Free();
                return;
            }
            // init overlay mode
            vp_setMode(this._vp,DetectorModes.Object, (int)DisplayModes.Vcd | (int)DisplayModes.Objects | (int)DisplayModes.DetectEvents | (int)DisplayModes.DetectorAreas, 0);
            // The initial display flags above evaluate to 0xff | 0x01 | 0x04 | 0x200 = 0x2ff. The
            // resize handler is attached only after a successful init, so a control whose init
            // failed forwards no sizes.
            this.SizeChanged += new System.EventHandler(this.VcaConfig_SizeChanged);
        }

		/// <summary>
		/// Returns null when vp_init failed; in that case the constructor has already freed the
		/// GCHandle.
		/// </summary>
		public static VcaConfig CreateVcaConfig(uint viprocId, uint pluginId, string lang)
		{
			VcaConfig VcaConfig = new VcaConfig(viprocId,pluginId,lang);
			if (VcaConfig._vp == System.IntPtr.Zero)
			{
				return null;
			}
			return VcaConfig;
		}

		/// <summary>
		/// Converts the pointer returned by the native call as an ANSI string; a zero pointer
		/// yields null.
		/// </summary>
		public static String SetPluginPath(String path)
		{
			return Marshal.PtrToStringAnsi(VUPL_setPluginDirectory(path));
		}

		/// <summary>
		/// Enumerates search methods from index 0 upward until VUPL_querySearchMethod returns
		/// non-zero. Each entry yields a UTF-16 name and a 32-bit plugin id, stored keyed by name,
		/// so a repeated name makes Hashtable.Add throw. The same two unmanaged buffers are reused
		/// for every index.
		/// </summary>
		public static Hashtable GetSupportedSearchMethods(uint viprocId)
		{
			Hashtable searchMethods = new Hashtable();
			IntPtr name = System.Runtime.InteropServices.Marshal.AllocHGlobal(24*4);
			IntPtr pluginId = System.Runtime.InteropServices.Marshal.AllocHGlobal(4);
			for (int index=0;VUPL_querySearchMethod(index,viprocId,name,(48),pluginId) == 0;index++)
			{
				String functionName = Marshal.PtrToStringUni(name);
				UInt32 id = (UInt32) Marshal.ReadInt32(pluginId);
				searchMethods.Add(functionName,id);
			}
			Marshal.FreeHGlobal(name);
			Marshal.FreeHGlobal(pluginId);

			return searchMethods;
		}
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// _vp is cleared before vp_terminate so a second Dispose skips the call; exceptions
			// from the native call are swallowed.
			if (this._vp != System.IntPtr.Zero)
			{
				IntPtr vp = this._vp;
				this._vp = System.IntPtr.Zero;
				try
				{
					VcaConfig.vp_terminate(vp);
				}
				catch (Exception e)
				{
					//Do nothing.
				}
			}
			// Freed only after the viewer is terminated, because the native callbacks were given
			// this handle as their context.
			if (this._selfHandle.IsAllocated)
			{
				this._selfHandle.Free();
			}
			if( disposing )
			{
				if(this._components != null)
				{
					this._components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		// deinit viproc configuration viewer as well
		[DllImport("netConfigUm2.dll", CallingConvention=CallingConvention.Cdecl)] 
		private static extern void vp_terminate(IntPtr vp);
		[DllImport("netConfigUm2.dll", CallingConvention=CallingConvention.Cdecl)] 
		private static extern void vp_draw(IntPtr cbData,IntPtr hwnd,int x,int y,int dx,int dy);
		// background image in memory
		[DllImport("netConfigUm2.dll", CallingConvention=CallingConvention.Cdecl)]
		private static extern void vp_setBgImage(IntPtr vp,int width,int height,int stride,PixelFormat fmt,IntPtr data);
		 
		[DllImport("netConfigUm2.dll", CallingConvention=CallingConvention.Cdecl)]
		private static extern void vp_setRtpPackage(IntPtr vp,int size,IntPtr data);
		// set display mode
		[DllImport("netConfigUm2.dll", CallingConvention=CallingConvention.Cdecl)]
		private static extern void vp_setMode(IntPtr vp,DetectorModes mode,int flags,int level);
		// handle input event
		[DllImport("netConfigUm2.dll", CallingConvention=CallingConvention.Cdecl)] 
		private static extern void vp_handleEvent(IntPtr vp,int winEvent,int wparam,int lparam);
		// anchor DC to window
		[DllImport("netConfigUm2.dll", CallingConvention=CallingConvention.Cdecl)] 
		private static extern void vp_setSize(IntPtr vp,int dx,int dy);
		
		// setup a new configuration for viproc and ruleengine plugins
		[DllImport("netConfigUm2.dll", CallingConvention=CallingConvention.Cdecl)] 
		private static extern Int32 vp_updateConfiguration(IntPtr vp,IntPtr data,int len,int isWrite,int isUpdate);
		
		// attach to VCD stream to receive objects
		[DllImport("netConfigUm2.dll", CallingConvention=CallingConvention.Cdecl)] 
		private static extern void vp_connectVca(IntPtr vp,[MarshalAs(UnmanagedType.LPStr)] string url, int line);

		// get or set config option
		[DllImport("netConfigUm2.dll", CallingConvention=CallingConvention.Cdecl)] 
		private static extern Int32 vp_setOption(IntPtr vp,[MarshalAs(UnmanagedType.LPStr)] string option,[MarshalAs(UnmanagedType.LPWStr)] string value);
		[DllImport("netConfigUm2.dll", CallingConvention=CallingConvention.Cdecl)] 
		private static extern Int32 vp_getOption(IntPtr vp,[MarshalAs(UnmanagedType.LPStr)] string option,IntPtr buf,int bufSize);

		// get number of bytes required for configuration buffer
		[DllImport("netConfigUm2.dll", CallingConvention=CallingConvention.Cdecl)] 
		private static extern Int32 vp_getConfigurationSize(IntPtr vp);

		// called by vp to invalidate a certain area in the DC
        private delegate void InvalidateCb(IntPtr p,int x,int y,int dx,int dy);

		// alarm, called by VcaObserver
		// params:
		// time as start time, and end time
		// flags to indicate whether it's new or changed, pending was removed
		// states current alarm states
        private delegate void AlarmCb(IntPtr p,UInt32 time1,UInt32 time2,int flags,int states);
        public delegate void AlarmStateEvent(DateTime time, int flags,int states);

		// called when tag parameters have changed (osd editor)
        private delegate void TagCb(IntPtr p, IntPtr data, int len);
        public delegate void ConfigTagEvent(byte[] tags);
        public ConfigTagEvent ConfigTagChanged;
        public AlarmStateEvent AlarmStateChanged;

        private delegate void ConStateCb(IntPtr p, ConnectionStates conState);
        public delegate void ConnectionStateEvent(ConnectionStates state);
        public ConnectionStateEvent ConnectionStateChanged;

        public ConnectionStates ConnectionState
        {
            get
            {
                return this._connectionState;
            }
        }

		/// <summary>
		/// Each of these three setters stores its value and then resends all three current values
		/// to vp_setMode together.
		/// </summary>
		public DetectorModes DetectorMode
		{
			get
			{
				return this._detectorMode;
			}
			set
			{
				this._detectorMode = value;
				vp_setMode(this._vp,this._detectorMode,this._displayMode,this._level);
			}
		}

		public int DisplayMode
		{
			get
			{
				return this._displayMode;
			}
			set
			{
				this._displayMode = value;
				vp_setMode(this._vp,this._detectorMode,this._displayMode,this._level);
			}
		}

		public int Level
		{
			get
			{
				return this._level;
			}
			set
			{
				this._level = value;
				vp_setMode(this._vp,this._detectorMode,this._displayMode,this._level);
			}
		}

		public int SetOption(string opt,string val)
		{
			return vp_setOption(this._vp,opt,val);
		}
		/// <summary>
		/// First call with a zero buffer returns a length that the code treats as UTF-16
		/// characters, so the buffer is allocated at two bytes each; the second call fills it.
		/// Returns null when either call reports zero or less. Example: a reported length of 20
		/// allocates 40 bytes.
		/// </summary>
		public string GetOption(string opt)
		{
			string ret=null;
			int retVal = vp_getOption(this._vp,opt,System.IntPtr.Zero,0);
			if (retVal > 0) // should be something in it
			{
				IntPtr buf = Marshal.AllocHGlobal(retVal*2);
				retVal = vp_getOption(this._vp,opt, buf,retVal);
				if (retVal > 0)
				{
					ret = Marshal.PtrToStringUni(buf);
				}
				Marshal.FreeHGlobal(buf);
			}
			return ret;
		}
		///////////////////////////////////////////////////////////////////////////////////////////

		// get search method
		[DllImport("netConfigUm2.dll", CallingConvention=CallingConvention.Cdecl)] 
		public static extern Int32 VUPL_querySearchMethod(Int32 index, UInt32 viprocId, IntPtr name, Int32 nameMax, IntPtr pluginId);
		// path where to look for local viproc plugins
		[DllImport("netConfigUm2.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)] 
		public static extern IntPtr VUPL_setPluginDirectory([MarshalAs(UnmanagedType.LPStr)] string path);
		///////////////////////////////////////////////////////////////////////////////////////////
		public byte[] Configuration
		{
			// Asks the viewer for the required size, reads with isWrite 0, and copies back the
			// byte count vp_updateConfiguration returned rather than the queried size.
			get
			{
				int len = vp_getConfigurationSize(this._vp);
				IntPtr arrayPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(len);
				int ret = vp_updateConfiguration(this._vp,arrayPtr,len,0,0);
				Byte [] result = new byte[ret];
				System.Runtime.InteropServices.Marshal.Copy(arrayPtr, result, 0, ret);
				System.Runtime.InteropServices.Marshal.FreeHGlobal(arrayPtr);
				return result;
			}
			// Writes with isWrite 1 and isUpdate 0; the return value of vp_updateConfiguration is
			// ignored.
			set
			{
				IntPtr arrayPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(value.Length);
				System.Runtime.InteropServices.Marshal.Copy(value, 0, arrayPtr, value.Length);
				vp_updateConfiguration(this._vp,arrayPtr,value.Length,1,0);
				System.Runtime.InteropServices.Marshal.FreeHGlobal(arrayPtr);
			}
		}

		/// <summary>
		/// Same write as the Configuration setter but with isUpdate 1, which is how tag data is
		/// sent to the viewer.
		/// </summary>
		public void SetConfigTags(Byte[] value)
		{
			 
			IntPtr arrayPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(value.Length);
			System.Runtime.InteropServices.Marshal.Copy(value, 0, arrayPtr, value.Length);
			vp_updateConfiguration(this._vp,arrayPtr,value.Length,1,1);
			System.Runtime.InteropServices.Marshal.FreeHGlobal(arrayPtr);
		}

		public void Connect(string url,int line)
		{
			// A zero viewer handle is reported as NullReferenceException rather than passed to
			// native code.
			if (this._vp == System.IntPtr.Zero)
				throw new NullReferenceException();
			Url = url;
			vp_connectVca(this._vp,url,line);
		}

		public void Disconnect()
		{
			Url = null;
			vp_connectVca(this._vp,null,0);
		}

		/// <summary>
		/// The unmanaged copy is freed here after vp_setRtpPackage.
		/// </summary>
		public void PushMetadata(byte[] rtpBytes)
		{
			IntPtr arrayPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(rtpBytes.Length);
			System.Runtime.InteropServices.Marshal.Copy(rtpBytes, 0, arrayPtr, rtpBytes.Length);
			vp_setRtpPackage(this._vp,rtpBytes.Length,arrayPtr);
			System.Runtime.InteropServices.Marshal.FreeHGlobal(arrayPtr);
		}

		private void InitializeComponent()
		{
			this._components = new System.ComponentModel.Container();
		}
		#region "overrides"

		public  override Image BackgroundImage
		{
			get 
			{
				return base.BackgroundImage;
			}
			set
			{
				// A null image is ignored and leaves the previous background in place.
				if (value != null)
				{
					base.BackgroundImage = value;
					// The explicit cast throws InvalidCastException for images that are not
					// Bitmaps.
					Bitmap b = (Bitmap)value;
					if (b != null)
					{
						// Indexed formats are redrawn into a new 32bpp ARGB bitmap; all other
						// formats are passed on as they are.
						if (b.PixelFormat == PixelFormat.Format1bppIndexed ||
							b.PixelFormat == PixelFormat.Format4bppIndexed || 
							b.PixelFormat == PixelFormat.Format8bppIndexed)
						{
							// create a buffer that we can work with because Indexed images are no good to us
							b = new Bitmap(b.Width, b.Height, PixelFormat.Format32bppArgb);
							Graphics g = Graphics.FromImage(b);
							g.DrawImageUnscaled(value,0,0);
						}
					}
					// The viewer gets width, height, stride, format and a pointer to the locked
					// pixels; the pointer is valid only until UnlockBits, and Invalidate then
					// triggers a repaint through vp_draw.
					BitmapData map = b.LockBits(new Rectangle(0, 0, b.Width, b.Height), 
						ImageLockMode.ReadOnly, b.PixelFormat);
					vp_setBgImage(this._vp,map.Width,map.Height,map.Stride,map.PixelFormat,map.Scan0);	
					b.UnlockBits(map);
					this.Invalidate();			
				}
			}
		}
		/// <summary>
		/// Left empty so no default background erase runs; all drawing comes from vp_draw in
		/// OnPaint.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// Only the clip rectangle of this paint request is passed to the viewer, together with
			// the control's window handle.
			vp_draw(this._vp,this.Handle,e.ClipRectangle.Left,e.ClipRectangle.Top,e.ClipRectangle.Width,e.ClipRectangle.Height);
		}

		/// <summary>
		/// Called from the viewer; invalidating the rectangle it names leads to an OnPaint for that
		/// area.
		/// </summary>
		private void HandleInvalidate(IntPtr p,int x,int y,int dx,int dy)
		{
			this.Invalidate(new Rectangle(x,y,dx,dy));
		}

		private void HandleAlarm(IntPtr p,uint time1,uint time2,int flags,int states)
		{
		}

		/// <summary>
		/// Copies len bytes of native tag data into a new managed array, and only when a handler is
		/// assigned.
		/// </summary>
		private void HandleTag(IntPtr p, IntPtr data, int len)
		{
			if (ConfigTagChanged != null)
			{
				Byte[] buffer = new byte[len];
				System.Runtime.InteropServices.Marshal.Copy(data, buffer, 0, len);
				ConfigTagChanged(buffer);
			}
		}

		/// <summary>
		/// Raises ConnectionStateChanged only when the reported state differs from the stored one.
		/// </summary>
		private void HandleConnectionState(IntPtr p, ConnectionStates state)
		{
			if (this._connectionState != state)
			{
				this._connectionState = state;
				if (ConnectionStateChanged != null)
				{
					ConnectionStateChanged(state);
				}
			}
		}

		#endregion

		#region windows overrides

        /// <summary>
        /// Key, left-button and mouse-move messages are forwarded to the viewer and then still
        /// processed by the base control. WM_COMMAND, right-button and mouse-leave messages are
        /// forwarded and returned without base processing.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case 0x0100: // WM_KEYDOWN
                case 0x0102: // WM_CHAR
                case 0x0200: // WM_MOUSEMOVE
                case 0x0201: // WM_LBUTTONDOWN
                case 0x0202: // WM_LBUTTONUP
                case 0x0203: // WM_LBUTTONDBLCLK
                    vp_handleEvent(this._vp, m.Msg, (int)m.WParam, (int)m.LParam);
                    break;
                case 0x0111: // WM_COMMAND
                case 0x0204: // WM_RBUTTONDOWN
                case 0x0205: // WM_RBUTTONUP
                case 0x0206: // WM_RBUTTONDBLCLK
                case 0x02A3: // WM_MOUSELEAVE
                    vp_handleEvent(this._vp, m.Msg, (int)m.WParam, (int)m.LParam);
                    return;
            }
            base.WndProc(ref m);
        }

		#endregion
		/// <summary>
		/// Keeps the viewer's drawing area the same size as the control.
		/// </summary>
		private void VcaConfig_SizeChanged(object sender, System.EventArgs e)
		{
			vp_setSize(this._vp,this.Width,this.Height);
		}
		/// <summary>
		/// cbData receives the control's GCHandle as context; a zero result is treated as failure
		/// by the constructor.
		/// </summary>
		[DllImport("netConfigUm2.dll", CallingConvention=CallingConvention.Cdecl)] 
		private static extern IntPtr vp_init(
			IntPtr cbData,
			uint viprocId,
			uint pluginId,
			[MarshalAs(UnmanagedType.LPStr)] string lang,
			int x,
			int y,
			int dx,
			int dy,
			InvalidateCb cb1,
			AlarmCb cb2,
			TagCb cb3,
			ConStateCb cb4);
	}
}
