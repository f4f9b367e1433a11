/*
 * A playlist type for a native music library playlist ID. Its constructor and data members throw
 * FuturePlatformException, so no instance can be built through the constructor shown. Only the
 * edit, delete and rename flags return values, and of these only deletion is reported as allowed.
 */
using System.Collections.Generic;

namespace tordaVel.Models
{
	public class MusicLibraryPlaylist : IPlaylist, ISearchable
	{
		public MusicLibraryPlaylist(string nativePlaylistID)
		{
			throw new FuturePlatformException();
		}

		#region IPlaylist

		public string Key
		{
			get { throw new FuturePlatformException(); }
		}

		public string Name
		{
			get { throw new FuturePlatformException(); }
		}

		public MediaSource Source
		{
			get { throw new FuturePlatformException(); }
		}

		public bool HasItems
		{
			get { throw new FuturePlatformException(); }
		}

		public List<IAudioMedia> Items
		{
			get { throw new FuturePlatformException(); }
		}

		public int SortOrder
		{
			get { throw new FuturePlatformException(); }
			set { throw new FuturePlatformException(); }
		}

		public bool CanEdit
		{
			get { return false; }
		}

		public bool CanDelete
		{
			get { return true; }
		}

		public bool CanRename
		{
			get { return false; }
		}

		#endregion

		#region ISearchable

		string ISearchable.Title
		{
			// The search title reads Name, so it throws as well.
			get { return Name; }
		}

		string ISearchable.Description
		{
			get { return null; }
		}

		bool ISearchable.HasThumbnail
		{
			get { return false; }
		}

		#endregion
	}
}
