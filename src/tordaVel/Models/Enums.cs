/*
 * ClientType starts at 1, so a default zero value matches no member; MediaSource.Unknown sits at
 * int.MaxValue.
 */
namespace tordaVel.Models
{
	public enum ClientType
	{
		Chain = 1,
		Independent
	}

	public enum MediaSource
	{
		Subscription,
		MusicLibrary,
		MusicLibrarySongs,
		Favourites,
		Skipped,
		Custom,
		Advertisement,
		Unknown = int.MaxValue
	}
}
