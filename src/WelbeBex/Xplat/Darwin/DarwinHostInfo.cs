using System;
using System.Runtime.InteropServices;

namespace WelbeBex.Xplat.Darwin
{
	/// <summary>
	/// Shared base for Apple hosts; reads kernel values through sysctlbyname.
	/// </summary>
	public abstract class DarwinHostInfo : IHostInfo
	{
		#region P/Invoke

		[DllImport("/usr/lib/libSystem.dylib", EntryPoint = "sysctlbyname")]
		static extern int sysctlbyname([MarshalAs (UnmanagedType.LPStr)] string property, IntPtr output, IntPtr oldLen, IntPtr newp, uint newlen);

		#endregion

        public abstract HostOS OperatingSystem { get; }
        
		public abstract string OperatingSystemVersion { get; }
		
		public virtual string DeviceDescription { get { return GetSystemProperty ("hw.machine"); } }

		/// <summary>
		/// Reads a string sysctl in two calls: the first asks only for its size, the second fills a
		/// buffer of that size.
		/// </summary>
		protected string GetSystemProperty (string property)
		{
			// Start by allocating a buffer one size_t in size, that way the kernel can tell us how big of a buffer we actually need.
			var length = Marshal.AllocHGlobal (IntPtr.Size); 
			// With a null output buffer the kernel writes the needed byte count into length.
			sysctlbyname (property, IntPtr.Zero, length, IntPtr.Zero, 0);

			// Now the buffer is allocated we can get the value
			var valueLength = Marshal.ReadIntPtr (length);
			var value = Marshal.AllocHGlobal (valueLength);
			// The buffer holds a null-terminated ANSI string, read back by PtrToStringAnsi.
			sysctlbyname (property, value, length, IntPtr.Zero, 0);

			var result = Marshal.PtrToStringAnsi (value);
			Marshal.FreeHGlobal (value);
			Marshal.FreeHGlobal (length);
			return result;
		}

		public abstract string DeviceIdentifier { get; }

		public abstract float ScreenDensity { get; }

        public abstract float ScreenWidthPoints { get; }

        public abstract float ScreenHeightPoints { get; }

        public abstract int ScreenWidthPixels { get; }

        public abstract int ScreenHeightPixels { get; }
	}
}
