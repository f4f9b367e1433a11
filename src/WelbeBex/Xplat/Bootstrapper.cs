using WelbeBex.Xplat.Windows;

namespace WelbeBex.Xplat
{
	/// <summary>
	/// Holds the host, app info, settings store and bundle paths that the framework and the app
	/// read. Init must run before any of them is read.
	/// </summary>
	public static class Bootstrapper
	{
		/// <summary>
		/// What the app supplies at start-up.
		/// </summary>
		public class Configuration
		{
			public IHostInfo HostInfo { get; set; }

			/// <summary>
			/// Folder of the bundled images, relative to the program's folder.
			/// </summary>
			public string BundledImagesBasePath { get; set; }

			/// <summary>
			/// Folder of the bundled fonts, relative to the program's folder.
			/// </summary>
			public string BundledFontsBasePath { get; set; }
		}

		public static IHostInfo HostInfo { get; private set; }

		public static IAppInfo AppInfo { get; private set; }

		public static ISettingsStore SettingsStore { get; private set; }

		public static string BundledImagesBasePath { get; private set; }

		public static string BundledFontsBasePath { get; private set; }

		/// <summary>
		/// Takes the host and paths from the configuration and sets up the Windows app info and
		/// settings store.
		/// </summary>
		public static void Init(Configuration configuration)
		{
			HostInfo = configuration.HostInfo;
			BundledImagesBasePath = configuration.BundledImagesBasePath;
			BundledFontsBasePath = configuration.BundledFontsBasePath;
			AppInfo = new WindowsAppInfo();
			SettingsStore = new WindowsSettingsStore();
		}
	}
}
