/*
 * A genre with an ID and name copied from its database record. Its queries return the artists,
 * albums and songs in the genre, all genres, or a genre by name, and each is delegated to
 * DatabaseManager on every call.
 */
using System.Collections.Generic;

namespace tordaVel.Models
{
	public class Genre
	{
		public Genre(GenreDAO record)
		{
			ID = record.ID;
			Name = record.Name;
		}

		public long ID { get; private set; }
		public string Name { get; private set; }

		public List<Artist> GetArtists()
		{
			var list = DatabaseManager.Instance.SelectArtistsForGenre(this);
			return list;
		}

		public List<Album> GetAlbums()
		{
			var list = DatabaseManager.Instance.SelectAlbumsForGenre(this);
			return list;
		}

		public List<ISong> GetSong()
		{
			var list = DatabaseManager.Instance.SelectSongsForGenre(this);
			return list;
		}

		public static List<Genre> GetAll()
		{
			var list = DatabaseManager.Instance.SelectAllGenres();
			return list;
		}

		public static Genre GetByName(string name)
		{
			var genre = DatabaseManager.Instance.SelectGenre(name);
			return genre;
		}
	}
}
