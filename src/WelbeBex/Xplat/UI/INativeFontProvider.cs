/*
 * Loads a WPF Typeface from a directory, family name, face and size.
 */
namespace WelbeBex.Xplat.UI
{
    public interface INativeFontProvider
    {
        System.Windows.Media.Typeface LoadFont(string directory, string familyName, string face, float size);
    }
}
