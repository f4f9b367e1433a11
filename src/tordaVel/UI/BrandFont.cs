/*
 * Builds the app's fonts on demand from a family name, a weight name and a point size, returning a
 * new Font on every call.
 */
using WelbeBex.Xplat.UI.WPF;
using WelbeBex.Xplat.UI;

namespace tordaVel.UI
{
    public static class BrandFont
    {
        public static Font CachetMedium (float size) => new Font ("Cachet Std", "Medium", size);

        public static Font ProximaNovaRegular (float size) => new Font ("Proxima Nova", "Regular", size);

        public static Font ProximaNovaBold (float size) => new Font ("Proxima Nova", "Bold", size);
    }
}
