/*
 * A song type for music library records. Its constructor throws FuturePlatformException, as do
 * most of its metadata accessors. The exceptions are PlaylistTrack, AdjustedVolume and
 * IsAdvertisement, which return 0, 1 and false, and HasThumbnail, which returns true. The search
 * title and description forward to Title and Artist, so they throw too.
 */
using System;
using System.Collections.Generic;

namespace tordaVel.Models
{
	public class MusicLibrarySong : ISong, ISearchable
	{
		public MusicLibrarySong(AudioMediaDAO record)
		{
			throw new FuturePlatformException();
		}

		#region IAudioMedia

		public int PlaylistTrack
		{
			// Returns 0 regardless of any playlist position, and there is no setter.
			get { return 0; }
		}

		public string Artist
		{
			get { throw new FuturePlatformException(); }
			set { throw new FuturePlatformException(); }
		}

		public string Album
		{
			get { throw new FuturePlatformException(); }
			set { throw new FuturePlatformException(); }
		}

		public int AlbumTrack
		{
			get { throw new FuturePlatformException(); }
			set { throw new FuturePlatformException(); }
		}

		public int BeatsPerMinute
		{
			get { throw new FuturePlatformException(); }
			set { throw new FuturePlatformException(); }
		}

		public string Composers
		{
			get { throw new FuturePlatformException(); }
			set { throw new FuturePlatformException(); }
		}

		public TimeSpan Duration
		{
			get { throw new FuturePlatformException(); }
			set { throw new FuturePlatformException(); }
		}

		public string ID
		{
			get { throw new FuturePlatformException(); }
			set { throw new FuturePlatformException(); }
		}

		public bool IsCompilation
		{
			get { throw new FuturePlatformException(); }
			set { throw new FuturePlatformException(); }
		}

		public string Title
		{
			get { throw new FuturePlatformException(); }
			set { throw new FuturePlatformException(); }
		}

		public Uri URL
		{
			get { throw new FuturePlatformException(); }
			set { throw new FuturePlatformException(); }
		}

		public float VolumeOffset
		{
			get { throw new FuturePlatformException(); }
			set { throw new FuturePlatformException(); }
		}

		public float AdjustedVolume
		{
			// Fixed at 1, so no volume offset scaling is applied, unlike the calculation in
			// subscription media.
			get { return 1f; }
		}

		public int Year
		{
			get { throw new FuturePlatformException(); }
			set { throw new FuturePlatformException(); }
		}

		public List<string> Genres
		{
			get { throw new FuturePlatformException(); }
			private set { throw new FuturePlatformException(); }
		}

		public bool IsPlayable
		{
			get { throw new FuturePlatformException(); }
			private set { throw new FuturePlatformException(); }
		}

		public bool IsAdvertisement
		{
			// Always false: library songs are never treated as advertisements.
			get { return false; }
		}

        #endregion

        #region ISearchable

	    string ISearchable.Title
	    {
	        get { return Title; }
	    }

	    string ISearchable.Description
	    {
	        get { return Artist; }
	    }

	    bool ISearchable.HasThumbnail
	    {
	        get { return true; }
	    }

	    #endregion
	}
}
