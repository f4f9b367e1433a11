using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.WPF;
using WelbeBex.Xplat.UI.WPF.Native;

namespace tordaVel.UI.Views
{
    /// <summary>
    /// Plain XProgressBar kept as its own type.
    /// </summary>
    public class ProgressBar : XProgressBar
    {
    }
}
