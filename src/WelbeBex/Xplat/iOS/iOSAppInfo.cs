/*
 * Inherits every DarwinAppInfo member unchanged, adding nothing for iOS.
 */
using WelbeBex.Xplat.Darwin;

namespace WelbeBex.Xplat.iOS
{
	public class iOSAppInfo : DarwinAppInfo
	{
	}
}
