using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Collections;
namespace Ixdalin
{
	/// <summary>
	/// Summary description for VcaConfiguration.
	/// This class provides the functionality to get the current configuratuion
	/// and to setup a new configuration of the viproc plugin and rule engine.
	/// if a configuration is loaded from media the plugin path should be set first.
	/// The configuration uses the current version of the algorithm that has been configured
	/// in the local history.
	/// The changed signal will be emitted when the configuration was changed via the SetConfiguration
	/// call
	/// </summary>
	public class VCAConfiguration
	{
		public enum VcaConfigType
		{
				VcaConfig_Complete = 0,
				VcaConfig_Viproc  = 1,
				VcaConfig_Ruleengine  = 2,
				VcaConfig_PluginPath = 5
		};


		/// <summary>
		/// Size of the unmanaged buffer used by QueryXML, 0x10000 bytes (65536); the native call is
		/// told 65535, one byte below the allocation.
		/// </summary>
		private const int Bufsize = 0x10000;

		[DllImport("netConfigUm2.dll", CallingConvention=CallingConvention.Cdecl)] 
		public static extern Int32 VUPL_queryTaskName(Int32 index, IntPtr rulePtr, Int32 ruleLength,IntPtr name, Int32 nameMax);

		/// <summary>
		/// Sequential layout with Unicode strings must match the native record filled by
		/// VUPL_queryTaskInfo; reordering or retyping a field shifts every later field.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public class TaskInfo
		{
			public bool enabled;
			public uint type;
			public uint id;
			public uint version;
			/// <summary>
			/// Fixed inline field of 32 UTF-16 characters; longer names are cut and the native side
			/// sees a fixed 64-byte slot.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public String Name;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public String TypeName;
		}

		/// <summary>
		/// Field order, including the private bytes and angles, is part of the native layout, so
		/// private fields must stay even though no shown code reads them.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public class FieldInfo
		{
			public ushort Id;
			public uint DebounceTime;
			private byte _insideMode;
			private byte _areaMode;
			private byte _numberOfVertices;
			/// <summary>
			/// Always 16 entries when marshalled; AddPoint caps the vertex count to match.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
			public System.UInt16[] VertexX;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
			public System.UInt16[] VertexY;
			private uint _panAngle;
			private uint _tiltAngle;
			private uint _zoomFaktor;

			public byte NumberOfVertices
			{
				get
				{
					return _numberOfVertices;
				}
			}
			/// <summary>
			/// Both arrays are allocated to 16 here because ByValArray marshalling expects exactly
			/// SizeConst elements.
			/// </summary>
			public FieldInfo(System.UInt16 id)
			{
				this.Id = id;
				this.VertexX = new ushort[16];
				this.VertexY = new ushort[16];
			}
			/// <summary>
			/// Only the count is reset; old coordinates stay in the arrays and are overwritten by
			/// later AddPoint calls.
			/// </summary>
			public void ClearPoints()
			{
				this._numberOfVertices = 0;
			}
			/// <summary>
			/// Returns false and leaves the field unchanged once 16 vertices are stored.
			/// </summary>
			public bool AddPoint(System.UInt16 x, System.UInt16 y)
			{
				if (NumberOfVertices < 16)
				{
					VertexX[NumberOfVertices] = x;
					VertexY[NumberOfVertices] = y;
					_numberOfVertices++;
					return true;
				}
				return false;
			}
		}

		[DllImport("netConfigUm2.dll", CallingConvention=CallingConvention.Cdecl)] 
		public static extern Int32 VUPL_queryTaskInfo(Int32 index, IntPtr rulePtr, Int32 ruleLength, [In] [Out] TaskInfo name);

		/// <summary>
		/// Keys 21 to 31 are fixed alarm names; keys 0 to 15 come from the rule buffer. Task index
		/// 1 is stored under key 0, so index 16 lands on key 15 and never collides with the fixed
		/// keys.
		/// </summary>
		public static Hashtable GetSupportedAlarmNames(byte[] vcdOperatorParam)
		{
			Hashtable alarmNames = new Hashtable();

			alarmNames.Add(21,"Smoke detected");
			alarmNames.Add(22,"Flame detected");
            alarmNames.Add(23, "Invalid configuration");
            alarmNames.Add(24, "Reference image check failed");
            alarmNames.Add(25, "Signal loss");
            alarmNames.Add(26, "Image too blurry");
            alarmNames.Add(27, "Signal too noisy");
            alarmNames.Add(28, "Signal too dark");
            alarmNames.Add(29, "Signal too bright");
            alarmNames.Add(30, "Global change");
            alarmNames.Add(31, "Motion");

			// Buffers of 8 bytes or fewer are treated as holding no rules, and only the fixed
			// names are returned.
			if (vcdOperatorParam.Length > 8)
			{
				// 64 bytes hold 32 UTF-16 characters, matching the nameMax of 32 passed below.
				System.IntPtr buf = Marshal.AllocHGlobal(64);
				System.IntPtr ruleBuffer = Marshal.AllocHGlobal(vcdOperatorParam.Length);
				Marshal.Copy(vcdOperatorParam,0,ruleBuffer,vcdOperatorParam.Length);
				// Task indexes run from 1 to 16; a nonzero result skips that index and the loop
				// keeps going.
				for (int index=1;index<17;index++)
				{
					if (VUPL_queryTaskName(index,ruleBuffer,vcdOperatorParam.Length,buf,32) == 0)
					{
						String name = Marshal.PtrToStringUni(buf);
						alarmNames.Add(index-1,name);
					}
				}
				Marshal.FreeHGlobal(buf);
				Marshal.FreeHGlobal(ruleBuffer);
			}
			return alarmNames;
		}



