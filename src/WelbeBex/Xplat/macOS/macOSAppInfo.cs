/*
 * Inherits every DarwinAppInfo member unchanged, adding nothing for macOS.
 */
using WelbeBex.Xplat.Darwin;

namespace WelbeBex.Xplat.macOS
{
	public class macOSAppInfo : DarwinAppInfo
	{
	}
}
