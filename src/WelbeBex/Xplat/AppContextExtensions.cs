namespace WelbeBex.Xplat
{
	/// <summary>
	/// Display forms of the app and host details.
	/// </summary>
	public static class AppContextExtensions
	{
		/// <summary>
		/// "Major.Minor.Build", e.g. "1.2.3" for version 1.2.3.45.
		/// </summary>
		public static string DisplayVersion(this IAppInfo appInfo)
		{
			var version = appInfo.Version;
			return $"{version.Major}.{version.Minor}.{version.Build}";
		}

		/// <summary>
		/// The revision alone, e.g. "45" for version 1.2.3.45.
		/// </summary>
		public static string DisplayRevision(this IAppInfo appInfo)
		{
			return appInfo.Version.Revision.ToString();
		}

		/// <summary>
		/// "Name/Version", e.g. "tordaVel/1.2.3.45": a valid HTTP User-Agent as long as the name
		/// holds no spaces or separators.
		/// </summary>
		public static string DefaultUserAgent(this IAppInfo appInfo)
		{
			return $"{appInfo.Name}/{appInfo.Version}";
		}

		/// <summary>
		/// The operating system's name, e.g. "Windows" or "macOS".
		/// </summary>
		public static string Description(this HostOS hostOS)
		{
			return hostOS.ToString();
		}
	}
}
