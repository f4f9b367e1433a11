using System.Collections.Generic;
using System.Windows.Media;

namespace WelbeBex.Icons
{
	/// <summary>
	/// An icon font: a typeface and the character of each named icon in it.
	/// </summary>
	public abstract class IconSource
	{
		static readonly List<IconSource> sources = new List<IconSource> ();

		/// <summary>
		/// Makes the source's icons available to Icon.Image; sources registered first are searched
		/// first.
		/// </summary>
		public static void Register (IconSource source)
		{
			sources.Add (source);
		}

		internal static IEnumerable<IconSource> Sources => sources;

		internal abstract Typeface Typeface { get; }

		/// <summary>
		/// The character that draws the named icon, or null when this source has no such icon.
		/// </summary>
		internal abstract string GetCharacter (string name);
	}
}
