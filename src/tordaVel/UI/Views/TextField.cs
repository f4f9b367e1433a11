/*
 * The standard text field: white, with a 2-unit MediumKeyline border, corner radius 7, dark grey
 * bold 17-point text and a LightGrey placeholder, all set after the base defaults.
 */
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.WPF;

namespace tordaVel.UI.Views
{
    public class TextField : XTextField
    {
        public override void ConfigureDefaults()
        {
            base.ConfigureDefaults ();
            BorderWidth = 2;
            BorderColour = BrandColour.MediumKeyline;
            CornerRadius = 7;

            BackgroundColour = Colour.White;
            Font = BrandFont.ProximaNovaBold(17);
            TextColour = BrandColour.DarkGrey;

            PlaceholderTextColour = BrandColour.LightGrey;
        }
    }
}
