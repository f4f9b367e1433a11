/*
 * Gives a top-level window the same lifecycle as a view controller. A MahApps MetroWindow, styled
 * in OnInitialized, hosts a single XContainerView. The WPF Loaded and Unloaded events then drive
 * the load, appear, disappear and unload hooks in a fixed order, running the shared hook before
 * the native hook at each step. Subclasses override these virtual hooks. Each activation of the
 * window uploads tracked statistics and, for the main window, also refreshes playlists.
 */
using System.CodeDom.Compiler;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using MahApps.Metro;
using MahApps.Metro.Controls;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.WPF;

namespace tordaVel.UI.Controllers
{
	public abstract partial class WindowController : MetroWindow, IWindowController
	{
		/// <summary>
		/// The container returned by View. It is null until OnInitialized creates it.
		/// </summary>
		XContainerView view;

		public WindowController()
		{
			InitializeComponent();
		}

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);

			// Applies the blue accent and the dark base theme to this window.
			ThemeManager.ChangeAppStyle(this, ThemeManager.GetAccent("Blue"), ThemeManager.GetAppTheme("BaseDark"));

			Title = "tordaVel";
			WindowStartupLocation = WindowStartupLocation.CenterScreen;
			// Keeps the window at least 960 by 580 units.
			MinWidth = 960;
			MinHeight = 580;
			WindowTransitionsEnabled = false;
			BorderThickness = new Thickness(0);
			GlowBrush = Colour.Black;
			NonActiveGlowBrush = Colour.Black;
			WindowTitleBrush = Colour.White;
			UseLayoutRounding = true;

			Loaded += OnLoaded;
			Unloaded += OnUnloaded;

			// AddChild makes the container the window's content.
			view = new XContainerView();
			AddChild(view);
		}

		void OnLoaded(object sender, RoutedEventArgs e)
		{
			// The title-bar command buttons come from the window template, so they can only be
			// found once the window has loaded. They get a 10-unit right margin.
			var windowCommands = this.FindDescendant<ContentPresenter>("PART_WindowButtonCommands");
			windowCommands.Margin = new Thickness(0, 0, 10, 0);

			// Runs load, post-load and appear in that order, shared hook before native hook at
			// each step, and passes false for animated.
			ViewDidLoadShared();
			ViewDidLoadNative();
			PostViewDidLoadShared();
			PostViewDidLoadNative();

			ViewWillAppearShared(false);
			ViewWillAppearNative(false);
			ViewDidAppearShared(false);
			ViewDidAppearNative(false);
		}

		/// <summary>
		/// Runs disappear and then unload, shared before native. It then detaches both handlers, so
		/// if the window loads again the lifecycle hooks do not run a second time.
		/// </summary>
		void OnUnloaded(object sender, RoutedEventArgs e)
		{
			ViewWillDisappearShared(false);
			ViewWillDisappearNative(false);
			ViewDidDisappearShared(false);
			ViewDidDisappearNative(false);
			ViewDidUnloadShared();
			ViewDidUnloadNative();

			Loaded -= OnLoaded;
			Unloaded -= OnUnloaded;
		}

		public IContainerView View
		{
			get
			{
				return view;
			}
		}

		public void PresentKeyboard(IView focussedView)
		{
		}

		public void DismissKeyboard()
		{
		}

		public NavigationController NavigationController
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// Each shared and native hook in this class only writes a verbose log line naming the hook
		/// and this controller.
		/// </summary>
		public virtual void ViewDidLoadNative()
		{
			Log.Verbose("ViewDidLoadNative: " + this);
		}

		public virtual void ViewDidUnloadNative()
		{
			Log.Verbose("ViewDidUnloadNative: " + this);
		}

		public virtual void PostViewDidLoadNative()
		{
			Log.Verbose("PostViewDidLoadNative: " + this);
		}

		public virtual void ViewWillAppearNative(bool animated)
		{
			Log.Verbose("ViewWillAppearNative: " + this);
		}

		public virtual void ViewWillDisappearNative(bool animated)
		{
			Log.Verbose("ViewWillDisappearNative: " + this);
		}

		public virtual void ViewDidAppearNative(bool animated)
		{
			Log.Verbose("ViewDidAppearNative: " + this);
		}

		public virtual void ViewDidDisappearNative(bool animated)
		{
			Log.Verbose("ViewDidDisappearNative: " + this);
		}

		public void ShowAppInfo()
		{
			// The message combines the version with its revision, for example "2.1 (revision 57)",
			// together with the OS version, device description and device ID. Trim strips
			// whitespace from both ends of the formatted text.
			var alert = new Alert()
			{
				Title = Strings.ActionMenuAppInfoLabel,
				Message = string.Format(Strings.VersionInfoAlertMessage, AppInfo.DisplayVersion + " (revision " + AppInfo.DisplayRevision + ")", Host.OperatingSystemVersion, Host.DeviceDescription, Settings.DeviceID).Trim(),
				PrimaryButton = Strings.OKButtonLabel
			};

			alert.Open(this);
		}

		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);

			DidBecomeActive();
		}

		/// <summary>
		/// Runs on every activation. Tracked events are uploaded each time, but playlists are
		/// refreshed, with false, only when this window is a MainWindowController.
		/// </summary>
		public void DidBecomeActive()
		{
			StatisticsManager.Instance.UploadTrackedEvents();

			if (this is MainWindowController)
			{
				PlaylistManager.Instance.RefreshPlaylists(false);
			}
		}

		public virtual void ViewDidLoadShared()
		{
			Log.Verbose("ViewDidLoadShared: " + this);
		}

		public virtual void PostViewDidLoadShared()
		{
			Log.Verbose("PostViewDidLoadShared: " + this);
		}

		public virtual void ViewWillAppearShared(bool animated)
		{
			Log.Verbose("ViewWillAppearShared: " + this);
		}

		public virtual void ViewDidAppearShared(bool animated)
		{
			Log.Verbose("ViewDidAppearShared: " + this);
		}

		public virtual void ViewWillDisappearShared(bool animated)
		{
			Log.Verbose("ViewWillDisappearShared: " + this);
		}

		public virtual void ViewDidDisappearShared(bool animated)
		{
			Log.Verbose("ViewDidDisappearShared: " + this);
		}

		public virtual void ViewDidUnloadShared()
		{
			Log.Verbose("ViewDidUnloadShared: " + this);
		}
	}
}
