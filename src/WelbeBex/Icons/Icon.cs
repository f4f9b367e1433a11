using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WelbeBex.Xplat.UI;

namespace WelbeBex.Icons
{
	/// <summary>
	/// Icons drawn from the registered icon sources.
	/// </summary>
	public static class Icon
	{
		/// <summary>
		/// The named icon of the first registered source that has it, drawn in the colour at a font
		/// size of size pixels: size high and at least size wide, the glyph centred across. Null
		/// when no source has the name.
		/// </summary>
		public static WelbeBex.Xplat.UI.Image Image (string name, int size, Colour colour)
		{
			foreach (var source in IconSource.Sources) {
				var character = source.GetCharacter (name);
				if (character != null) {
					var text = new FormattedText (character, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, source.Typeface, size, (SolidColorBrush)colour, 1.0);
					var width = (int)Math.Ceiling (Math.Max (size, text.WidthIncludingTrailingWhitespace));
					var height = (int)Math.Ceiling (Math.Max (size, text.Height));

					var visual = new DrawingVisual ();
					using (var context = visual.RenderOpen ()) {
						context.DrawText (text, new Point ((width - text.WidthIncludingTrailingWhitespace) / 2, (height - text.Height) / 2));
					}
					var bitmap = new RenderTargetBitmap (width, height, 96, 96, PixelFormats.Pbgra32);
					bitmap.Render (visual);
					bitmap.Freeze ();
					return bitmap;
				}
			}
			return null;
		}
	}
}
