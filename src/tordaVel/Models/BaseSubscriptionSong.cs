/*
 * Adds song metadata to subscription media, read either from JSON (with defaults for missing keys)
 * or from a stored record. The JSON path copies the genres array into a new list. The record path
 * starts with an empty genre list because the record has no genre field.
 */
using System.Collections.Generic;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;

namespace tordaVel.Models
{
	public abstract class BaseSubscriptionSong : BaseSubscriptionAudioMedia, ISong
	{
		public BaseSubscriptionSong(JSONObject json)
			: base(json)
		{
			// Artist falls back to the missing-metadata string, but album and composers may stay
			// null.
			Artist = json.GetString("artist") ?? Strings.MissingMetadataString;
			Album = json.GetString("album");
			Year = json.GetInt("year") ?? 0;
			AlbumTrack = json.GetInt("albumTrack") ?? 0;
			Composers = json.GetString("composers");
			BeatsPerMinute = json.GetInt("beatsPerMinute") ?? 0;
			IsCompilation = json.GetBool("isCompilation") ?? false;
			Genres = new List<string>(json.GetArrayOfStrings("genres"));
		}

		public BaseSubscriptionSong(AudioMediaDAO record)
			: base(record)
		{
			Artist = record.Artist;
			Album = record.Album;
			Year = record.Year;
			AlbumTrack = record.AlbumTrack;
			Composers = record.Composers;
			BeatsPerMinute = record.BeatsPerMinute;
			IsCompilation = record.IsCompilation;
			Genres = new List<string>();
		}

		public override string ToString()
		{
			return "[" + GetType().Name + ": '" + Title + "', by " + Artist + "]";
		}

		#region ISong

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

		public string Composers
		{
			get;
			set;
		}

		public int BeatsPerMinute
		{
			get;
			set;
		}

		public bool IsCompilation
		{
			get;
			set;
		}

		public List<string> Genres
		{
			get;
			protected set;
		}
		#endregion
	}
}
