/*
 * A label type that adds nothing to the base label, so it keeps the base defaults rather than the
 * brand font and colour.
 */
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.WPF;

namespace tordaVel.UI.Views {
    public class TickerLabel : XLabel {
    }
}
