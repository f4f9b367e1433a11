/*
 * A pink badge label with white bold 14-point text anchored to the top left. ConfigureDefaults
 * applies the shared styling first and then fixes the native view at 30 by 20 units.
 */
using MahApps.Metro.Controls;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.WPF;

namespace tordaVel.UI.Views {
    public class DownloadCountBadge : XLabel {
        private void ConfigureDefaultsNative ()
        {
            // The size is set on the native view through the callback, not through the
            // cross-platform properties.
            this.AsNative<XLabel> (view => {
                view.Width = 30;
                view.Height = 20;
            });
        }

        public override void ConfigureDefaults ()
        {
            base.ConfigureDefaults ();

            BackgroundColour = BrandColour.Pink;
            TextColour = Colour.White;
            Font = BrandFont.ProximaNovaBold (14);
            HorizontalGravity = HorizontalGravity.Left;
            VerticalGravity = VerticalGravity.Top;
            ConfigureDefaultsNative ();
        }
    }
}
