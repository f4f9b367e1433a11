using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;
using tordaVel.UI.Controllers;
using WelbeBex.Xplat.Util;

namespace tordaVel
{
    /// <summary>
    /// Helpers that let alerts open from either kind of controller by resolving the owning WPF
    /// window.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// GetWindow walks up from the view to its host window, so the view must already be
        /// attached to a window.
        /// </summary>
        public static void Open(this Alert alert, ViewController fromViewController)
        {
            alert.Open(System.Windows.Window.GetWindow(fromViewController.View));
        }

        /// <summary>
        /// Any controller that is neither a ViewController nor a WindowController shows nothing.
        /// </summary>
        public static void ShowDownloadError(this IViewController controller)
        {
            if (controller is ViewController viewController) {
                new Alert {
                    Title = Strings.DownloadConnectivityAlertTitle,
                    Message = Strings.DownloadConnectivityAlertMessage,
                    PrimaryButton = Strings.OKButtonLabel
                }.Open(viewController);

            } else if (controller is WindowController windowController) {
                new Alert {
                    Title = Strings.DownloadConnectivityAlertTitle,
                    Message = Strings.DownloadConnectivityAlertMessage,
                    PrimaryButton = Strings.OKButtonLabel
                }.Open(windowController);
            }
        }
    }
}
