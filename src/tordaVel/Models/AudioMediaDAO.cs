/*
 * A SQLite row for one audio item, keyed by ID. It stores the source as an int, along with the
 * metadata that the subscription media models read back when rebuilt from a record.
 */
using SQLite;

namespace tordaVel.Models
{
	public class AudioMediaDAO
	{
		public AudioMediaDAO()
		{
		}

		[PrimaryKey]
		public string ID
		{
			get;
			set;
		}

		public int Source
		{
			get;
			set;
		}

		public bool IsDownloaded
		{
			get;
			set;
		}

		public string Title
		{
			get;
			set;
		}

		public string Artist
		{
			get;
			set;
		}

		public string Album
		{
			get;
			set;
		}

		public double Duration
		{
			get;
			set;
		}

		public int Year
		{
			get;
			set;
		}

		public int AlbumTrack
		{
			get;
			set;
		}

		public float VolumeOffset
		{
			get;
			set;
		}

		public string Composers { get; set; }

		public int BeatsPerMinute { get; set; }

		public bool IsCompilation { get; set; }
	}
}