		/// <summary>
		/// Unlike GetSupportedAlarmNames, keys here are the task index itself, 1 to 16, and each
		/// value is a fresh TaskInfo filled by the native call.
		/// </summary>
		public static Hashtable GetTaskInfo(byte[] vcdOperatorParam)
		{
			Hashtable taskInfos = new Hashtable();

			if (vcdOperatorParam.Length > 8)
			{
				System.IntPtr ruleBuffer = Marshal.AllocHGlobal(vcdOperatorParam.Length);
				Marshal.Copy(vcdOperatorParam,0,ruleBuffer,vcdOperatorParam.Length);
				for (int index=1;index<17;index++)
				{
					TaskInfo taskInfo = new TaskInfo();
					if (VUPL_queryTaskInfo(index,ruleBuffer,vcdOperatorParam.Length,taskInfo) == 0)
					{
						taskInfos.Add(index,taskInfo);
					}
				}
                Marshal.FreeHGlobal(ruleBuffer);
            }

			return taskInfos;
		}
		[DllImport("kernel32.dll", EntryPoint="RtlZeroMemory")]
		private static extern void RtlZeroMemory(IntPtr dst, int length);

		// create VCA main context
		// path where to look for local resource and settings
		[DllImport("netConfigUm2.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)] 
		public static extern IntPtr config_init([MarshalAs(UnmanagedType.LPStr)] string path);

		// destroy VCA main context
		[DllImport("netConfigUm2.dll", CallingConvention=CallingConvention.Cdecl)] 
		private static extern void config_destroy(IntPtr configp);

		// setup a new configuration for viproc and ruleengine plugins
		// type (VcaConfig_Viproc or VcaConfig_Ruleengine)
		[DllImport("netConfigUm2.dll", CallingConvention=CallingConvention.Cdecl)] 
		private static extern bool config_set(IntPtr configp, IntPtr data, int len, VcaConfigType type,int profile);

		// get current plugin configuration as raw byte array
		// type (VcaConfig_Viproc or VcaConfig_Ruleengine)
		[DllImport("netConfigUm2.dll", CallingConvention=CallingConvention.Cdecl)]
		private static extern int config_get(IntPtr configp, IntPtr data, int len, VcaConfigType type,int profile);

		// query xml tree, query will be used by XPathNavigator to query xml properties
		// type ("Viproc" or "Ruleengine")
		[DllImport("netConfigUm2.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)] 
		private static extern Int32 config_queryXML(IntPtr configp, [MarshalAs(UnmanagedType.LPStr)] String xpath, IntPtr buffer, int buflen);

		// called after the configuration has been changedwith SetConfiguration.
		// Signal can be used to update UI elements or unlock
		// update states
		public delegate void ChangedHandler(object sender);

		/// <summary>
		/// The changed signal will be emitted when the configuration was changed via the SetConfiguration
		/// call
		/// </summary>
		public event ChangedHandler Changed;

		/// <summary>
		/// called after the configuration has been changedwith SetConfiguration.
		/// Signal can be used to update UI elements or unlock
		/// update states
		/// </summary>
		public void PropagateChanges()
		{
			// Changed fires at most once per pending change; the flag is cleared even when nobody
			// is subscribed.
			if (_isChanged)
			{
				if (Changed != null)
					Changed(this);
				_isChanged = false;
			}
		}

		/// <summary>
		/// configp stays zero when config_init fails; callers must go through the factory, which
		/// turns that into null.
		/// </summary>
		protected VCAConfiguration(String path)
		{
			this._isChanged = false;
			this.configp = VCAConfiguration.config_init(path); 
		}
		protected IntPtr configp = System.IntPtr.Zero;


		private bool _isChanged;
		/// <summary>
		/// creates and initialise viproc plugin configuration object
		/// </summary>
		/// <param name="path">path to viproc plugins</param>
		/// <returns> the VcaConfiguration of null on error</returns>
		public static VCAConfiguration CreateVcaConfiguration(String path)
		{
			VCAConfiguration theNewVCAConfiguration = new VCAConfiguration(path);
			if (theNewVCAConfiguration.configp == System.IntPtr.Zero)
			{
				return null;
			}
			return theNewVCAConfiguration;
		}
		/// <summary>
		/// Clearing configp before config_destroy keeps a second call from freeing the same handle.
		/// </summary>
		~VCAConfiguration()
		{
			if (this.configp != System.IntPtr.Zero)
			{
				IntPtr cp = this.configp;
				this.configp = IntPtr.Zero;
				try
				{
					config_destroy(cp);
				}
				catch (Exception e)
				{
					Debug.WriteLine("destroy VcaConfiguration2 :" + e.Message);
				}
			}
		}
		//
		// set configuration path
		public bool SetPluginPath(String path)
		{
			// StringToHGlobalAuto writes UTF-16 on Windows, yet the length passed is the character
			// count, not the byte count.
			IntPtr arrayPtr = System.Runtime.InteropServices.Marshal.StringToHGlobalAuto(path);
			bool ret=config_set(this.configp,arrayPtr,path.Length,VcaConfigType.VcaConfig_PluginPath,0);
			System.Runtime.InteropServices.Marshal.FreeHGlobal(arrayPtr);
			return ret;
		}
		//
		// get configuration
		public String GetPluginPath()
		{
			// Zeroing the 1024-byte buffer keeps the decoded string from picking up leftover
			// memory.
			IntPtr arrayPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(1024);
			RtlZeroMemory(arrayPtr,1024);
			int ret=config_get(this.configp,arrayPtr,1024,VcaConfigType.VcaConfig_PluginPath,0);
			// The returned count is used as a character count for PtrToStringAuto.
			String result = System.Runtime.InteropServices.Marshal.PtrToStringAuto(arrayPtr,ret);
			System.Runtime.InteropServices.Marshal.FreeHGlobal(arrayPtr);
			return result;
		}

        /// <summary>
        /// Copies the raw UTF-16 code units, 2 bytes per char, with no terminator; the zeroed
        /// buffer supplies one when the data is shorter than the buffer.
        /// </summary>
        private static byte[] StringToByteArray(string str)
        {
            byte[] bytes = new byte[str.Length * 2];
            Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
            return bytes;
        }

		public String QueryXML(String type, String xpath, String xml)
		{
			// The native query expects the section name and the XPath joined by a single space,
			// for example "Viproc /path".
			xpath = type + " " + xpath;
			IntPtr arrayPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(VCAConfiguration.Bufsize);
			RtlZeroMemory(arrayPtr, VCAConfiguration.Bufsize);
			int ret;
			// An empty xml string sends only the zeroed buffer; the same buffer also receives the
			// reply.
			if (xml != "")
			{
				byte[] buffer = StringToByteArray(xml);
				System.Runtime.InteropServices.Marshal.Copy(buffer, 0, arrayPtr, Math.Min(buffer.Length, VCAConfiguration.Bufsize - 2));
			}
			ret = config_queryXML(configp,xpath, arrayPtr, 65535);
			String result = null;
			// A result of 0 or less returns null, not an empty string.
			if (ret > 0)
			{
				result = System.Runtime.InteropServices.Marshal.PtrToStringUni(arrayPtr);
			}	
			System.Runtime.InteropServices.Marshal.FreeHGlobal(arrayPtr);
			return result;
		}

		////
		// set vca configuration
		// the value is a complete vca xml configuration buffer
		// that should be afunction of vcaOperatorParam from the
		// bufm4sd.canny structure
		public bool SetConfiguration(Byte[] value,VcaConfigType type,int profile)
		{
			// Inputs shorter than 8 bytes are rejected without calling the native side.
			if (value.Length>=8)
			{
				IntPtr arrayPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(value.Length);
				RtlZeroMemory(arrayPtr,value.Length);
				System.Runtime.InteropServices.Marshal.Copy(value, 0, arrayPtr, value.Length);
				bool ret = VCAConfiguration.config_set(this.configp,arrayPtr,value.Length,type,profile);
				System.Runtime.InteropServices.Marshal.FreeHGlobal(arrayPtr);
				return ret;
			}
			return false;
		}

        ////
        // get vca configuration
        //
        public Byte[] GetConfiguration(VcaConfigType type, int profile)
        {
            // 6152 bytes is the most this call can return; the returned length sizes the managed
            // copy, so a negative result would throw when the array is created.
            IntPtr arrayPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(6152);
            RtlZeroMemory(arrayPtr, 6152);
            //
            // query config
            int len = VCAConfiguration.config_get(this.configp, arrayPtr, 6152, type, profile);
            //
            // copy to managed buffer;
            Byte[] result = new Byte[len];
            System.Runtime.InteropServices.Marshal.Copy(arrayPtr, result, 0, len);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(arrayPtr);
            return result;
        }

	}
}
