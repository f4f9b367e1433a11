using System.Collections.Generic;

namespace tordaVel.Models
{
	/// <summary>
	/// Extends IAudioMedia with song metadata; Genres has no setter, so callers change the list's
	/// contents rather than replace the list.
	/// </summary>
	public interface ISong : IAudioMedia
	{
		string Artist { get; set; }
		string Album { get; set; }
		int Year { get; set; }
		int AlbumTrack { get; set; }
		string Composers { get; set; }
		int BeatsPerMinute { get; set; }
		bool IsCompilation { get; set; }

		List<string> Genres { get; }
	}
}
