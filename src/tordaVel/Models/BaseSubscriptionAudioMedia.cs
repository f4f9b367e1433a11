/*
 * Subscription audio items are built either from a JSON object or from a stored database record.
 * The JSON path fills missing fields with defaults. The record path points the URL at the
 * documents folder plus the record ID, so ID reads back as that file name. UpdateMetadataFromMedia
 * copies newer metadata onto an existing item and reports whether anything changed. AdjustedVolume
 * turns the stored offset into a playback scale.
 */
using System;
using System.IO;
using WelbeBex.Xplat;

namespace tordaVel.Models
{
	public abstract class BaseSubscriptionAudioMedia : IAudioMedia
	{
		protected BaseSubscriptionAudioMedia(JSONObject json)
		{
			// The url key is required: new Uri throws if it is missing or is not a valid URI. The
			// other fields fall back to the missing-metadata title, to zero or to null.
			URL = new Uri(json.GetString("url"));
			Title = json.GetString("title") ?? Strings.MissingMetadataString;
			Duration = TimeSpan.FromSeconds(json.GetDouble("duration") ?? 0d);
			VolumeOffset = json.GetFloat("volumeOffset") ?? 0f;
			PlaylistTrack = json.GetInt("playlistTrack") ?? 0;

			FileSize = json.GetLong("fileSize") ?? 0L;
			FileHash = json.GetString("fileHash");
		}

		protected BaseSubscriptionAudioMedia(AudioMediaDAO record)
		{
			// On this path PlaylistTrack, FileSize and FileHash keep their default of zero or
			// null.
			URL = new Uri(Path.Combine(App.Instance.DocumentsFolder, record.ID));
			Title = record.Title;
			Duration = TimeSpan.FromSeconds(record.Duration);
			VolumeOffset = record.VolumeOffset;
		}

		public long FileSize
		{
			get;
			private set;
		}

		public string FileHash
		{
			get;
			private set;
		}


		public static bool IsAdvertisementID(string mediaID)
		{
			// Example: "track_AD.mp3" becomes "track_AD", which ends with "_ad" when case is
			// ignored, so it counts as an advertisement ID.
			var disectedFilename = Path.GetFileNameWithoutExtension(mediaID);
			var isAd = disectedFilename.EndsWith(@"_ad", StringComparison.OrdinalIgnoreCase);
			return isAd;
		}

		/// <param name="media">should be of the same type as this</param>
		/// <returns>true if this has changed</returns>
		public bool UpdateMetadataFromMedia(IAudioMedia media)
		{
			// Only these two concrete types are updated. Any other subclass returns false without
			// looking at media.
			if (!(this is SubscriptionSong) && !(this is SubscriptionAdvertisement))
				return false;

			var changed = false;

			if (media != null)
			{
				var song = this as ISong;
				var newInfo = media as ISong;
				// Song-only fields are compared only when both this item and media are songs.
				// Title, duration and volume offset are compared for any media, and a single
				// difference makes the result true.
				var canCompareSongs = song != null && newInfo != null;

				if (Title != media.Title)
				{
					Title = media.Title;
					changed = true;
				}

				if (canCompareSongs && song.Artist != newInfo.Artist)
				{
					song.Artist = newInfo.Artist;
					changed = true;
				}

				if (canCompareSongs && song.Album != newInfo.Album)
				{
					song.Album = newInfo.Album;
					changed = true;
				}

				if (Duration != media.Duration)
				{
					Duration = media.Duration;
					changed = true;
				}

				if (canCompareSongs && song.Year != newInfo.Year)
				{
					song.Year = newInfo.Year;
					changed = true;
				}

				if (canCompareSongs && song.AlbumTrack != newInfo.AlbumTrack)
				{
					song.AlbumTrack = newInfo.AlbumTrack;
					changed = true;
				}

				if (VolumeOffset != media.VolumeOffset)
				{
					VolumeOffset = media.VolumeOffset;
					changed = true;
				}

				if (canCompareSongs && song.Composers != newInfo.Composers)
				{
					song.Composers = newInfo.Composers;
					changed = true;
				}

				if (canCompareSongs && song.BeatsPerMinute != newInfo.BeatsPerMinute)
				{
					song.BeatsPerMinute = newInfo.BeatsPerMinute;
					changed = true;
				}

				if (canCompareSongs && song.IsCompilation != newInfo.IsCompilation)
				{
					song.IsCompilation = newInfo.IsCompilation;
					changed = true;
				}

				return changed;
			}
			return false;
		}

		public override string ToString()
		{
			return "[" + GetType().Name + ": '" + Title + "']";
		}

		#region IAudioMedia

		public string ID
		{
			get { return Path.GetFileName(URL.LocalPath); }
			set { }
		}

		public Uri URL
		{
			get;
			set;
		}

		public string Title
		{
			get;
			set;
		}

		public TimeSpan Duration
		{
			get;
			set;
		}

		public float VolumeOffset
		{
			get;
			set;
		}

		public float AdjustedVolume
		{
			get
			{
				// Example: offset 0 gives 1 - 14/160 = 0.9125, offset 14 gives 1.0, and offset -16
				// gives 0.8125.
				Func<float, float> decibelsToScale = (gain) => (gain / 160f);
				return 1f - decibelsToScale(14) + decibelsToScale(VolumeOffset);
			}
		}

		public int PlaylistTrack { get; set; }

		public virtual bool IsAdvertisement
		{
			get { return false; }
		}

		public virtual bool IsPlayable
		{
			get { return false; }
		}

		#endregion
	}
}
