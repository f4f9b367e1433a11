/*
 * An artist named by a string and ordered by a cached comparable form of that name. A static
 * helper lists all artists from the database, and the search entry shows the name as title only.
 */
using System;
using System.Collections.Generic;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;

namespace tordaVel.Models
{
	public class Artist : ISearchable, System.IComparable<Artist>, System.IComparable
	{
		public Artist(string name)
		{
			Name = name;
		}

		public string Name
		{
			get;
			private set;
		}

		private string comparableString;
		public string ComparableString
		{
			get
			{
				if (comparableString == null)
				{
					// A null name is compared as the missing-metadata string, and the result is
					// computed once and kept.
					comparableString = (Name ?? Strings.MissingMetadataString).ComparableString();
				}
				return comparableString;
			}
		}

		public static List<Artist> GetAll()
		{
			var list = DatabaseManager.Instance.SelectAllArtists();
			return list;
		}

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

		#region IComparable

		public int CompareTo(object other)
		{
			return CompareTo(other as Artist);
		}

		public int CompareTo(Artist other)
		{
			// A null, or any object that is not an Artist (passed in through the object overload),
			// ranks after this one.
			if (other == null)
				return -1;
			return ComparableString.CompareTo(other.ComparableString);
		}

		#endregion
		}
}
