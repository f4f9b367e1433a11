/*
 * Serves as the base for screens: a WPF Grid that, on each Loaded event, swaps in a fresh
 * container view and runs the lifecycle hooks in a fixed order. On Unloaded it runs the disappear
 * hooks, then the unload hooks. By default the hooks only log. ViewWillAppearShared also sends an
 * analytics screen hit, so overrides need to call base to keep it. The animated flag is always
 * false here. ShowAppInfo shows an alert with version, OS, device and device ID details.
 */
using System;
using System.Net.Http;

using WelbeBex.Xplat.UI;

using System.Windows;
using System.Windows.Controls;
using WelbeBex.Xplat.UI.WPF;
using System.Windows.Media;
using tordaVel.Models;
using WelbeBex.Icons;
using System.Net.Http.Headers;
using tordaVel.UI;
using MahApps.Metro.Controls;
using Plugin.GoogleAnalytics;

namespace tordaVel.UI.Controllers
{
    public abstract class ViewController : Grid, IViewController
    {
        public string Title { get; set; }

        /// <summary>
        /// Replaced on every load; null before the first.
        /// </summary>
        XContainerView view;
        public IContainerView View
        {
            get { return view; }
        }

        public void PresentKeyboard(IView focussedView)
        {

        }

        public void DismissKeyboard()
        {

        }

        /// <summary>
        /// Not set by this class; subclasses use it to push screens.
        /// </summary>
        public NavigationController NavigationController { get; set; }

        public ViewController()
        {
            HorizontalAlignment = HorizontalAlignment.Stretch;
            VerticalAlignment = VerticalAlignment.Stretch;
            Background = WelbeBex.Xplat.UI.Colour.Transparent;

            // Loaded and Unloaded can fire many times over a screen's life, so each appearance
            // reruns the full sequence.
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            // A screen shown again on Back is built afresh: its old content view goes, and the
            // load sequence below runs again.
            if (view != null)
                Children.Remove(view);

            view = new XContainerView();
            Children.Add(view);

            // Order is load, post-load, will-appear, did-appear, with shared before native at each
            // step.
            ViewDidLoadShared();
            ViewDidLoadNative();
            PostViewDidLoadShared();
            PostViewDidLoadNative();
            ViewWillAppearShared(false);
            ViewWillAppearNative(false);
            ViewDidAppearShared(false);
            ViewDidAppearNative(false);
        }

        void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Runs whenever the screen leaves the window, whether covered by a pushed screen or
            // dropped from its navigation stack, so it leaves nothing in the shared bar.
            // Teardown mirrors load in reverse: disappear first, then unload.
            ViewWillDisappearShared(false);
            ViewWillDisappearNative(false);
            ViewDidDisappearShared(false);
            ViewDidDisappearNative(false);
            ViewDidUnloadShared();
            ViewDidUnloadNative();
        }

        #region IViewController implementation

        public virtual void ViewDidLoadShared()
        {
            Log.Verbose("ViewDidLoadShared: " + this);
        }

        public virtual void ViewDidLoadNative()
        {
            Log.Verbose("ViewDidLoadNative: " + this);
        }

        public virtual void ViewDidUnloadNative()
        {
            Log.Verbose("ViewDidUnloadNative: " + this);
        }

        public virtual void PostViewDidLoadShared()
        {
            Log.Verbose("PostViewDidLoadShared: " + this);
        }

        public virtual void PostViewDidLoadNative()
        {
            Log.Verbose("PostViewDidLoadNative: " + this);
        }

        public virtual void ViewWillAppearShared(bool animated)
        {
            Log.Verbose("ViewWillAppearShared: " + this);

            try
            {
                var user = User.AuthenticatedUser;
                if (user != null)
                {
                    // Dimension 1 holds the client type and dimension 2 the client name.
                    GoogleAnalytics.Current.Tracker.SetCustomDimension(1, user.Client.Type == ClientType.Chain ? "Chain" : "Independent");
                    GoogleAnalytics.Current.Tracker.SetCustomDimension(2, user.Client.Name);
                }
                else
                {
                    // Cleared with no user, so the previous user's values are not attached to this
                    // hit.
                    GoogleAnalytics.Current.Tracker.SetCustomDimension(1, null);
                    GoogleAnalytics.Current.Tracker.SetCustomDimension(2, null);
                }

                // Dimension 3 carries the device ID on every hit; SendView records the screen by
                // Title, so Title is set in constructors before loading.
                GoogleAnalytics.Current.Tracker.SetCustomDimension(3, Settings.DeviceID);
                GoogleAnalytics.Current.Tracker.SendView(Title);
            }
            catch (Exception e)
            {
                // A failed analytics call only logs a warning and does not stop the screen from
                // appearing.
                Log.Warning("Couldn't create/send Google Analytics hit.", e);
            }
        }

        public virtual void ViewWillAppearNative(bool animated)
        {
            Log.Verbose("ViewWillAppearNative: " + this);
        }

        public virtual void ViewDidAppearShared(bool animated)
        {
            Log.Verbose("ViewDidAppearShared: " + this);
        }

        public virtual void ViewDidAppearNative(bool animated)
        {
            Log.Verbose("ViewDidAppearNative: " + this);
        }

        public virtual void ViewWillDisappearShared(bool animated)
        {
            Log.Verbose("ViewWillDisappearShared: " + this);
        }

        public virtual void ViewWillDisappearNative(bool animated)
        {
            Log.Verbose("ViewWillDisappearNative: " + this);
        }

        public virtual void ViewDidDisappearShared(bool animated)
        {
            Log.Verbose("ViewDidDisappearShared: " + this);
        }

        public virtual void ViewDidDisappearNative(bool animated)
        {
            Log.Verbose("ViewDidDisappearNative: " + this);
        }

        public virtual void ViewDidUnloadShared()
        {
            Log.Verbose("ViewDidUnloadShared: " + this);
        }

        #endregion

        protected void ShowAppInfo()
        {
            var alert = new Alert();
            alert.Title = Strings.ActionMenuAppInfoLabel;
            // Fills the localized format with version and revision, OS version, device description
            // and device ID, then trims outer whitespace.
            alert.Message = string.Format(Strings.VersionInfoAlertMessage,
                                          AppInfo.DisplayVersion + " (revision " + AppInfo.DisplayRevision + ")",
                                          Host.OperatingSystemVersion,
                                          Host.DeviceDescription,
                                          Settings.DeviceID).Trim();
            alert.PrimaryButton = Strings.OKButtonLabel;
            alert.Open(this);
        }
    }
}
