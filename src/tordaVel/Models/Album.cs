/*
 * An album is identified by title and artist. Its songs are fetched from the database on first use
 * and cached, and its year is taken from the first of those songs. Static helpers return albums
 * from database queries, and the album presents its title and artist for search.
 */
using System.Collections.Generic;
using System.Linq;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;

namespace tordaVel.Models
{
	public class Album : ISearchable
	{
		public Album(string title, string artist)
		{
			Title = title;
			Artist = artist;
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

		public int Year
		{
			get
			{
				// Example: if the query lists a 1999 song first and a 2001 song second, Year is
				// 1999. An album with no songs gives 0.
				var first = Songs.FirstOrDefault();
				return first != null ? first.Year : 0;
			}
		}


		private List<ISong> songs;
		public List<ISong> Songs
		{
			get
			{
				// The songs are loaded once per instance, so later database changes are not seen
				// by this object.
				if (songs == null)
				{
					songs = DatabaseManager.Instance.SelectSongs(Artist, Title, null);
				}
				return songs;
			}
		}

		public static List<Album> GetAll()
		{
			var list = DatabaseManager.Instance.SelectAllAlbums();
			return list;
		}

		public static List<Album> GetForArtist(Artist artist)
		{
			var list = DatabaseManager.Instance.SelectAlbumsForArtist(artist);
			return list;
		}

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
