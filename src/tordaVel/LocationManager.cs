/*
 * Picks the platform's location provider once, in the static constructor, by host OS. macOS and
 * iOS share one provider and any unlisted OS gets the default one; HTTPClient reads its
 * authorisation status.
 */
using System;
using WelbeBex.Xplat;

namespace tordaVel
{
	public class LocationManager
	{
		private static readonly LocationProviders.ILocationProvider provider;

		static LocationManager()
		{
			switch (Host.OperatingSystem)
			{
				case HostOS.Android:
					provider = new LocationProviders.AndroidLocationProvider();
					break;

				case HostOS.macOS:
				case HostOS.iOS:
                    provider = new LocationProviders.AppleUnifiedLocationProvider();
					break;

				case HostOS.Windows:
					provider = new LocationProviders.WindowsLocationProvider();
					break;

				default:
					provider = new LocationProviders.DefaultLocationProvider();
					break;
			}
		}

		public static LocationProviders.ILocationProvider Provider
		{
			get
			{
				return LocationManager.provider;
			}
		}
	}
}
