using System.Collections.Generic;

namespace tordaVel.Models
{
	/// <summary>
	/// Named, sortable playlist of IAudioMedia items tagged with its MediaSource, with flags
	/// stating whether editing, deleting and renaming are allowed.
	/// </summary>
	public interface IPlaylist
	{
		MediaSource Source { get; }

		string Key { get; }
		string Name { get; }
		bool HasItems { get; }
		List<IAudioMedia> Items { get; }
		int SortOrder { get; set; }

		bool CanEdit { get; }
		bool CanDelete { get; }
		bool CanRename { get; }
	}
}
