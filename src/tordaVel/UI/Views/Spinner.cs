/*
 * A spinner whose colour is set to brand pink after the base defaults are applied.
 */
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.WPF;

namespace tordaVel.UI.Views
{
    public class Spinner : XSpinner
    {
        public override void ConfigureDefaults()
        {
            base.ConfigureDefaults ();
            Colour = BrandColour.Pink;
        }
    }
}
