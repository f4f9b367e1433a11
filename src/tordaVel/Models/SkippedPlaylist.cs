/*
 * Keeps the one skipped-songs playlist, built by the static constructor, whose items are read from
 * the database on first use and kept in the items field. Adding and removing load those items
 * first, change the list through DynamicPlaylist, then call FinaliseChanges. Each added song is
 * also reported as a skip to StatisticsManager.
 */
using System;
using System.Collections.Generic;

namespace tordaVel.Models
{
	/// <summary>
	/// Single shared playlist of skipped songs whose items load lazily from the database.
	/// </summary>
	public class SkippedPlaylist : DynamicPlaylist
	{
		public const string SkippedPlaylistKey = "SkippedPlaylist";

		private static readonly SkippedPlaylist instance;
		static SkippedPlaylist() { instance = new SkippedPlaylist(); }
		private SkippedPlaylist() : base(SkippedPlaylistKey, "Skipped", new List<IAudioMedia>()) { }

		public static SkippedPlaylist Instance { get { return instance; } }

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
			// Only songs can be skipped; other media are dropped silently.
			var submission = items.Filter(item => item is ISong);
			base.AddItems(submission);
			FinaliseChanges();

			// Every submitted song is counted as one skip, even one already in the list.
			foreach (var item in submission)
			{
				StatisticsManager.Instance.TrackSongSkip((ISong)item);
			}
		}

		public override bool RemoveItems(IEnumerable<IAudioMedia> items)
		{
			EnsureItems();
			var result = base.RemoveItems(items);
			// A call that removed nothing leaves FinaliseChanges uncalled.
			if (result)
			{
				FinaliseChanges();
			}
			return result;
		}

		public override MediaSource Source
		{
			get { return MediaSource.Skipped; }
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

		/// <summary>
		/// The shared list can be edited, but it can be neither deleted nor renamed.
		/// </summary>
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
