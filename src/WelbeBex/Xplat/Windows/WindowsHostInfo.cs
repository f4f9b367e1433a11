using System;
using Microsoft.Win32;

namespace WelbeBex.Xplat.Windows
{
	/// <summary>
	/// Windows host facts, read from the registry and the primary screen.
	/// </summary>
	public class WindowsHostInfo : IHostInfo
	{
		public HostOS OperatingSystem => HostOS.Windows;

		/// <summary>
		/// Environment.OSVersion says 6.2 on Windows 8.1 and later unless the app's manifest names
		/// them, so the version comes from the registry, e.g. "10.0.19045.3803". Where the registry
		/// lacks it, Environment.OSVersion is used.
		/// </summary>
		public string OperatingSystemVersion
		{
			get
			{
				using (var key = OpenLocalMachineKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
				{
					// Windows 10 and later keep the major and minor numbers apart; older versions
					// have only CurrentVersion, e.g. "6.3".
					var major = key?.GetValue("CurrentMajorVersionNumber") as int?;
					var minor = key?.GetValue("CurrentMinorVersionNumber") as int?;
					var version = major != null ? $"{major}.{minor ?? 0}" : key?.GetValue("CurrentVersion") as string;
					var build = key?.GetValue("CurrentBuildNumber") as string;
					var update = key?.GetValue("UBR") as int?;

					if (version == null || build == null)
						return Environment.OSVersion.Version.ToString();

					return update != null ? $"{version}.{build}.{update}" : $"{version}.{build}";
				}
			}
		}

		/// <summary>
		/// The maker and model that the firmware reports, e.g. "Dell Inc. OptiPlex 7090".
		/// </summary>
		public string DeviceDescription
		{
			get
			{
				using (var key = OpenLocalMachineKey(@"HARDWARE\DESCRIPTION\System\BIOS"))
				{
					return $"{key?.GetValue("SystemManufacturer")} {key?.GetValue("SystemProductName")}".Trim();
				}
			}
		}

		/// <summary>
		/// The machine GUID that Windows creates at installation.
		/// </summary>
		public string DeviceIdentifier
		{
			get
			{
				using (var key = OpenLocalMachineKey(@"SOFTWARE\Microsoft\Cryptography"))
				{
					return key?.GetValue("MachineGuid") as string;
				}
			}
		}

		/// <summary>
		/// Pixels per point, e.g. 1.5 at 144 DPI.
		/// </summary>
		public float ScreenDensity => ScreenWidthPixels / ScreenWidthPoints;

		/// <summary>
		/// The primary screen's size in device-independent pixels (1/96 inch).
		/// </summary>
		public float ScreenWidthPoints => (float)System.Windows.SystemParameters.PrimaryScreenWidth;

		public float ScreenHeightPoints => (float)System.Windows.SystemParameters.PrimaryScreenHeight;

		/// <summary>
		/// The primary screen's size in pixels; WPF makes the process DPI-aware, so these are
		/// physical pixels.
		/// </summary>
		public int ScreenWidthPixels => System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;

		public int ScreenHeightPixels => System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;

		/// <summary>
		/// Opens a key of the 64-bit registry on 64-bit Windows, even from a 32-bit process. Null
		/// when the key is absent.
		/// </summary>
		static RegistryKey OpenLocalMachineKey(string name)
		{
			using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
				return baseKey.OpenSubKey(name);
		}
	}
}
