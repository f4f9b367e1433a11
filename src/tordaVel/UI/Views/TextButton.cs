/*
 * The standard text button: dark grey with a pink highlight, white bold 17-point text, corner
 * radius 7 and no border. It differs from the list edit button only in corner radius and text
 * size.
 */
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.WPF;

namespace tordaVel.UI.Views
{
    public class TextButton : XTextButton
    {
        public override void ConfigureDefaults()
        {
            base.ConfigureDefaults ();
            BorderWidth = 0;
            CornerRadius = 7;

            BackgroundColour = BrandColour.DarkGrey;
            HighlightedBackgroundColour = BrandColour.Pink;
            Font = BrandFont.ProximaNovaBold(17);
            TextColour = Colour.White;
        }
    }
}
