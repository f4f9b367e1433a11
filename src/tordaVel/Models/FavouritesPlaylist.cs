/*
 * A single shared favourites playlist whose items are loaded from the database on first use.
 * Adding keeps only songs, saves the playlist and records a favourite statistic for each song.
 * Removing saves only when something was actually removed. The playlist can be edited but not
 * deleted or renamed.
 */
using System;
using System.Collections.Generic;

namespace tordaVel.Models
{
	public class FavouritesPlaylist : DynamicPlaylist
	{
		public const string FavouritesPlaylistKey = "FavouritesPlaylist";

		private static readonly FavouritesPlaylist instance;
		static FavouritesPlaylist() { instance = new FavouritesPlaylist(); }
		/// <summary>
		/// The empty list given to the base is not used for items; Items returns the
		/// database-loaded field instead.
		/// </summary>
		private FavouritesPlaylist() : base(FavouritesPlaylistKey, "Favourites", new List<IAudioMedia>()) { }

		public static FavouritesPlaylist Instance { get { return instance; } }

		private List<IAudioMedia> items;
		private void EnsureItems()
		{
			if (items == null)
			{
				items = DatabaseManager.Instance.SelectMediaForPlayList(this);
			}
		}

		public override void AddItems(IEnumerable<IAudioMedia> items)
		{
			EnsureItems();
			// Media that are not songs are dropped here, so they are neither stored nor counted as
			// favourites.
			var submission = items.Filter(item => item is ISong);
			base.AddItems(submission);
			FinaliseChanges();

			foreach (var item in submission)
			{
				StatisticsManager.Instance.TrackSongFavourite((ISong)item);
			}
		}

		public override bool RemoveItems(IEnumerable<IAudioMedia> items)
		{
			EnsureItems();
			var result = base.RemoveItems(items);
			if (result)
			{
				FinaliseChanges();
			}
			return result;
		}

		public override MediaSource Source
		{
			get { return MediaSource.Favourites; }
		}

		public override List<IAudioMedia> Items
		{
			get
			{
				EnsureItems();
				return items;
			}
		}

		public override bool CanEdit
		{
			get { return true; }
		}

		public override bool CanDelete
		{
			get { return false; }
		}

		public override bool CanRename
		{
			get { return false; }
		}
	}
}
