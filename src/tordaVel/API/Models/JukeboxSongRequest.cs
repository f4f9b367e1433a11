namespace tordaVel.API.Models
{
	/// <summary>
	/// A song that a jukebox user asked a device to play.
	/// </summary>
	public class JukeboxSongRequest
	{
		public int ID { get; set; }

		public string SongID { get; set; }

		public int UserID { get; set; }
	}
}
