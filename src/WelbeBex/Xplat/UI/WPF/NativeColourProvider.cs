using System;
using System.Windows.Media;

namespace WelbeBex.Xplat.UI.WPF {
    /// <summary>
    /// Colour arithmetic on WPF colours. Each level of a shade moves the colour a tenth of the way
    /// towards white or black, so DarkerShade(2) of 200 gives 160; alpha is kept.
    /// </summary>
    public class NativeColourProvider : INativeColourProvider {
        public Color LighterShade(Color colour, float level) {
            var amount = Math.Min(1f, level / 10f);
            return Color.FromArgb(colour.A, (byte)(colour.R + (255 - colour.R) * amount), (byte)(colour.G + (255 - colour.G) * amount), (byte)(colour.B + (255 - colour.B) * amount));
        }
        public Color DarkerShade(Color colour, float level) {
            var amount = 1f - Math.Min(1f, level / 10f);
            return Color.FromArgb(colour.A, (byte)(colour.R * amount), (byte)(colour.G * amount), (byte)(colour.B * amount));
        }
        /// <summary>
        /// Black on colours whose perceived brightness is over half, white on darker ones.
        /// </summary>
        public Color ContrastingBlackOrWhite(Color colour) {
            var brightness = 0.299 * colour.R + 0.587 * colour.G + 0.114 * colour.B;
            return brightness > 127.5 ? Colors.Black : Colors.White;
        }
        public Color NativeFromColour(Colour colour) {
            return Color.FromArgb(colour.A, colour.R, colour.G, colour.B);
        }
        public Colour ColourFromNative(Color colour) {
            return Colour.FromARGB(colour.A, colour.R, colour.G, colour.B);
        }
    }
}
