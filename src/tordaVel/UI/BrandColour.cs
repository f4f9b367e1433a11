/*
 * Holds the app's palette as static properties that build colours from 0–255 red, green and blue
 * values. The view classes in this document read these properties for backgrounds, text,
 * highlights and keylines.
 */
using WelbeBex.Xplat.UI.WPF;
using WelbeBex.Xplat.UI;

namespace tordaVel.UI
{
    static class BrandColour
    {
        /// <summary>
        /// These properties are expression-bodied, so each read calls Colour.FromRGB again and does
        /// not return a stored instance.
        /// </summary>
        public static Colour Blue => Colour.FromRGB (56, 189, 255);
        public static Colour Green => Colour.FromRGB (196, 212, 55);
        public static Colour Pink => Colour.FromRGB(224, 14, 128);

        /// <summary>
        /// The three greys run from dark to light as their equal channel values rise: 51, 90 and
        /// 153.
        /// </summary>
        public static Colour DarkGrey => Colour.FromRGB (51, 51, 51);
        public static Colour MediumGrey => Colour.FromRGB (90, 90, 90);
        public static Colour LightGrey => Colour.FromRGB (153, 153, 153);

        public static Colour DarkText => Colour.FromRGB (30, 30, 30);
        public static Colour MediumText => Colour.FromRGB (138, 138, 138);
        public static Colour LightText => Colour.FromRGB (161, 161, 161);

        public static Colour MediumKeyline => Colour.FromRGB (219, 219, 219);
        public static Colour LightKeyline => Colour.FromRGB (246, 246, 246);

        public static Colour LightGreyBackground => Colour.FromRGB (240, 240, 240);
    }
}
