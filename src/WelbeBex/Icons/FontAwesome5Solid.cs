using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;

namespace WelbeBex.Icons
{
	/// <summary>
	/// Font Awesome 5 Free, solid style. The build installs the npm package
	/// @fortawesome/fontawesome-free and copies beside the program its solid font,
	/// fa-solid-900.ttf, and the same font as SVG, fa-solid-900.svg, whose glyphs carry the icon
	/// names.
	/// </summary>
	public class FontAwesome5Solid : IconSource
	{
		/// <summary>
		/// Names the code uses that the free set lacks, with the free icons drawn in their place.
		/// </summary>
		static readonly Dictionary<string, string> freeEquivalents = new Dictionary<string, string> {
			{ "volume", "volume-up" },
			{ "repeat-alt", "retweet" },
			{ "heart-rate", "heartbeat" },
			{ "cloud-download", "cloud-download-alt" },
		};

		readonly Typeface typeface;
		readonly Dictionary<string, string> characters = new Dictionary<string, string> ();

		public FontAwesome5Solid ()
		{
			var folder = AppDomain.CurrentDomain.BaseDirectory;
			typeface = new Typeface (new FontFamily (new Uri (folder), "./#Font Awesome 5 Free"), FontStyles.Normal, FontWeights.Black, FontStretches.Normal);

			// The SVG names an external DTD, which is not fetched.
			using (var reader = XmlReader.Create (Path.Combine (folder, "fa-solid-900.svg"), new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore })) {
				foreach (var glyph in XDocument.Load (reader).Descendants (XName.Get ("glyph", "http://www.w3.org/2000/svg"))) {
					characters [(string)glyph.Attribute ("glyph-name")] = (string)glyph.Attribute ("unicode");
				}
			}
		}

		internal override Typeface Typeface => typeface;

		internal override string GetCharacter (string name)
		{
			string freeName, character;
			return characters.TryGetValue (freeEquivalents.TryGetValue (name, out freeName) ? freeName : name, out character) ? character : null;
		}
	}
}
