/*
 * Converts between the cross-platform Colour and the WPF Color. It also derives lighter or darker
 * shades by a float level and picks black or white to contrast with a colour.
 */
namespace WelbeBex.Xplat.UI
{
    public interface INativeColourProvider
    {
        System.Windows.Media.Color LighterShade(System.Windows.Media.Color colour, float level);
        System.Windows.Media.Color DarkerShade(System.Windows.Media.Color colour, float level);
        System.Windows.Media.Color ContrastingBlackOrWhite(System.Windows.Media.Color colour);
        System.Windows.Media.Color NativeFromColour(Colour colour);
        Colour ColourFromNative(System.Windows.Media.Color colour);
    }
}
