namespace tordaVel.API.Models
{
	/// <summary>
	/// A song a device is about to play, as published for the store's jukebox.
	/// </summary>
	public class UpcomingSong
	{
		public string SongID { get; set; }

		public string PlaylistName { get; set; }

		/// <summary>
		/// The jukebox request the song plays for, or null for a song of the playlist.
		/// </summary>
		public int? JukeboxSongRequestID { get; set; }
	}
}
