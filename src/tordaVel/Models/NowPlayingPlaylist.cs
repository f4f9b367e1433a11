using System.Collections.Generic;

namespace tordaVel.Models
{
	/// <summary>
	/// The list handed to PlaybackManager, with the modes it is played in. Its items are a copy,
	/// so removing one leaves the source playlist as it was.
	/// </summary>
	public class NowPlayingPlaylist : DynamicPlaylist
	{
		public const string NowPlayingPlaylistKey = "NowPlayingPlaylist";

		/// <summary>
		/// Only Play All is played with favourites mixed in, so such a list takes Play All's key.
		/// </summary>
		public NowPlayingPlaylist(string name, IEnumerable<IAudioMedia> items, bool repeatEnabled = false, bool shuffleEnabled = false, bool includeFavourites = false)
			: base(includeFavourites ? PlayAllPlaylist.PlayAllPlaylistKey : NowPlayingPlaylistKey, name, items)
		{
			IsInRepeatMode = repeatEnabled;
			IsInShuffleMode = shuffleEnabled;
			IncludeFavourites = includeFavourites;
		}

		public bool IsInRepeatMode
		{
			get;
			private set;
		}

		public bool IsInShuffleMode
		{
			get;
			private set;
		}

		/// <summary>
		/// When true, favourite songs recur through the shuffled order.
		/// </summary>
		public bool IncludeFavourites
		{
			get;
			private set;
		}
	}
}
