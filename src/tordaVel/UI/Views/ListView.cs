/*
 * The app's list view, which takes a scroll viewer style by resource key when constructed and
 * shows light blue row separators.
 */
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.WPF;

namespace tordaVel.UI.Views {
    public class ListView : XListView {
        public ListView ()
        {
            // FindResource throws if the key is missing, and a resource of another type leaves the
            // style null.
            Style = FindResource ("ScrollViewerContainerStyle") as System.Windows.Style;
        }

        public override void ConfigureDefaults ()
        {
            base.ConfigureDefaults ();
            HideRowSeparators = false;
            RowSeparatorColour = Colour.FromRGB (92, 214, 255);
        }
    }
}
