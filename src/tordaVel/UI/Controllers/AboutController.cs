using System;
using System.Windows;
using System.Windows.Controls;
using tordaVel.UI.Views;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.WPF;
using Label = tordaVel.UI.Views.Label;
using Image = WelbeBex.Xplat.UI.Image;

namespace tordaVel.UI.Controllers
{
	public class AboutController : ViewController
	{
		/// <summary>
		/// Counts taps on the main logo since the last toggle. It is reset to zero on reaching
		/// five, so taps 5, 10 and 15 each toggle debug mode.
		/// </summary>
		int tordavelLogoActionCount;

		IImageButton tordavelLogoImage;
		Label versionLabel;
		Label dravoLioLabel;
		IImageButton dravoLioLogoImage;
		Label sellaLorLabel;
		IImageButton sellaLorLogoImage;
		Label welbeBexLabel;
		IImageButton welbeBexLogoImage;
		Label superpoweredLabel;
		IImageButton superpoweredLogoImage;

		TextButton debugModeButton;

		Label copyrightLabel;

		public AboutController()
		{
			Title = Strings.AboutControllerTitle;
		}

		public override void ViewDidLoadNative()
		{
			base.ViewDidLoadNative();

			// The outer stack stretches to the container's height and keeps a 15-unit margin on
			// every side; the full-width items below are added to it from top to bottom.
			var layout = new StackPanel
			{
				Orientation = Orientation.Vertical,
				VerticalAlignment = VerticalAlignment.Stretch,
				Margin = new Thickness(15)
			};
			View.AsNative<XContainerView>().Children.Add(layout);

			// The negative bottom margin of -10 pulls the version label 10 units up toward the
			// logo.
			tordavelLogoImage.AsNative<XImageButton>(view =>
			{
				view.Margin = new Thickness(0, 20, 0, -10);
				layout.Children.Add(view);
			});

			versionLabel.AsNative<XLabel>(view =>
			{
				// The 50-unit bottom margin separates the version line from the credits below it.
				view.Margin = new Thickness(0, 0, 0, 50);
				layout.Children.Add(view);
			});

			dravoLioLabel.AsNative<XLabel>(view => layout.Children.Add(view));

			dravoLioLogoImage.AsNative<XImageButton>(view =>
			{
				view.Margin = new Thickness(0, 0, 0, 35);
				layout.Children.Add(view);
			});

			// The two star columns of 0.5 each split the width equally, so an 800-unit-wide grid
			// gives 400 to each. Each column holds a centred stack with a label above its logo.
			var labelLayout = new LayoutGrid();
			labelLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
			labelLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
			layout.Children.Add(labelLayout);

			var sellaLorLayout = new StackPanel
			{
				Orientation = Orientation.Vertical,
				HorizontalAlignment = HorizontalAlignment.Center
			};
			Grid.SetColumn(sellaLorLayout, 0);
			labelLayout.Children.Add(sellaLorLayout);

			sellaLorLabel.AsNative<XLabel>(view => sellaLorLayout.Children.Add(view));
			sellaLorLogoImage.AsNative<XImageButton>(view => sellaLorLayout.Children.Add(view));

			var welbeBexLayout = new StackPanel
			{
				Orientation = Orientation.Vertical,
				HorizontalAlignment = HorizontalAlignment.Center
			};
			Grid.SetColumn(welbeBexLayout, 1);
			labelLayout.Children.Add(welbeBexLayout);

			welbeBexLabel.AsNative<XLabel>(view => welbeBexLayout.Children.Add(view));
			welbeBexLogoImage.AsNative<XImageButton>(view => welbeBexLayout.Children.Add(view));

			// The button is 45 units tall with a 45-unit gap above it. It stays hidden until the
			// main logo has been tapped five times.
			debugModeButton.AsNative<XTextButton>(view =>
			{
				view.Height = 45;
				view.Margin = new Thickness(0, 45, 0, 0);
				layout.Children.Add(view);
			});

			copyrightLabel.AsNative<XLabel>(view =>
			{
				view.Margin = new Thickness(0, 40, 0, 0);
				layout.Children.Add(view);
			});
		}

