/*
 * Extends IHostInfo with a settable system volume and its change event, device ID creation,
 * headless flag and storage-space queries for a path.
 */
using System;
using WelbeBex.Xplat;

namespace tordaVel
{
	public interface ITordaVelHostInfo : IHostInfo
	{
		bool IsHeadless { get; }
		float SystemVolume { get; set; }

		Guid CreateUniqueDeviceID();
		long GetTotalStorageSpace(string path);
		long GetFreeStorageSpace(string path);

		event EventHandler SystemVolumeChanged;
	}
}
