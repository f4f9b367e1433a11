/*
 * An in-memory playlist with a key, a name and a list of media. Subclasses can override the list,
 * the source and the edit permissions. Add and remove go through the virtual Items property, so
 * they act on whatever list a subclass returns. FinaliseChanges hands the playlist to
 * PlaylistManager to save.
 */
using System;
using System.Collections.Generic;

namespace tordaVel.Models
{
	public class DynamicPlaylist : IPlaylist, ISearchable
	{
		public DynamicPlaylist(string key, string name, IEnumerable<IAudioMedia> items)
		{
			Key = key;
			Name = name;
			// The items are copied, so later changes to the caller's sequence do not affect the
			// playlist.
			Items = items != null ? new List<IAudioMedia>(items) : new List<IAudioMedia>();
		}

		public virtual void AddItems(IEnumerable<IAudioMedia> items)
		{
			Items.AddRange(items);
		}

		public virtual bool RemoveItems(IEnumerable<IAudioMedia> items)
		{
			// Matching is by exact, case-sensitive ID. Example: removing an item whose ID equals
			// b's takes b out of [a, b, c] and returns true, while no match returns false.
			var itemsToRemove = new List<IAudioMedia>();
			foreach (var itemInternal in Items)
			{
				foreach (var item in items)
				{
					if (itemInternal.ID == item.ID)
					{
						itemsToRemove.Add(itemInternal);
						break;
					}
				}
			}

			if (itemsToRemove.Count > 0)
			{
				Items.RemoveAll((item) => itemsToRemove.Contains(item));
				return true;
			}
			return false;
		}

		public void ClearItems()
		{
			// Passing Items itself works because the list is only changed after both loops have
			// finished enumerating it.
			RemoveItems(Items);
		}

		public void FinaliseChanges()
		{
			PlaylistManager.Instance.SavePlaylist(this);
		}

		#region IPlaylist

		public string Key
		{
			get;
			private set;
		}

		public string Name
		{
			get;
			set;
		}

		public virtual MediaSource Source
		{
			get { return MediaSource.Unknown; }
		}

		public virtual bool HasItems
		{
			get
			{
				var items = Items;
				return items != null && items.Count > 0;
			}
		}


		public virtual List<IAudioMedia> Items
		{
			get;
			private set;
		}

		public virtual int SortOrder
		{
			get;
			set;
		}

		public virtual bool CanEdit
		{
			get { return false; }
		}

		public virtual bool CanDelete
		{
			get { return false; }
		}

		public virtual bool CanRename
		{
			get { return false; }
		}

		#endregion

		#region ISearchable

		string ISearchable.Title
		{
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
