/*
 * Styles list section headers with a white background and a blue bold 17-point title, applied
 * after the base defaults.
 */
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.WPF;

namespace tordaVel.UI.Views
{
    public class ListViewSectionHeader : XListViewSectionHeader
    {
        public override void ConfigureDefaults()
        {
            base.ConfigureDefaults ();

            BackgroundColour = Colour.White;
            TextLabel.Font = BrandFont.ProximaNovaBold (17);
            TextLabel.TextColour = BrandColour.Blue;
        }
    }
}
