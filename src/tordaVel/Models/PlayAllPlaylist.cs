using System.Collections.Generic;

namespace tordaVel.Models
{
	/// <summary>
	/// Every playable song of the library, each once; its items load from the database on first
	/// access.
	/// </summary>
	public class PlayAllPlaylist : DynamicPlaylist
	{
		public const string PlayAllPlaylistKey = "PlayAllPlaylist";

		public PlayAllPlaylist() : base(PlayAllPlaylistKey, Strings.PlayAllPlaylistName, null) { }

		private List<IAudioMedia> items;

		public override List<IAudioMedia> Items
		{
			get
			{
				if (items == null)
				{
					items = new List<IAudioMedia>(PlaylistManager.Instance.AllPlayableSongs);
				}
				return items;
			}
		}
	}
}
