using System;

namespace tordaVel.Models
{
	/// <summary>
	/// Playable media item: identity, URL, title, duration and volume offset are settable, while
	/// adjusted volume, playlist track, advertisement flag and playability are read-only.
	/// </summary>
	public interface IAudioMedia
	{
		string ID { get; set; }
		Uri URL { get; set; }
		string Title { get; set; }
		TimeSpan Duration { get; set; }
		float VolumeOffset { get; set; }

		float AdjustedVolume { get; }
		int PlaylistTrack { get; }
		bool IsAdvertisement { get; }
		bool IsPlayable { get; }
	}
}
