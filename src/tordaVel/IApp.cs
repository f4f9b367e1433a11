/*
 * Host app services shared code calls on: switching between login and main screens, opening URLs
 * and folder paths.
 */
using System;

namespace tordaVel
{
	public interface IApp
	{
		Uri AppStoreURL { get; }

		void PresentLogin();
		void PresentMainApp();
		void OpenURL(Uri url);

		string ResourcesFolder { get; }
		string DocumentsFolder { get; }
		string CacheFolder { get; }
	}
}
