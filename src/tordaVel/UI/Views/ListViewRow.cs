/*
 * The base row for the app's lists. Each ConfigureDefaults call sets a blue background that
 * darkens by one shade when highlighted, a white bold title, grey detail text and a new 22-unit
 * chevron image as the accessory. Subclasses replace or remove that accessory after calling the
 * base.
 */
using System.Windows;
using System.Windows.Media;
using WelbeBex.Icons;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.WPF;

namespace tordaVel.UI.Views
{
    public class ListViewRow : XListViewRow
    {
        /// <summary>
        /// Built once and shared by every row through this static field.
        /// </summary>
        public static readonly Image DefaultDisclosureImage = (Image)Icon.Image ("chevron-right", 20, (Color)Colour.White);

        public override void ConfigureDefaults()
        {
            base.ConfigureDefaults ();

            BackgroundColour = BrandColour.Blue;
            HighlightedBackgroundColour = BrandColour.Blue.DarkerShade(1);

            TextLabel.Font = BrandFont.ProximaNovaBold (17);
            TextLabel.TextColour = Colour.White;

            DetailTextLabel.Font = BrandFont.ProximaNovaRegular (14);
            DetailTextLabel.TextColour = BrandColour.DarkGrey;

            AccessoryView = this.CreateView<IImageView> (view => {
                view.ScaleMode = ImageScaleMode.Uniform;
                view.Image = DefaultDisclosureImage;
                view.AsNative ().Width = 22;
            });
        }
    }
}
