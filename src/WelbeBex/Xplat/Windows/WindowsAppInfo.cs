using System;
using System.Reflection;

namespace WelbeBex.Xplat.Windows
{
	/// <summary>
	/// App details read from the entry assembly (the assembly holding this class when there is no
	/// managed entry point).
	/// </summary>
	public class WindowsAppInfo : IAppInfo
	{
		private readonly Assembly assembly = Assembly.GetEntryAssembly() ?? typeof(WindowsAppInfo).Assembly;

		public string Name => assembly.GetName().Name;

		/// <summary>
		/// The assembly's product name, or its name when it has none.
		/// </summary>
		public string DisplayName => assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? Name;

		public Version Version => assembly.GetName().Version;

		public string UserAgent => this.DefaultUserAgent();
	}
}
