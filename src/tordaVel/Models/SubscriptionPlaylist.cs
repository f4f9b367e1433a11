using System.Collections.Generic;
using WelbeBex.Xplat;

namespace tordaVel.Models
{
	/// <summary>
	/// Playlist of the user's subscription, from the /v1/playlists JSON or a database record. JSON
	/// playlists carry every item, downloaded or not; record playlists load their downloaded
	/// items from the database on first access.
	/// </summary>
	public class SubscriptionPlaylist : IPlaylist, ISearchable
	{
		/// <summary>
		/// Items are undownloaded media; a playlist whose items are all advertisements becomes an
		/// AdvertisementsPlaylist.
		/// </summary>
		public static SubscriptionPlaylist Create(JSONObject data)
		{
			var items = new List<IAudioMedia>();
			var allAdvertisements = true;
			foreach (var json in data.GetArray("items").AsObjects())
			{
				if (BaseSubscriptionAudioMedia.IsAdvertisementID(json.GetString("url")))
				{
					items.Add(new UndownloadedSubscriptionAdvertisement(json));
				}
				else
				{
					items.Add(new UndownloadedSubscriptionSong(json));
					allAdvertisements = false;
				}
			}

			if (items.Count > 0 && allAdvertisements)
				return new AdvertisementsPlaylist(data, items);
			return new SubscriptionPlaylist(data, items);
		}

		public static SubscriptionPlaylist Create(PlaylistDAO record, bool isAdvertisement)
		{
			return isAdvertisement ? new AdvertisementsPlaylist(record) : new SubscriptionPlaylist(record);
		}

		protected SubscriptionPlaylist(JSONObject data, List<IAudioMedia> items)
		{
			Key = data.GetString("key");
			Name = data.GetString("name");
			SortOrder = data.GetInt("sortOrder") ?? 0;
			IsAggregate = data.GetBool("isAggregate") ?? false;
			this.items = items;
		}

		protected SubscriptionPlaylist(PlaylistDAO record)
		{
			Key = record.Key;
			Name = record.Name;
			SortOrder = record.SortOrder;
			IsAggregate = record.IsAggregate;
		}

		/// <summary>
		/// An aggregate playlist is a station that is played as a whole, never opened or
		/// downloaded on its own.
		/// </summary>
		public bool IsAggregate
		{
			get;
			private set;
		}

		public List<IUndownloadedSubscriptionAudioMedia> UndownloadedItems
		{
			get { return DatabaseManager.Instance.SelectUndownloadedMediaForPlaylist(this); }
		}

		/// <summary>
		/// Share of the playlist's media that is downloaded, from 0 to 100.
		/// </summary>
		public float PercentDownloaded
		{
			get
			{
				var downloaded = DatabaseManager.Instance.SelectMediaCountForPlayList(this);
				var total = downloaded + UndownloadedItems.Count;
				return total > 0 ? downloaded * 100f / total : 100f;
			}
		}

		/// <summary>
		/// Drops the loaded items, so the next access reads them from the database again.
		/// </summary>
		public void KillItemCache()
		{
			items = null;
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
			private set;
		}

		public virtual MediaSource Source
		{
			get { return MediaSource.Subscription; }
		}

		public bool HasItems
		{
			get { return Items.Count > 0; }
		}

		private List<IAudioMedia> items;
		public List<IAudioMedia> Items
		{
			get
			{
				if (items == null)
				{
					items = DatabaseManager.Instance.SelectMediaForPlayList(this);
				}
				return items;
			}
		}

		public int SortOrder
		{
			get;
			set;
		}

		public bool CanEdit
		{
			get { return false; }
		}

		public bool CanDelete
		{
			get { return false; }
		}

		public bool CanRename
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
