/*
 * Finds media in a playlist, first through the list's own Contains and then by ID with case
 * ignored.
 */
using System;

namespace tordaVel.Models
{
	public static class IPlaylistExtensions
	{
		public static bool ContainsItem(this IPlaylist playlist, IAudioMedia item)
		{
			if (playlist == null || item == null)
				return false;
			if (playlist.Items.Contains(item))
				return true;
			return FindItem(playlist, item.ID) != null;
		}

		public static IAudioMedia FindItem(this IPlaylist playlist, string id)
		{
			if (playlist != null && id != null)
			{
				foreach (var item in playlist.Items)
				{
					// Example: "Song1.MP3" matches a requested "song1.mp3", and the first match
					// wins.
					if (item.ID.Equals(id, StringComparison.OrdinalIgnoreCase))
						return item;
				}
			}
			return null;
		}
	}
}
