namespace tordaVel.Models
{
	/// <summary>
	/// Row shape for artist queries holding just the artist name.
	/// </summary>
	public class ArtistDAO
	{
		public ArtistDAO()
		{
		}

		public string Artist
		{
			get;
			set;
		}
	}
}
