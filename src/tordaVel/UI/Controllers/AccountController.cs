/*
 * Shows the signed-in user's account details as a vertical list of header and value labels. It can
 * also add a log-out button to the navigation bar and an edit-account button below the details.
 * ViewDidLoadNative creates the stack panel and the log-out button. PostViewDidLoadShared then
 * fills that panel through the row helpers, so it relies on the native load having run first.
 * Flags on the authenticated user's client can switch off either button, and each unload method
 * detaches the handler that its matching load attached.
 */
using tordaVel.Models;
using tordaVel.UI.Views;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.WPF;
using MUser = tordaVel.Models.User;
using WLabel = tordaVel.UI.Views.Label;

namespace tordaVel.UI.Controllers
{
    public class AccountController : ViewController
    {
        /// <summary>
        /// Vertical panel that holds every row and the edit button; it is created in
        /// ViewDidLoadNative and is null until then.
        /// </summary>
        private StackPanel layout;
        /// <summary>
        /// Stays null when the client disables sign-out, which is what ViewDidUnloadNative checks
        /// before detaching it.
        /// </summary>
        private TextButton logOutButton;
        /// <summary>
        /// Stays null when the client disables account editing, which ViewDidUnloadShared checks
        /// before detaching the handler.
        /// </summary>
        private TextButton editAccountButton;

        public AccountController() : base()
        {
            this.Title = Strings.AccountControllerTitle;
        }

        public override void ViewDidLoadNative()
        {
            base.ViewDidLoadNative();

            // A margin of 15 on all four sides insets the rows from the edges of the view.
            this.layout = new StackPanel()
            {
                Orientation = Orientation.Vertical,
                Margin = new Thickness(15)
            };

            this.View.AsNative<XContainerView>().Children.Add(this.layout);

            // The log-out button is created only when the client allows sign-out, and it goes into
            // the navigation bar rather than into the panel.
            if (!MUser.AuthenticatedUser.Client.DisableSignOut)
            {
                this.logOutButton = this.CreateView<TextButton>(view =>
                {
                    // Both backgrounds are transparent, so highlighting shows only as the text
                    // turning pink.
                    view.BackgroundColour = Colour.Transparent;
                    view.HighlightedBackgroundColour = Colour.Transparent;
                    view.TextColour = BrandColour.MediumText;
                    view.HighlightedTextColour = BrandColour.Pink;
                    view.Text = Strings.AccountLogOutButtonLabel;
                    // A render transform shifts the button 10 units right when drawn without
                    // changing the space the bar's layout gives it.
                    view.RenderTransform = new TranslateTransform()
                    {
                        X = 10
                    };

                    view.Actioned += this.LogOut;

                    // The holder belongs to the navigation controller, not to this controller's
                    // view, so ViewDidUnloadNative removes the button from it explicitly.
                    this.NavigationController.RightBarItemHolder.Children.Add(view);
                });
            }
        }

        public override void ViewDidUnloadNative()
        {
            // The null check covers clients with sign-out disabled, where the button was never
            // created.
            if (this.logOutButton != null)
            {
                this.logOutButton.Actioned -= this.LogOut;
                this.NavigationController.RightBarItemHolder.Children.Remove(this.logOutButton);
            }

            base.ViewDidUnloadNative();
        }

        private void LogOut(object sender, EventArgs e)
        {
            App.Instance.LogOut();
        }

