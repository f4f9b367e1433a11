/*
 * A user playlist that can be edited, deleted and renamed, holding its items in its own field
 * instead of the base list. Built from a record, it starts with a null field and loads its items
 * from the database. Built from items, it reuses the copied list the base constructor made.
 */
using System.Collections.Generic;

namespace tordaVel.Models
{
	public class CustomPlaylist : DynamicPlaylist
	{
		public CustomPlaylist(PlaylistDAO record)
			: base(record.Key, record.Name, null)
		{
		}

		public CustomPlaylist(string key, string name, IEnumerable<IAudioMedia> items)
			: base(key, name, items)
		{
			this.items = base.Items;
		}

		#region Items

		private List<IAudioMedia> items;

		public void SetItems(List<IAudioMedia> items)
		{
			this.items = items;
		}

		public override MediaSource Source
		{
			get { return MediaSource.Custom; }
		}

		public override List<IAudioMedia> Items
		{
			get
			{
				if (items == null)
				{
					// A playlist read from the database loads its items once, on first access.
					items = DatabaseManager.Instance.SelectMediaForPlayList(this);
				}
				return items;
			}
		}

		public override bool CanEdit
		{
			get { return true; }
		}

		public override bool CanDelete
		{
			get { return true; }
		}

		public override bool CanRename
		{
			get { return true; }
		}



		#endregion
	}
}
