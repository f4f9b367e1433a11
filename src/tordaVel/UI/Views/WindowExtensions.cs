/*
 * Extensions that let any WPF Window show or hide its alert by forwarding each argument unchanged
 * to AlertView.
 */
namespace tordaVel.UI.Views
{
    using WelbeBex.Xplat.UI;

    using System.Windows;

    public static class WindowExtensions
    {
        #region Public Methods

        /// <summary>
        /// This blocks until the alert closes, because Show calls ShowDialog. The primary title
        /// gets index 0 even though it is displayed rightmost.
        /// </summary>
        public static void ShowAlert(this Window owner, string title, string message = null, AlertViewMode mode = AlertViewMode.Alert, string primaryButtonTitle = null, string[] otherButtonTitles = null, bool cancellable = false, AlertViewCompletionHandler completion = null)
            => AlertView.Show(owner, title, message, mode, primaryButtonTitle, otherButtonTitles, cancellable, completion);

        /// <summary>
        /// A delay above zero closes the alert later on the owner's dispatcher; otherwise it closes
        /// at once.
        /// </summary>
        public static void HideAlert(this Window owner, double afterDelay = 0)
            => AlertView.Hide(owner, afterDelay);

        #endregion Public Methods
    }
}
