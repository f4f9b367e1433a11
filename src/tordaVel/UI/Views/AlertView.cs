namespace tordaVel.UI.Views
{
    using WelbeBex.Xplat;
    using WelbeBex.Xplat.UI;

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interop;

    /// <seealso cref="System.Windows.Window"/>
    public class AlertView : Window
    {
        #region Private Fields

        /// <summary>
        /// The open alerts keyed by their owner window.
        /// </summary>
        private static readonly Dictionary<WeakReference<Window>, AlertView> alerts = new Dictionary<WeakReference<Window>, AlertView>();
        private readonly System.Windows.Controls.Label messageLabel;
        private readonly System.Windows.Controls.StackPanel buttonHolder;
        private bool closeViaButton;
        private WelbeBex.Xplat.UI.AlertViewCompletionHandler completion;
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_DLGMODALFRAME = 1;
        private const int SWP_NOSIZE = 1;
        private const int SWP_NOMOVE = 2;
        private const int SWP_NOZORDER = 4;
        private const int SWP_FRAMECHANGED = 32;
        private const uint WM_SETICON = 128;

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hwnd, int index);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hwnd, int index, int newStyle);

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter, int x, int y, int width, int height, uint flags);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam);

        #endregion Private Fields

        #region Private Constructors

        /// <summary>
        /// Constructor only builds the fixed layout; Show refills title, message, buttons and
        /// completion each time it reuses an instance.
        /// </summary>
        private AlertView()
        {
            this.Width = 400;
            this.ResizeMode = ResizeMode.NoResize;
            this.ShowInTaskbar = false;
            this.SizeToContent = SizeToContent.Height;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            var holder = new StackPanel
            {
                Orientation = Orientation.Vertical,
                Margin = new Thickness(15, 15, 15, 15)
            };
            this.Content = holder;

            this.messageLabel = new Label();
            holder.Children.Add(this.messageLabel);

            this.buttonHolder = new System.Windows.Controls.StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                Margin = new Thickness(0, 15, 0, 0)
            };
            holder.Children.Add(this.buttonHolder);
        }

        #endregion Private Constructors

        #region Protected Methods

        /// <summary>
        /// Handles cleanup when the alert is closed.
        /// </summary>
        /// <param name="e">The e.</param>
        protected override void OnClosing(CancelEventArgs e)
        {
            HandleClose(this);
        }

        #endregion Protected Methods

        #region Private Methods

        /// <summary>
        /// Linear search over weak keys; returns null when no open alert belongs to this owner or
        /// its owner has been collected.
        /// </summary>
        private static AlertView FindAlert(Window owner)
        {
            AlertView alert = null;
            foreach (var pair in alerts.Keys)
            {
                    Window window;
                    if (pair.TryGetTarget(out window) && window == owner)
                    {
                        alerts.TryGetValue(pair, out alert);
                        return alert;
                    }
            }
            return null;
        }

        #endregion Private Methods

        #region Public Methods

        /// <summary>
        /// The static method to show a alert.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <param name="title">The title.</param>
        /// <param name="message">The message.</param>
        /// <param name="mode">The mode.</param>
        /// <param name="primaryButtonTitle">The primary button title.</param>
        /// <param name="otherButtonTitles">The other button titles.</param>
        /// <param name="cancellable">if set to <c>true</c> [cancellable].</param>
        /// <param name="completion">The completion.</param>
        public static void Show(Window owner, string title, string message = null, AlertViewMode mode = AlertViewMode.Alert, string primaryButtonTitle = null, string[] otherButtonTitles = null, bool cancellable = false, AlertViewCompletionHandler completion = null)
        {
            // At most one alert exists per owner, so a second Show for the same owner reuses the
            // instance found here.
            var alert = FindAlert(owner);
            if (alert == null)
            {
                alert = new AlertView();
                alerts.Add(new WeakReference<Window>(owner), alert);
            }

            // A new handler is attached on every Show, so a reused alert carries one RemoveIcon
            // subscription per call.
            alert.SourceInitialized += (s, e) => RemoveIcon(alert);

            // Owner is assigned only once, because a reused alert already has this owner set.
            if (alert.Owner == null)
            {
                alert.Owner = owner;
            }
            alert.Title = title;

            // The following code sets the content to have text wrapping on, otherwise the text will remain in one line and make the window expand with the full text contents.
            var tmp = new TextBlock();
            tmp.Text = message;
            tmp.TextWrapping = TextWrapping.WrapWithOverflow;
            alert.messageLabel.Content = tmp;

            alert.completion = completion;

            // Buttons are rebuilt on every Show so a reused alert never keeps stale buttons or
            // handlers.
            alert.buttonHolder.Children.Clear();

            var buttonTitles = new List<string>();
            // A blank or whitespace primary title adds no button, which shifts every other
            // button's index down by one.
            if (!string.IsNullOrWhiteSpace(primaryButtonTitle))
            {
                buttonTitles.Add(primaryButtonTitle);
            }
            if (otherButtonTitles != null)
            {
                buttonTitles.AddRange(otherButtonTitles);
            }
            // The completion gets the index in buttonTitles. The primary title, when present, is
            // index 0 and the other titles follow in order.
            for (int i = 0; i < buttonTitles.Count; i++)
            {
                var button = new Button
                {
                    MinWidth = 60,
                    Padding = new Thickness(12, 5, 12, 6),
                    Content = buttonTitles[i],
                    Margin = new Thickness(10, 0, 0, 0)
                };

                // The loop variable is copied so each click handler reports its own index.
                int buttonIndex = i;
                button.Click += (s, e) =>
                {
                    // The completion runs before Close, and the flag set next stops OnClosing from
                    // also reporting -1.
                    completion?.Invoke(buttonIndex);
                    alert.closeViaButton = true;
                    alert.Close();
                };
                // Inserting at 0 reverses the on-screen order, so the primary button ends up
                // rightmost in the right-aligned row.
                alert.buttonHolder.Children.Insert(0, button);
            }

            // ShowDialog blocks until the alert closes. Exceptions from it are logged and not
            // rethrown, so Show returns normally either way.
            try
            {
                alert.ShowDialog();
            }
            catch (System.Exception e)
            {
                Log.Warning("Exception when showing alert", e);
            }
        }

        /// <summary>
        /// The static method to hide a previously presented alert.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <param name="afterDelay">The after delay.</param>
        public static void Hide(Window owner, double afterDelay = 0)
        {
            // Closing runs OnClosing, which reports -1 to the completion unless a button closed
            // the alert first.
            if (afterDelay > 0)
                Async.DoAfter(afterDelay, owner.Dispatcher, () => FindAlert(owner)?.Close());
            else
                FindAlert(owner)?.Close();
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// The shared code to handle closing an alert view
        /// </summary>
        /// <param name="alertView">The alert view.</param>
        private static void HandleClose(AlertView alertView)
        {
            // If the alert view was closed through one of its buttons the completion handler has been called already.
            // Otherwise we need to call it.
            if (!alertView.closeViaButton)
            {
                // Any close not caused by a button, such as the title bar, Hide or owner shutdown,
                // reports -1.
                alertView.completion?.Invoke(-1);
            }
            // Clearing the completion ensures it runs at most once per Show.
            alertView.completion = null;

            // remove it from the dictionary.
            WeakReference<Window> key = null;
            // The entry is found by value, because the weak key may no longer resolve to its
            // owner.
            foreach (var pair in alerts)
            {
                if (pair.Value == alertView)
                {
                    key = pair.Key;
                    break;
                }
            }
            if (key != null)
            {
                alerts.Remove(key);
            }
        }

        /// <summary>
        /// Removes the icon.
        /// </summary>
        /// <param name="window">The window.</param>
        private static void RemoveIcon(Window window)
        {
            // Get this window's handle
            var helper = new System.Windows.Interop.WindowInteropHelper(window);
            // EnsureHandle makes the handle valid even when this runs before the window is shown.
            helper.EnsureHandle();
            var hwnd = helper.Handle;

            // Change the extended window style to not show a window icon
            int extendedStyle = GetWindowLong(hwnd, GWL_EXSTYLE);
            // The existing extended style bits are kept; only the modal-frame bit is added.
            SetWindowLong(hwnd, GWL_EXSTYLE, extendedStyle | WS_EX_DLGMODALFRAME);

            // Update the window's non-client area to reflect the changes
            SetWindowPos(hwnd, IntPtr.Zero, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOZORDER | SWP_FRAMECHANGED);

        }

        #endregion Private Methods
    }
}
