/*
 * A text button for list editing: dark grey with a pink highlight, white bold 16-point text,
 * corner radius 10 and no border.
 */
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.WPF;

namespace tordaVel.UI.Views {
    public class ListEditButton : XTextButton {
        public override void ConfigureDefaults()
        {
            base.ConfigureDefaults ();
            CornerRadius = 10;
            BorderWidth = 0;

            BackgroundColour = BrandColour.DarkGrey;
            HighlightedBackgroundColour = BrandColour.Pink;
            TextColour = Colour.White;
            Font = BrandFont.ProximaNovaBold(16);
        }
    }
}
