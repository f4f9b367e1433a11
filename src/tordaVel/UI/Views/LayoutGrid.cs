/*
 * A WPF grid with device pixel snapping turned on, so edges fall on whole pixels.
 */
using System.Windows.Controls;

namespace tordaVel.UI.Views
{
    public class LayoutGrid : Grid
    {
        public LayoutGrid ()
        {
            SnapsToDevicePixels = true;
        }
    }
}
