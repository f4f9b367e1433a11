/*
 * A single shared playlist with a fixed key and name that starts empty and reports the music
 * library songs source. Everything else comes from DynamicPlaylist, so it cannot be edited,
 * deleted or renamed.
 */
using System.Collections.Generic;

namespace tordaVel.Models
{
	public class MusicLibrarySongsPlaylist : DynamicPlaylist
	{
		public const string MusicLibrarySongsPlaylistKey = "MusicLibrarySongsPlaylist";

		private static readonly MusicLibrarySongsPlaylist instance;
		static MusicLibrarySongsPlaylist() { instance = new MusicLibrarySongsPlaylist(); }
		private MusicLibrarySongsPlaylist() : base(MusicLibrarySongsPlaylistKey, "Music library songs", new List<IAudioMedia>()) { }

		public static MusicLibrarySongsPlaylist Instance { get { return instance; } }

		public override MediaSource Source
		{
			get { return MediaSource.MusicLibrarySongs; }
		}
	}
}