		public override void ViewDidLoadShared()
		{
			base.ViewDidLoadShared();

			View.BackgroundColour = Colour.White;

			tordavelLogoImage = this.CreateView<IImageButton>(view =>
			{
				view.Image = Image.FromBundle("logo");
				// Using the same image for the pressed state means the logo does not change when
				// tapped.
				view.HighlightedImage = view.Image;
				view.Actioned += OnTordaVelLogoActioned;
			});

			versionLabel = this.CreateView<Label>(view =>
			{
				view.HorizontalGravity = HorizontalGravity.Center;
				view.Font = BrandFont.ProximaNovaBold(17);
				// Joins the localised prefix and the app version with one space, for example a
				// prefix of "Version" and version 3.2 give "Version 3.2".
				view.Text = string.Format("{0} {1}", Strings.AboutVersion, AppInfo.Version);
			});

			dravoLioLabel = this.CreateView<Label>(view =>
			{
				view.HorizontalGravity = HorizontalGravity.Center;
				view.Font = BrandFont.ProximaNovaBold(10);
				view.Text = Strings.AboutDravoLioLabel;
			});

			dravoLioLogoImage = this.CreateView<IImageButton>(view =>
			{
				view.Image = Image.FromBundle("logo_dravolio");
				view.Actioned += OnOtherLogoActioned;
			});

			sellaLorLabel = this.CreateView<Label>(view =>
			{
				view.HorizontalGravity = HorizontalGravity.Center;
				view.Font = BrandFont.ProximaNovaBold(10);
				view.Text = Strings.AboutSellaLorLabel;
			});

			sellaLorLogoImage = this.CreateView<IImageButton>(view =>
			{
				view.Image = Image.FromBundle("logo_sellalor");
				view.Actioned += OnOtherLogoActioned;
			});

			welbeBexLabel = this.CreateView<Label>(view =>
			{
				view.HorizontalGravity = HorizontalGravity.Center;
				view.Font = BrandFont.ProximaNovaBold(10);
				view.Text = Strings.AboutWelbeBexLabel;
			});

			welbeBexLogoImage = this.CreateView<IImageButton>(view =>
			{
				view.Image = Image.FromBundle("logo_welbebex");
				view.Actioned += OnOtherLogoActioned;
			});

			superpoweredLabel = this.CreateView<Label>(view =>
			{
				view.HorizontalGravity = HorizontalGravity.Center;
				view.Font = BrandFont.ProximaNovaBold(10);
				view.Text = Strings.AboutSuperpoweredLabel;
			});

			superpoweredLogoImage = this.CreateView<IImageButton>(view =>
			{
				view.Image = Image.FromBundle("logo_superpowered");
				view.Actioned += OnOtherLogoActioned;
			});

			debugModeButton = this.CreateView<TextButton>(view =>
			{
				view.BackgroundColour = BrandColour.DarkGrey;
				view.HighlightedBackgroundColour = BrandColour.Pink;
				view.TextColour = Colour.White;
				// Only OnTordaVelLogoActioned unhides this button; nothing in this class hides it
				// again.
				view.IsHidden = true;

				view.Actioned += OnDebugModeButtonActioned;
			});

			copyrightLabel = this.CreateView<Label>(view =>
			{
				view.HorizontalGravity = HorizontalGravity.Center;
				view.Font = BrandFont.ProximaNovaRegular(10);
				view.Text = Strings.AboutCopyrightLabel;
			});
		}

		/// <summary>
		/// Removes each of the six Actioned subscriptions made in ViewDidLoadShared before the base
		/// unload runs, so the views stop calling back into this controller.
		/// </summary>
		public override void ViewDidUnloadShared()
		{
			tordavelLogoImage.Actioned -= OnTordaVelLogoActioned;
			dravoLioLogoImage.Actioned -= OnOtherLogoActioned;
			sellaLorLogoImage.Actioned -= OnOtherLogoActioned;
			welbeBexLogoImage.Actioned -= OnOtherLogoActioned;
			superpoweredLogoImage.Actioned -= OnOtherLogoActioned;

			debugModeButton.Actioned -= OnDebugModeButtonActioned;

			base.ViewDidUnloadShared();
		}

		void OnTordaVelLogoActioned(object sender, EventArgs e)
		{
			tordavelLogoActionCount++;
			// An equality test is enough because the counter is reset as soon as it reaches five,
			// so it never goes past five.
			if (tordavelLogoActionCount == 5)
			{
				tordavelLogoActionCount = 0;
				debugModeButton.IsHidden = false;

				// The toggle runs in the same handler that reveals the button, so the button's
				// text is set before it is first shown.
				ToggleDebugMode();
			}
		}

		void OnOtherLogoActioned(object sender, EventArgs e)
		{
			// Matches the sender by reference against each logo field. If the sender matches none
			// of them, urlString stays null and nothing is opened.
			string urlString = null;

			if (sender == dravoLioLogoImage)
			{
				urlString = "http://music-partner.example";
			}

			if (sender == sellaLorLogoImage)
			{
				urlString = "http://digital-agency.example";
			}

			if (sender == welbeBexLogoImage)
			{
				urlString = "http://app-studio.example";
			}

			if (sender == superpoweredLogoImage)
			{
				urlString = "http://superpowered.com";
			}

			if (urlString != null)
			{
				App.Instance.OpenURL(new Uri(urlString));
			}
		}

		void OnDebugModeButtonActioned(object sender, EventArgs e)
		{
			ToggleDebugMode();
		}

		/// <summary>
		/// Reads the current flag from App.Instance and flips it. It then labels the button with
		/// the action its next press will perform and opens a cancellable alert that reports the
		/// new state.
		/// </summary>
		void ToggleDebugMode()
		{
			if (App.Instance.DebugModeEnabled)
			{
				App.Instance.DebugModeEnabled = false;

				debugModeButton.Text = Strings.AboutDebugModeButtonTitleActivate;

				new Alert
				{
					Title = Strings.AboutDebugModeAlertDeactivatedMessage,
					Mode = AlertViewMode.Success,
					PrimaryButton = Strings.OKButtonLabel,
					Cancellable = true
				}.Open(this);
			}
			else
			{
				App.Instance.DebugModeEnabled = true;

				debugModeButton.Text = Strings.AboutDebugModeButtonTitleDeactivate;

				new Alert
				{
					Title = Strings.AboutDebugModeAlertActivatedMessage,
					Mode = AlertViewMode.Failure,
					PrimaryButton = Strings.OKButtonLabel,
					Cancellable = true
				}.Open(this);
			}
		}
	}
}
