/*
 * Reports the host as macOS. Every other IHostInfo member throws PlatformNotSupportedException,
 * including DeviceDescription, which replaces the sysctl-based version in DarwinHostInfo.
 */
using System;
using System.Runtime.InteropServices;

using WelbeBex.Xplat.Darwin;

namespace WelbeBex.Xplat.macOS
{
	public class macOSHostInfo : DarwinHostInfo, IHostInfo
	{
        /// <summary>
        /// CoreGraphics entry points for the main display's ID and for a display's pixel height and
        /// width.
        /// </summary>
        [DllImport("/System/Library/Frameworks/CoreGraphics.framework/CoreGraphics")]
        static extern uint CGMainDisplayID();

        [DllImport("/System/Library/Frameworks/CoreGraphics.framework/CoreGraphics")]
        static extern UIntPtr CGDisplayPixelsHigh(uint displayID);

        [DllImport("/System/Library/Frameworks/CoreGraphics.framework/CoreGraphics")]
		static extern UIntPtr CGDisplayPixelsWide(uint displayID);

		public override HostOS OperatingSystem { get { return HostOS.macOS; } }
        
        public override string OperatingSystemVersion { get { throw new PlatformNotSupportedException (); } }

		/// <summary>
		/// Overrides the base lookup of hw.machine, so this class never makes the sysctl query.
		/// </summary>
		public override string DeviceDescription { get { throw new PlatformNotSupportedException (); } }

		public override string DeviceIdentifier { get { throw new PlatformNotSupportedException (); } }

		public override float ScreenDensity { get { throw new PlatformNotSupportedException (); } }

		public override float ScreenWidthPoints { get { throw new PlatformNotSupportedException (); } }

		public override float ScreenHeightPoints { get { throw new PlatformNotSupportedException (); } }

		public override int ScreenWidthPixels { get { throw new PlatformNotSupportedException (); } }

		public override int ScreenHeightPixels { get { throw new PlatformNotSupportedException (); } }
	}
}
