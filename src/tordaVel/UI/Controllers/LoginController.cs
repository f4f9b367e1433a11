/*
 * Drives the login window. It builds the branding and form views, then runs a login through these
 * steps: an update check, a bounded wait for the device location, authentication against the API
 * with a fallback to a cached offline user, and a location lockout check before handing over to
 * the main app. ViewDidLoadShared creates the cross-platform views and wires their events,
 * ViewDidLoadNative places those same views into WPF grids, and PostViewDidLoadShared either
 * starts a login with saved credentials or reveals the info button. StartLogin and ContinueLogin
 * run as a chain of async void calls, and ContinueLogin reschedules itself while it waits for a
 * location. The login button, spinner and saved credentials are shared state that the exit paths
 * of that chain reset or restore.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using MahApps.Metro;
using MahApps.Metro.Controls;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.WPF;
using tordaVel.Models;
using Image = WelbeBex.Xplat.UI.Image;
using Point = System.Windows.Point;
using Size = WelbeBex.Xplat.UI.Size;
using TextChangedEventArgs = WelbeBex.Xplat.UI.TextChangedEventArgs;
using Label = tordaVel.UI.Views.Label;
using LayoutGrid = tordaVel.UI.Views.LayoutGrid;
using Spinner = tordaVel.UI.Views.Spinner;
using TextButton = tordaVel.UI.Views.TextButton;
using TextField = tordaVel.UI.Views.TextField;

namespace tordaVel.UI.Controllers
{
	public class LoginController : WindowController
	{
		/// <summary>
		/// Both the brand logo and the client logo are sized to this, so they occupy the same box
		/// in the branding row.
		/// </summary>
		private readonly Size logoSize = new Size(205, 80);
		private readonly int formWidth = 220;
		private readonly int fieldHeight = 45;
		/// <summary>
		/// Height of the bottom row of the outer grid. The info button is also pushed down by this
		/// amount, so it starts just below that row.
		/// </summary>
		private readonly int infoButtonHeight = 53;

		private LayoutGrid brandingLayout;
		/// <summary>
		/// Ticks of the moment ContinueLogin first started waiting for a location; zero means no
		/// wait has started. Nothing in this class resets it, so a later attempt in the same window
		/// measures from the first wait's start.
		/// </summary>
		private long locationRetrievalStartTime;

		private IImageView logoView;
		private IImageView clientLogoView;
		private ILabel taglineLabel;
		private ILabel formCaptionLabel;
		private ITextField usernameField;
		private ITextField passwordField;
		private ITextButton loginButton;
		private ISpinner loginProgressIndicator;
		private ITextButton infoButton;

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);

			ThemeManager.ChangeAppStyle(this, ThemeManager.GetAccent("Yellow"), ThemeManager.GetAppTheme("BaseLight"));

			this.TitlebarHeight = 60;
			this.ShowMinButton = false;
			this.ShowMaxRestoreButton = false;
		}

		/// <summary>
		/// Relies on ViewDidLoadShared having already assigned the view fields, since each AsNative
		/// call below dereferences one of them.
		/// </summary>
		public override void ViewDidLoadNative()
		{
			base.ViewDidLoadNative();

			this.View.BackgroundColour = BrandColour.Blue;

			LayoutGrid layout = new LayoutGrid();

			// Outer grid has a fixed 150-unit branding row, a star row that gives the form the
			// remaining height, and a bottom row for the info button.
			layout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(150) });
			layout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
			layout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(infoButtonHeight) });

			this.View.AsNative<XContainerView>().Children.Add(layout);

			this.brandingLayout = new LayoutGrid()
			{
				Background = Colour.White
			};

			this.brandingLayout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(80) });
			this.brandingLayout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
			
			Grid.SetRow(this.brandingLayout, 0);
			layout.Children.Add(this.brandingLayout);

			this.logoView.AsNative<XImageView>((view) =>
			{
				view.Width = this.logoSize.Width;
				view.Height = this.logoSize.Height;

				Grid.SetRow(view, 0);
				this.brandingLayout.Children.Add(view);
			});

			// The client logo shares row 0 and its size with the brand logo and starts fully
			// transparent. PresentClientLogo later fades it in while the brand logo shrinks away.
			this.clientLogoView.AsNative<XImageView>((view) =>
			{
				view.Opacity = 0;
				view.Width = this.logoSize.Width;
				view.Height = this.logoSize.Height;

				Grid.SetRow(view, 0);
				this.brandingLayout.Children.Add(view);
			});

			this.taglineLabel.AsNative<XLabel>((view) =>
			{
				view.Margin = new Thickness(0, 10, 0, 15);
				view.HorizontalGravity = HorizontalGravity.Center;

				Grid.SetRow(view, 1);
				this.brandingLayout.Children.Add(view);
			});

			LayoutGrid formLayout = new LayoutGrid()
			{
				Width = 250
			};

			// Four auto-sized rows, filled in order by the caption, the username field, the
			// password field and the button holder.
			formLayout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(0, GridUnitType.Auto) });
			formLayout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(0, GridUnitType.Auto) });
			formLayout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(0, GridUnitType.Auto) });
			formLayout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(0, GridUnitType.Auto) });

			Grid.SetRow(formLayout, 1);
			layout.Children.Add(formLayout);

			this.formCaptionLabel.AsNative<XLabel>((view) =>
			{
				view.Margin = new Thickness(0, 15, 0, 0);

				Grid.SetRow(view, 0);
				formLayout.Children.Add(view);
			});

			this.usernameField.AsNative<XTextField>((view) =>
			{
				view.Margin = new Thickness(0, 5, 0, 0);
				view.Height = this.fieldHeight;

				Grid.SetRow(view, 1);
				formLayout.Children.Add(view);
			});

			this.passwordField.AsNative<XTextField>((view) =>
			{
				view.Margin = new Thickness(0, 5, 0, 0);
				view.Height = this.fieldHeight;

				Grid.SetRow(view, 2);
				formLayout.Children.Add(view);
			});

			// The button and the spinner go into the same single cell, so the right-aligned
			// spinner sits over the right end of the login button.
			LayoutGrid buttonHolder = new LayoutGrid();

			Grid.SetRow(buttonHolder, 3);
			formLayout.Children.Add(buttonHolder);

			this.loginButton.AsNative<XTextButton>((view) =>
			{
				view.Height = this.fieldHeight;
				view.Margin = new Thickness(0, 5, 0, 0);

				buttonHolder.Children.Add(view);
			});

			this.loginProgressIndicator.AsNative<XSpinner>((view) =>
			{
				view.Width = 30;
				view.Height = 30;
				view.Margin = new Thickness(0, 5, 8, 0);
				view.HorizontalAlignment = HorizontalAlignment.Right;

				buttonHolder.Children.Add(view);
			});

			this.infoButton.AsNative<XTextButton>((view) =>
			{
				// A starting offset equal to the row height places the button just below its row.
				// PresentInfoButton animates this Y back to 0 to slide it in.
				view.RenderTransform = new TranslateTransform(0, this.infoButtonHeight);

				Grid.SetRow(view, 2);
				layout.Children.Add(view);
			});
		}

		/// <summary>
		/// Only restores a minimised window; it does not activate it or bring it to the front.
		/// </summary>
		private void FocusLoginWindow()
		{
			if (this.WindowState == WindowState.Minimized)
				this.WindowState = WindowState.Normal;
		}

		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			switch (e.Key)
			{
				// Return starts a login only while the login button is enabled. StartLogin clears
				// that state, and OnTextFieldChanged sets it only when both fields are non-blank.
				// Every other key goes to the base handler.
				case Key.Return:
					if (this.loginButton.IsEnabled)
						this.StartLogin();

					break;

				default:
					base.OnPreviewKeyDown(e);
					break;
			}
		}

		private void PresentInfoButton()
		{
			// IsHidden is cleared before animating so the slide from the offset set in
			// ViewDidLoadNative is visible. The animation sets only To, so it starts from the
			// current offset.
			this.infoButton.AsNative<XTextButton>((view) =>
			{
				view.IsHidden = false;

				DoubleAnimation animation = new DoubleAnimation()
				{
					To = 0,
					Duration = new Duration(TimeSpan.FromSeconds(0.3))
				};

				view.RenderTransform.BeginAnimation(TranslateTransform.YProperty, animation);
			});
		}

		private void PresentClientLogo()
		{
			Duration animationDuration = new Duration(TimeSpan.FromSeconds(0.3));

			this.logoView.AsNative<XImageView>((view) =>
			{
				// Position of the logo's top-left corner in window coordinates, read before the
				// new transform replaces the old one.
				Point location = view.TransformToAncestor(this).Transform(new Point(0, 0));

				TranslateTransform translate = new TranslateTransform(0, 0);
				ScaleTransform scale = new ScaleTransform(1, 1, 0, 0);

				TransformGroup transformGroup = new TransformGroup();

				// Translate is added before scale, so a point p ends at (p + t) × 0.5 once the
				// animations finish. With the translate target set to -2 × location plus a
				// constant, the logo's corner lands at half that constant in window coordinates
				// whatever its start. For example, location.X = 100 animates X to -158, which
				// gives -79 relative to the logo, so the corner ends at 100 - 79 = 21.
				transformGroup.Children.Add(translate);
				transformGroup.Children.Add(scale);

				view.RenderTransform = transformGroup;

				translate.BeginAnimation(TranslateTransform.XProperty, new DoubleAnimation((-location.X * 2) + 42, animationDuration));
				translate.BeginAnimation(TranslateTransform.YProperty, new DoubleAnimation((-location.Y * 2) + 23, animationDuration));

				scale.BeginAnimation(ScaleTransform.ScaleXProperty, new DoubleAnimation(0.5, animationDuration));
				scale.BeginAnimation(ScaleTransform.ScaleYProperty, new DoubleAnimation(0.5, animationDuration));
			});

			this.clientLogoView.AsNative<XImageView>((view) =>
			{
				// Fades in over the same 0.3 seconds as the brand logo's move and shrink, showing
				// whatever image ShowMainApp assigned.
				view.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(1, animationDuration));
			});
		}

		/// <summary>
		/// Creates every cross-platform view that ViewDidLoadNative places, and subscribes the
		/// text, login and info handlers that ViewDidUnloadShared later removes.
		/// </summary>
		public override void ViewDidLoadShared()
		{
			base.ViewDidLoadShared();

			this.logoView = this.CreateView<IImageView>((view) =>
			{
				view.Image = Image.FromBundle("logo");
			});
				
			this.clientLogoView = this.CreateView<IImageView>((view) =>
			{
				view.ScaleMode = ImageScaleMode.Fit;
			});
				
			this.taglineLabel = this.CreateView<Label>((view) =>
			{
				view.Font = BrandFont.ProximaNovaBold(16);
				view.Text = Strings.Tagline;
			});
				
			this.formCaptionLabel = this.CreateView<Label>((view) =>
			{
				view.Font = BrandFont.CachetMedium(17);
				view.TextColour = Colour.White;
				view.Text = Strings.LoginFormCaption;
			});
				
			this.usernameField = this.CreateView<TextField>((view) =>
			{
				view.PlaceholderText = Strings.LoginUsernameFieldPlaceholder;
				view.TextChanged += this.OnTextFieldChanged;
			});
				
			this.passwordField = this.CreateView<TextField>((view) =>
			{
				view.PlaceholderText = Strings.LoginPasswordFieldPlaceholder;
				view.IsMasked = true;
				view.TextChanged += this.OnTextFieldChanged;
			});
				
			this.loginButton = this.CreateView<TextButton>((view) =>
			{
				// Starts disabled; OnTextFieldChanged enables it once both fields hold non-blank
				// text.
				view.IsEnabled = false;
				view.Text = Strings.LoginButtonLabelDefault;
				view.Actioned += this.OnLoginButtonActioned;
			});
				
			this.loginProgressIndicator = this.CreateView<Spinner>((view) =>
			{
					
			});
				
			this.infoButton = this.CreateView<TextButton>((view) =>
			{
				// Stays hidden until PostViewDidLoadShared finds no saved credentials to log in
				// with.
				view.IsHidden = true;
				view.CornerRadius = 0;
				view.BackgroundColour = BrandColour.Pink;
				view.HighlightedBackgroundColour = BrandColour.Pink.DarkerShade();
				view.TextColour = Colour.White;
				view.Text = Strings.LoginInfoButtonLabel;

				view.Actioned += this.OnInfoButtonActioned;
			});
		}

		public override void PostViewDidLoadShared()
		{
			base.PostViewDidLoadShared();

			// Monitoring starts here so a location may already be known when ContinueLogin reads
			// it; ContinueLogin stops it again.
			LocationManager.Provider.StartMonitoringLocation();

			string username = Settings.Username;
			string password = Settings.Password;

			// ContinueLogin clears both settings before authenticating and writes them back only
			// once a user is accepted. When both are present, the login runs without user input
			// and the info button stays hidden.
			if (username != null && password != null)
			{
				this.usernameField.Text = username;
				this.passwordField.Text = password;

				this.StartLogin();
			}
			else
			{
				this.FocusLoginWindow();
				this.PresentInfoButton();
			}
		}

		public override void ViewDidUnloadShared()
		{
			// Removes the four subscriptions added in ViewDidLoadShared before the base unload
			// runs.
			this.loginButton.Actioned -= this.OnLoginButtonActioned;

			this.usernameField.TextChanged -= this.OnTextFieldChanged;
			this.passwordField.TextChanged -= this.OnTextFieldChanged;

			this.infoButton.Actioned -= this.OnInfoButtonActioned;
				
			base.ViewDidUnloadShared();
		}

		private void OnLoginButtonActioned(object sender, EventArgs e)
		{
			this.StartLogin();
		}

		/// <summary>
		/// Runs the update check and decides whether the login may go on. If fetching update info
		/// fails, updateAction stays null and the login falls through to ContinueLogin. Any other
		/// exception in this method is logged and also continues the login.
		/// </summary>
		private async void StartLogin()
		{
			this.DismissKeyboard();

			this.loginButton.Text = Strings.LoginButtonLabelActive;
			this.loginButton.IsEnabled = false;

			this.loginProgressIndicator.Start();

			try
			{
				string updateAction = null;

				try
				{
					Log.Info("Checking update info via the API…");
					updateAction = (await HTTPClient.GetUpdateInfo()).GetString("action");
					Log.Info($"Update action is {updateAction}.");
				}
				catch (Exception ex)
				{
					Log.Warning(@"Error loading update info from API. Possibly offline? See exception. Continuing anyway.", ex);
				}

				// Mandatory upgrade: closing the alert opens the store page and resets the button
				// and spinner, and the login does not proceed.
				if (updateAction == "Upgrade")
				{
					Log.Info("Displaying mandatory upgrade alert & download link.");

					new Alert()
					{
						Title = Strings.NewVersionAlertTitle,
						Message = Strings.NewVersionAlertMessageForce,
						PrimaryButton = Strings.NewVersionAlertButtonLabelUpgradeNow,
						Closed = delegate (int button)
						{
							App.Instance.OpenURL(App.Instance.AppStoreURL);

							this.loginProgressIndicator.Stop();

							this.loginButton.Text = Strings.LoginButtonLabelDefault;
							this.loginButton.IsEnabled = true;
						}
					}.Open(this);
				}
				else if (updateAction == "Warning")
				{
					Log.Info("Displaying optional upgrade warning alert & download link.");

					new Alert()
					{
						Title = Strings.NewVersionAlertTitle,
						Message = Strings.NewVersionAlertMessageWarning,
						PrimaryButton = Strings.NewVersionAlertButtonLabelUpgradeNow,
						SecondaryButtons = new Alert.Button[] { Strings.NewVersionAlertButtonLabelUpgradeLater },
						Closed = delegate (int button)
						{
							// Button 0 is the primary Upgrade Now button. Any other result, such
							// as the Later button, carries on with the login.
							if (button == 0)
							{
								App.Instance.OpenURL(App.Instance.AppStoreURL);

								this.loginProgressIndicator.Stop();

								this.loginButton.Text = Strings.LoginButtonLabelDefault;
								this.loginButton.IsEnabled = true;
							}
							else
							{
								this.ContinueLogin();
							}
						}

					}.Open(this);
				}
				else
				{
					this.ContinueLogin();
				}
			}
			catch (Exception ex)
			{
				Log.Error(@"Update check unexpectedly failed. See exception. Continuing login anyway.", ex);
				this.ContinueLogin();
			}
		}

		/// <summary>
		/// Gets a location, authenticates, applies the offline fallback and the location lockout,
		/// then shows the main app. While no location is known and access isn't denied, it
		/// reschedules itself every 0.25 seconds until the wait window has passed. As a result, one
		/// login can run this method several times.
		/// </summary>
		private async void ContinueLogin()
		{
			Log.Info("Trying to ascertain device location.");

			Location? location = LocationManager.Provider.CurrentLocation;
			AuthorisationStatus locationAuthStatus = LocationManager.Provider.AuthorisationStatus;

			if (locationAuthStatus == AuthorisationStatus.Denied)
			{
				Log.Warning("Access to location services auth status has been denied.");
			}
			else
			{
				if (!location.HasValue)
				{
					// An undetermined authorisation waits 10 seconds; any other status that isn't
					// denied waits BuildConfig.LocationServicesWait.
					TimeSpan waitTime = locationAuthStatus == AuthorisationStatus.NotDetermined ? TimeSpan.FromSeconds(10) : BuildConfig.LocationServicesWait;

					Log.Info($"No location yet - we're going to wait for a maximum of {waitTime.TotalSeconds} seconds.");

					TimeSpan waitStride = TimeSpan.FromSeconds(0.25);

					if (this.locationRetrievalStartTime == 0)
						this.locationRetrievalStartTime = DateTimeOffset.Now.Ticks;

					long currentTime = DateTimeOffset.Now.Ticks;

					// Worked example: with a 10-second wait and 3 seconds elapsed since the first
					// pass, 7 seconds remain. The method then schedules another try in 0.25
					// seconds and returns. Once 10 seconds have elapsed, it falls through and
					// continues without a location.
					if (currentTime - this.locationRetrievalStartTime < waitTime.Ticks)
					{
						TimeSpan remainingWaitTime = TimeSpan.FromTicks(waitTime.Ticks - (currentTime - this.locationRetrievalStartTime));

						Log.Info("No location. Trying again for anther " + remainingWaitTime.TotalSeconds.ToString("n1") + " seconds, then giving up.");

						WelbeBex.Xplat.Async.DoAfter(waitStride, this.ContinueLogin);
						return;
					}
				}
			}

			// Reached on a denied status, a known location or a timed-out wait; monitoring stops
			// in each case.
			LocationManager.Provider.StopMonitoringLocation();

			if (location.HasValue)
			{
				Log.Info($"Current device location is {location}.");

				// Send them with each subsequent API request
				HTTPClient.UpdateLocationHeader(location.Value);
			}
			else
			{
				Log.Info("No device location could be ascertained. Continuing anyway.");
			}

			// Authenticate user
			User user = null;
			User cachedUser = null;

			// Saved credentials are cleared before the request, so a failed authentication leaves
			// none behind for an automatic login.
			try
			{
				// Reset settings
				Settings.Username = null;
				Settings.Password = null;

				Log.Info("Authenticating user with API…");
				user = await User.Authenticate(this.usernameField.Text, this.passwordField.Text);

				// A null user is turned into a FriendlyError with code 404. That sends it through
				// the same cached-user fallback as other API failures rather than the 401 path.
				if (user == null)
				{
					Log.Warning("API couldn't find user. Showing alert.");
					throw new FriendlyError(Strings.LoginFailureAlertMessageNoMatchingUser, null, 404);
				}
			}
			catch (FriendlyError ex)
			{
				// Only FriendlyError is handled here. Any code other than 401 allows an offline
				// login with the cached user. A 401 means the credentials were rejected, so the
				// cached user is not tried.
				string alertMessage = Strings.LoginFailureAlertMessageDefault;
				bool hasValidCachedUser = true;

				// See if we have a cached user available
				cachedUser = User.CachedUser;

				Log.Warning("User failed to authenticate with the API. See exception data & following logs for details.", ex);

				if (ex.Code == 401) // 401 Unauthorized - credentials incorrect
				{
					hasValidCachedUser = false;

					alertMessage = ex.Message ?? Strings.LoginFailureAlertMessageNoMatchingUser;

					Log.Warning($"Bad credentials, showing alert '{alertMessage}'.");
				}

				if (hasValidCachedUser)
				{
					// Ensure it's a match with the form, password too
					if (cachedUser != null && cachedUser.Username != null && cachedUser.Username.Equals(this.usernameField.Text) && cachedUser.IsPassword(this.passwordField.Text))
					{
						// Reached only when the cached user's username equals the typed one
						// exactly and IsPassword accepts the typed password. A maximum of zero or
						// less disables the age limit, and a cached user with no recorded
						// successful login also passes. Example: a last login 10 days ago with a
						// maximum of 7 gives a cutoff already in the past, so the cached login is
						// refused with the formatted message.
						int maxOfflineDays = cachedUser.Client.MaximumUserCredentialCacheDays;

						Log.Info($"We have a cached user. Max cache time is set to {maxOfflineDays} days. Checking validity…");

						if (maxOfflineDays > 0)
						{
							// See if this user was ever logged in successfully, and for how long (since they'll be offline & API can't authenticate)
							if (cachedUser.LastSuccessfulLogin.HasValue)
							{
								if ((cachedUser.LastSuccessfulLogin.Value.AddDays(maxOfflineDays)) < DateTimeOffset.Now)
								{
									alertMessage = string.Format(Strings.LoginFailureAlertMessageMaxOfflineDaysElapsed, maxOfflineDays);
									hasValidCachedUser = false;

									Log.Warning($"Cached user too old, last login was {Log.ToLogTime(cachedUser.LastSuccessfulLogin.Value)}. Showing alert '{alertMessage}'.");
								}
							}
						}

						if (hasValidCachedUser)
							Log.Info("Cached user is still valid.");
					}
					else
					{
						hasValidCachedUser = false;

						if (cachedUser == null || cachedUser.Username == null)
							Log.Warning("No cached user. No cached login allowed.");
						else
							Log.Warning("Cached user found, but username or password doesn't match the form. No cached login allowed.");
					}
				}

				// Every refusal resets to the logged-out state: no authenticated user, no saved
				// credentials, and the form ready for another attempt. It then shows the chosen
				// message.
				if (!hasValidCachedUser)
				{
					// No match
					cachedUser = null;

					User.SetAuthenticatedUser(null, false);

					// Reset settings
					Settings.Username = null;
					Settings.Password = null;

					this.FocusLoginWindow();

					this.loginProgressIndicator.Stop();

					this.loginButton.Text = Strings.LoginButtonLabelDefault;
					this.loginButton.IsEnabled = true;

					new Alert()
					{
						Title = Strings.LoginFailureAlertTitle,
						Message = alertMessage,
						PrimaryButton = Strings.OKButtonLabel
					}.Open(this);

					return;
				}
			}

			Log.Info("We have a valid user, via " + (cachedUser != null ? "a cached login" : "the API") + ".");

			// Credentials are saved before the lockout check below, so they stay saved even when
			// that check stops the login.
			Settings.Username = this.usernameField.Text;
			Settings.Password = this.passwordField.Text;

			bool forcePlaylistRefresh = false;

			// user is set only by a successful API call; a cached login leaves it null, which
			// selects the offline branch.
			if (user != null)
			{
				// API authenticated. The last remembered user is read before this one replaces it,
				// to tell whether the library belongs to someone else.
				cachedUser = User.CachedUser;
				User.SetAuthenticatedUser(user, true);

				if (cachedUser != null)
				{
					// Check cached user - if different, reset database
					if (cachedUser.ID != user.ID)
					{
						Log.Warning("Different user from last successful login - resetting playlist database.");

						// The reset depends on IDs, not usernames. A login with no cached user
						// keeps the database and does not force a refresh.
						DatabaseManager.Instance.ResetDatabase();

						forcePlaylistRefresh = true;

						PlaylistManager.Instance.PostChangeEvent();
					}
				}
			}
			else if (cachedUser != null)
			{
				// Offline cache login
				User.SetAuthenticatedUser(cachedUser, false);

				// Assigned so the log line below reports the offline user.
				user = cachedUser;
			}

			Log.Info($"User info: {user}.");

			// Runs after authentication because the lockout setting belongs to the authenticated
			// user's client. When lockout is on, any status other than Authorised blocks,
			// including NotDetermined.
			if (LocationManager.Provider.AuthorisationStatus != AuthorisationStatus.Authorised && User.AuthenticatedUser.Client.EnableLocationLockout)
			{
				Log.Warning("Location services haven't been authorised, and location lockout is active for this client. Letting user know they can't continue.");

				this.loginButton.Text = Strings.LoginButtonLabelDefault;
				this.loginButton.IsEnabled = true;

				this.loginProgressIndicator.Stop();

				string settingsLink = Strings.LoginLocationServicesDisabledAlertMessageSettingsWindows;

				this.FocusLoginWindow();

				new Alert()
				{
					Title = Strings.LoginLocationServicesDisabledAlertTitle,
					Message = string.Format(Strings.LoginLocationServicesDisabledAlertMessage, settingsLink),
					PrimaryButton = Strings.OKButtonLabel

				}.Open(this);

				return;
			}

			Log.Info("All done, presenting main app UI.");

			this.ShowMainApp(forcePlaylistRefresh);
		}

		/// <summary>
		/// Runs on every edit of either field; text made only of whitespace counts as empty.
		/// </summary>
		private void OnTextFieldChanged(object sender, TextChangedEventArgs e)
		{
			if (string.IsNullOrWhiteSpace(this.usernameField.Text) || string.IsNullOrWhiteSpace(this.passwordField.Text))
			{
				this.loginButton.IsEnabled = false;
			}
			else
			{
				this.loginButton.IsEnabled = true;
			}
		}

		private void ShowMainApp(bool forcePlaylistRefresh)
		{
			// Without a client logo the brand logo stays in place and no animation runs.
			byte[] clientLogo = User.AuthenticatedUser.Client.LogoImage;

			if (clientLogo != null)
			{
				this.clientLogoView.Image = Image.FromData(clientLogo, 2);
				this.PresentClientLogo();
			}

			// Show success
			this.loginButton.Text = Strings.LoginButtonLabelSuccess;
			this.loginButton.IsEnabled = false;

			// The spinner keeps running through the delay. The playlist refresh, forced when a
			// different user's database was reset, starts before the main app is presented.
			WelbeBex.Xplat.Async.DoAfter(1, () =>
			{
				// Just a moment of delay for the effect
				this.loginProgressIndicator.Stop();

				PlaylistManager.Instance.RefreshPlaylists(forcePlaylistRefresh);
				App.Instance.PresentMainApp();
			});
		}

		/// <summary>
		/// Opens a fixed external page. The button behind it is revealed only when
		/// PostViewDidLoadShared found no saved credentials.
		/// </summary>
		private void OnInfoButtonActioned(object sender, EventArgs e)
		{
			App.Instance.OpenURL(new Uri("http://music-vendor.example/get?fromApp=tordaVel"));
		}
	}
}
