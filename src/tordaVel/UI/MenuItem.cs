namespace tordaVel.UI
{
	/// <summary>
	/// Menu entries covering library browsing, imports, account, preferences, about and contact.
	/// </summary>
	public enum MenuItem
	{
		Playlists,
		Songs,
		Genres,
		Favourites,
		Artists,
		Albums,
		BPM,
		Skipped,
		Downloads,
		ImportSongs,
		ImportPlaylists,
		Account,
		Preferences,
		About,
		Contact
	}
}
