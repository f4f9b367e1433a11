/*
 * Pairs a WPF Typeface with a point size. The three-argument constructor loads the face from the
 * bundled fonts folder through a static native font provider, and a Font converts implicitly to
 * its Typeface.
 */
using System.Windows.Media;
using WelbeBex.Xplat.UI.WPF;

namespace WelbeBex.Xplat.UI
{ 
	public class Font
	{
		static readonly INativeFontProvider provider = new NativeFontProvider ();
		Typeface native;
		float size;

		public Font (Typeface native,float size)
		{
			this.native = native;
			this.size = size;
		}

		/// <summary>
		/// Loads the font from the bundle using the family name and face name
		/// </summary>
		public Font (string familyName, string face, float size)
		{
			this.native = provider.LoadFont (Bootstrapper.BundledFontsBasePath, familyName, face, size);
			Size = size;
		}

		public float Size {
			get
			{
				return size;
			}
			set
			{
				size = value;
			}
		}

		public Typeface Typeface {
			get
			{
				return native;
			}
			set
			{
				native = value;
			}
		}

		public static implicit operator Typeface(Font font)
		{
			// A null Font converts to a null Typeface instead of throwing.
			if (font == null)
				return null;

			return font.native;
		}
	}
}
