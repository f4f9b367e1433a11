/*
 * Helpers that open alerts and a text prompt over the native window holding a controller's view.
 * Alerts are placed by looking up the WPF window that contains the view. The download error picks
 * its Open overload by whether the controller is a view controller or a window controller. The
 * text prompt builds a modal WPF window in code and calls back only on confirmation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;
using tordaVel.UI.Controllers;

namespace tordaVel
{
    public static class Extensions
    {
        public static void Open(this Alert alert, ViewController fromViewController)
        {
            // Window.GetWindow finds the WPF window containing the view, which becomes the alert's
            // parent.
            alert.Open(Window.GetWindow(fromViewController.View.AsNative()));
        }

        public static void ShowDownloadError(this IViewController controller)
        {
            // A controller that is neither a ViewController nor a WindowController gets no alert.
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

        /// <summary>
        /// Asks for one line of text in a small modal window over the controller's window. Enter
        /// confirms and Escape cancels; the handler gets the text only when confirmed.
        /// </summary>
        public static void PromptForText(this ViewController controller, string title, string text, Action<string> resultHandler)
        {
            // A null preset text starts the box empty.
            var textBox = new TextBox { Text = text ?? "", Padding = new Thickness(4) };
            var okButton = new Button { Content = Strings.OKButtonLabel, IsDefault = true, MinWidth = 60, Padding = new Thickness(12, 5, 12, 6), Margin = new Thickness(10, 0, 0, 0) };
            var cancelButton = new Button { Content = Strings.CancelButtonLabel, IsCancel = true, MinWidth = 60, Padding = new Thickness(12, 5, 12, 6), Margin = new Thickness(10, 0, 0, 0) };
            // Owner makes the prompt centre on and stay above the controller's window; height
            // follows the content while width is fixed at 400.
            var window = new Window {
                Title = title,
                Width = 400,
                SizeToContent = SizeToContent.Height,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = Window.GetWindow(controller.View.AsNative()),
                Content = new StackPanel {
                    Margin = new Thickness(15),
                    Children = {
                        textBox,
                        new StackPanel {
                            Orientation = Orientation.Horizontal,
                            HorizontalAlignment = HorizontalAlignment.Right,
                            Margin = new Thickness(0, 15, 0, 0),
                            Children = { cancelButton, okButton }
                        }
                    }
                }
            };
            // Setting DialogResult closes the dialog with true; Escape and the close box leave it
            // false or null.
            okButton.Click += (sender, e) => window.DialogResult = true;
            // Selecting the preset text on load lets typing replace it at once.
            window.Loaded += (sender, e) => {
                textBox.Focus();
                textBox.SelectAll();
            };

            // ShowDialog blocks until the window closes, and a null handler is skipped.
            if (window.ShowDialog() == true) {
                resultHandler?.Invoke(textBox.Text);
            }
        }
    }
}
