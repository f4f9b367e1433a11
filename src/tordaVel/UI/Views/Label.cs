/*
 * The app's default text label, with the regular 14-point brand font and dark text applied after
 * the base defaults.
 */
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.WPF;

namespace tordaVel.UI.Views
{
    public class Label : XLabel
    {
        public override void ConfigureDefaults()
        {
            base.ConfigureDefaults ();

            Font = BrandFont.ProximaNovaRegular (14);
            TextColour = BrandColour.DarkText;
        }
    }
}
