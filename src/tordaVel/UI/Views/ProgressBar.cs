/*
 * The app's own progress bar type adds nothing to the base bar; the download row creates it by
 * this name.
 */
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.WPF;

namespace tordaVel.UI.Views
{
    public class ProgressBar : XProgressBar
    {
    }
}
