namespace tordaVel.Models
{
	/// <summary>
	/// Row shape for album queries: one album title with its artist.
	/// </summary>
	public class AlbumDAO
	{
		public AlbumDAO()
		{
		}

		public string Album
		{
			get;
			set;
		}

		public string Artist
		{
			get;
			set;
		}
	}
}