        public override void PostViewDidLoadShared()
        {
            base.PostViewDidLoadShared();

            this.View.BackgroundColour = Colour.White;

            var user = MUser.AuthenticatedUser;
            var client = user.Client;
            var subscription = user.Subscription;

            // Client and user names fall back to an empty string when null; email and phone are
            // passed on as they are.
            this.AddRow(this.CreateHeaderLabel(Strings.AccountCompanyHeaderLabel), this.CreateContentLabel(client.Name ?? string.Empty));
            this.AddRow(this.CreateHeaderLabel(Strings.AccountUserNameHeaderLabel), this.CreateContentLabel(user.FullName ?? string.Empty));
            this.AddRow(this.CreateHeaderLabel(Strings.AccountUserEmailHeaderLabel), this.CreateContentLabel(user.EmailAddress));
            this.AddRow(this.CreateHeaderLabel(Strings.AccountUserPhoneHeaderLabel), this.CreateContentLabel(user.Phone));

            // A present subscription is shown as the monthly type and a missing one as the chain
            // type.
            if (subscription != null)
            {
                this.AddRow(this.CreateHeaderLabel(Strings.AccountSubscriptionTypeHeaderLabel), this.CreateContentLabel(Strings.AccountSubscriptionTypeMonthlyLabel ?? string.Empty));
            }
            else
            {
                this.AddRow(this.CreateHeaderLabel(Strings.AccountSubscriptionTypeHeaderLabel), this.CreateContentLabel(Strings.AccountSubscriptionTypeChainLabel));
            }

            if (user.License != null)
            {
                this.AddRow(this.CreateHeaderLabel(Strings.AccountUserDeviceHeaderLabel), this.CreateContentLabel(user.License.DisplayName));
            }

            // The channel summary appears only with a subscription. Its playlist categories are
            // joined with newlines, so each category takes its own line in a content label that
            // has no line limit.
            if (subscription != null)
            {
                this.AddChannelSummaryRow(this.CreateHeaderLabel(Strings.AccountChannelSummaryHeaderLabel), this.CreateMessageLabel(Strings.AccountChannelSummaryMessage), this.CreateContentLabel(string.Join("\n", subscription.PlaylistCategories)));
            }

            // The edit button is created only when the client allows account editing.
            if (!client.DisableEditAccount)
            {
                this.editAccountButton = this.CreateView<TextButton>(view =>
                {
                    view.BackgroundColour = BrandColour.DarkGrey;
                    view.HighlightedBackgroundColour = BrandColour.Pink;
                    view.TextColour = Colour.White;
                    view.Text = Strings.AccountEditButtonLabel;

                    view.Actioned += this.OnEditAccountActioned;
                });

                // Added after every detail row, so it sits at the bottom of the panel.
                this.AddEditAccountButton(this.editAccountButton);
            }
        }

        public override void ViewDidUnloadShared()
        {
            // Only the handler is detached here; the button itself stays in the panel.
            if (this.editAccountButton != null)
            {
                this.editAccountButton.Actioned -= this.OnEditAccountActioned;
            }

            base.ViewDidUnloadShared();
        }

        /// <summary>
        /// Each row is a header followed directly by its value, and the 8-unit top margin on the
        /// header is the gap between rows.
        /// </summary>
        private void AddRow(WLabel headerLabel, WLabel contentLabel)
        {
            headerLabel.Margin = new Thickness(0, 8, 0, 0);
            this.layout.Children.Add(headerLabel);
            this.layout.Children.Add(contentLabel);
        }

        private void AddChannelSummaryRow(WLabel headerLabel, WLabel messageLabel, WLabel contentLabel)
        {
            headerLabel.Margin = new Thickness(0, 8, 0, 0);
            // Indents the category list by 15 units and leaves 5 units between it and the message
            // above.
            contentLabel.Margin = new Thickness(15, 5, 0, 0);
            this.layout.Children.Add(headerLabel);
            this.layout.Children.Add(messageLabel);
            this.layout.Children.Add(contentLabel);
        }

        private WLabel CreateHeaderLabel(string text)
        {
            return this.CreateView<WLabel>(view =>
            {
                view.Font = BrandFont.CachetMedium(18);
                view.TextColour = BrandColour.Blue;
                view.Text = text;
            });
        }

        private WLabel CreateContentLabel(string text)
        {
            return this.CreateView<WLabel>(view =>
            {
                // Int32.MaxValue removes the line limit so long values wrap in full.
                view.MaximumLines = Int32.MaxValue;
                view.Font = BrandFont.ProximaNovaBold(16);
                view.TextColour = BrandColour.DarkText;
                view.Text = text;
            });
        }

        private WLabel CreateMessageLabel(string text)
        {
            return this.CreateView<WLabel>(view =>
            {
                view.MaximumLines = Int32.MaxValue;
                view.Font = BrandFont.ProximaNovaRegular(14);
                view.TextColour = BrandColour.DarkText;
                view.Text = text;
            });
        }

        private void AddEditAccountButton(TextButton button)
        {
            // A fixed 45-unit height and a 20-unit gap above set the button apart from the last
            // detail row.
            button.Height = 45;
            button.Margin = new Thickness(0, 20, 0, 0);
            this.layout.Children.Add(button);
        }

        /// <summary>
        /// Hands a fixed web address to App.Instance.OpenURL; nothing in this view changes.
        /// </summary>
        private void OnEditAccountActioned(object sender, EventArgs e)
        {
            App.Instance.OpenURL(new Uri("https://www.tordavel.example/login"));
        }
    }
}
