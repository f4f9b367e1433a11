/*
 * Builds a contact screen with a phone number and email address shown as tappable rows, plus a
 * message form that is sent through HTTPClient. ViewDidLoadShared creates and styles the
 * platform-neutral views, pre-fills name, email and company from the signed-in user, and wires the
 * three button handlers. ViewDidLoadNative then takes the same view fields and places their WPF
 * forms, top to bottom, into a scrolling stack. The phone and email rows hand tel: and mailto:
 * URIs to App.Instance.OpenURL, while the send button checks the required fields and reports the
 * outcome in an alert. ViewDidUnloadShared detaches the handlers added at load.
 */
using System;
using tordaVel.Models;
using tordaVel.UI.Views;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.WPF;
using Label = tordaVel.UI.Views.Label;
using TextButton = tordaVel.UI.Views.TextButton;
using System.Windows;
using System.Windows.Controls;

namespace tordaVel.UI.Controllers
{
    public class ContactController : ViewController
    {

        /// <summary>
        /// These view fields are assigned in ViewDidLoadShared and read during the native layout
        /// and when sending, so they stay null until the shared load has run.
        /// </summary>
        private ILabel subtitle;
        private ILabel phoneLabel;
        private ITextButton phoneNumber;
        private ILabel emailLabel;
        private ITextButton emailAddress;
        private ITextField nameField;
        private ITextField emailField;
        private ITextField companyField;
        private ITextField storeField;
        private ITextField messageField;
        private ITextButton sendButton;

        /// <summary>
        /// Lays out the views built in ViewDidLoadShared. The order in which each is added to the
        /// stack is the order shown on screen, subtitle first and send button last.
        /// </summary>
        public override void ViewDidLoadNative()
        {
            base.ViewDidLoadNative();

            // The scroller sits inside the root container and holds a single vertical stack, so
            // the whole form scrolls when it is taller than the window.
            var scroller = new ScrollViewer();
            View.AsNative<XContainerView>(
                view =>
                {
                    view.Style = FindResource("ScrollViewerContainerStyle") as Style;
                    view.Children.Add(scroller);
                });

            var layout = new StackPanel
            {
                Orientation = Orientation.Vertical
            };
            scroller.Content = layout;

            subtitle.AsNative<XLabel>(
                view =>
                {
                    view.Margin = new Thickness(0, 15, 0, 15);
                    layout.Children.Add(view);
                });

            // Phone and email each become a two-column row: a fixed-width label beside a
            // stretching button.
            var layoutGrid = NewLinkRow(
                phoneLabel.AsNative<Label>(),
                phoneNumber.AsNative<TextButton>());
            layout.Children.Add(layoutGrid);

            var layoutGrid2 = NewLinkRow(
                emailLabel.AsNative<Label>(),
                emailAddress.AsNative<TextButton>());
            layout.Children.Add(layoutGrid2);

            // Name, email, company and store share the 40-unit height and side margins set by
            // ConfigureFieldRow; only the message field is sized differently below.
            nameField.AsNative<TextField>(
                view =>
                {
                    ConfigureFieldRow(view);
                    layout.Children.Add(view);
                });

            emailField.AsNative<TextField>(
                view =>
                {
                    ConfigureFieldRow(view);
                    layout.Children.Add(view);
                });

            companyField.AsNative<TextField>(
                view =>
                {
                    ConfigureFieldRow(view);
                    layout.Children.Add(view);
                });

            storeField.AsNative<TextField>(
                view =>
                {
                    ConfigureFieldRow(view);
                    layout.Children.Add(view);
                });

            messageField.AsNative<TextField>(
                view =>
                {
                    ConfigureFieldRow(view);
                    // Height 120 with top gravity gives the multi-line message room and starts its
                    // text at the top instead of centring it.
                    view.Height = 120;
                    view.VerticalGravity = VerticalGravity.Top;
                    // Thickness is a value type, so the padding is copied, changed and assigned
                    // back, because assigning to view.Padding.Top directly would not compile. For
                    // example, a top padding of 8 becomes 11.
                    var padding = view.Padding;
                    padding.Top += 3;
                    view.Padding = padding;
                    layout.Children.Add(view);
                });

            sendButton.AsNative<XTextButton>(
                view =>
                {
                    view.Height = 50;
                    view.Margin = new Thickness(15, 15, 15, 30);
                    layout.Children.Add(view);
                });
        }

        /// <summary>
        /// The first column is fixed at 80 units and the second takes all remaining width (one
        /// star), so the labels line up across both rows whatever the button text length. The row
        /// is returned without a parent; the caller adds it to the stack.
        /// </summary>
        private LayoutGrid NewLinkRow(WelbeBex.Xplat.UI.WPF.XLabel label, XTextButton button)
        {
            // Left padding on the label and left text alignment on the button keep the text of
            // both link rows against the left edges of their columns.
            label.Padding = new Thickness(15, 0, 0, 0);
            // ReSharper disable once PossibleNullReferenceException
            button.Label.HorizontalGravity = HorizontalGravity.Left;
            button.Padding = new Thickness(0, 6, 15, 11);

            // The 1-unit top margin leaves a thin gap between the phone row and the email row.
            var row = new LayoutGrid
            {
                Margin = new Thickness(0, 1, 0, 0)
            };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            Grid.SetColumn(label, 0);
            Grid.SetColumn(button, 1);
            row.Children.Add(label);
            row.Children.Add(button);

            return row;
        }

        private void ConfigureFieldRow(XTextField view)
        {
            view.Height = 40;
            view.Margin = new Thickness(15, 15, 15, 0);
        }

        /// <summary>
        /// Builds a tel: URI from the given string and asks the app to open it.
        /// </summary>
        private void TriggerPhoneCall(string phoneNumber)
        {
            App.Instance.OpenURL(new Uri($"tel:{phoneNumber}"));
        }

        /// <summary>
        /// Spaces in the subject are replaced with %20 before the URI is built; for example,
        /// subject "Store enquiry" ends the URI with ?subject=Store%20enquiry.
        /// </summary>
        private void TriggerEmail(string emailAddress, string subject)
        {
            App.Instance.OpenURL(new Uri($"mailto:{emailAddress}?subject={subject.Replace(" ", "%20")}"));
        }

        public ContactController()
        {
            this.Title = Strings.ContactControllerTitle;
        }

        /// <summary>
        /// Creates each view through CreateView and styles it; the native layout pass depends on
        /// these fields being set here first. The phone, email and send buttons subscribe their
        /// handlers here, and ViewDidUnloadShared removes exactly these three.
        /// </summary>
        public override void ViewDidLoadShared()
        {
            base.ViewDidLoadShared();
            View.BackgroundColour = BrandColour.Blue;

            subtitle = this.CreateView(
                (Label view) =>
                {
                    view.Font = BrandFont.CachetMedium(25);
                    view.TextColour = Colour.White;
                    view.HorizontalGravity = HorizontalGravity.Center;
                    view.Text = Strings.ContactControllerSubtitle;
                });

            phoneLabel = this.CreateView(
                (Label view) =>
                {
                    view.BackgroundColour = BrandColour.Pink;
                    view.Font = BrandFont.CachetMedium(15);
                    view.TextColour = Colour.White;
                    view.Text = Strings.ContactControllerPhoneLabel;
                });

            phoneNumber = this.CreateView(
                (TextButton view) =>
                {
                    view.BackgroundColour = BrandColour.Pink;
                    view.CornerRadius = 0;
                    view.Font = BrandFont.CachetMedium(15);
                    view.TextColour = Colour.White;
                    view.Text = Strings.ContactControllerPhoneNumber;
                    view.Actioned += OnPhoneNumberActioned;
                });

            emailLabel = this.CreateView(
                (Label view) =>
                {
                    view.BackgroundColour = BrandColour.Pink;
                    view.Font = BrandFont.CachetMedium(15);
                    view.TextColour = Colour.White;
                    view.Text = Strings.ContactControllerEmailLabel;
                });

            emailAddress = this.CreateView(
                (TextButton view) =>
                {
                    view.BackgroundColour = BrandColour.Pink;
                    view.CornerRadius = 0;
                    view.Font = BrandFont.CachetMedium(15);
                    view.TextColour = Colour.White;
                    view.Text = Strings.ContactControllerEmailAddress;
                    view.Actioned += OnEmailAddressActioned;
                });

            // Name, email and company are pre-filled from User.AuthenticatedUser (and its Client
            // for the company), so a signed-in user must exist before this screen loads. Store and
            // message start empty.
            nameField = this.CreateView(
                (TextField view) =>
                {
                    view.PlaceholderText = Strings.ContactControllerFormNameLabel;
                    view.Text = User.AuthenticatedUser.FullName;
                });

            emailField = this.CreateView(
                (TextField view) =>
                {
                    view.PlaceholderText = Strings.ContactControllerFormEmailLabel;
                    view.Text = User.AuthenticatedUser.EmailAddress;
                });

            companyField = this.CreateView(
                (TextField view) =>
                {
                    view.PlaceholderText = Strings.ContactControllerFormCompanyLabel;
                    view.Text = User.AuthenticatedUser.Client.Name;
                });

            storeField = this.CreateView(
                (TextField view) =>
                {
                    view.PlaceholderText = Strings.ContactControllerFormStoreLabel;
                });

            messageField = this.CreateView(
                (TextField view) =>
                {
                    view.IsMultiLine = true;
                    view.PlaceholderText = Strings.ContactControllerFormMessageLabel;
                });

            sendButton = this.CreateView(
                (TextButton view) =>
                {
                    view.BackgroundColour = BrandColour.DarkGrey;
                    view.HighlightedBackgroundColour = BrandColour.Pink;
                    view.TextColour = Colour.White;
                    view.Text = Strings.ContactControllerFormSendButtonLabel;
                    view.Actioned += OnSendActioned;
                });
        }

        /// <summary>
        /// Removing the handlers attached at load means the buttons' events no longer hold
        /// references back to this controller.
        /// </summary>
        public override void ViewDidUnloadShared()
        {
            phoneNumber.Actioned -= OnPhoneNumberActioned;
            emailAddress.Actioned -= OnEmailAddressActioned;
            sendButton.Actioned -= OnSendActioned;
            base.ViewDidUnloadShared();
        }

        /// <summary>
        /// Dials the callable form of the number, which is kept as its own string separate from the
        /// text shown on the button.
        /// </summary>
        private void OnPhoneNumberActioned(object sender, EventArgs e)
        {
            TriggerPhoneCall(Strings.ContactControllerPhoneNumberCallable);
        }

        private void OnEmailAddressActioned(object sender, EventArgs e)
        {
            TriggerEmail(Strings.ContactControllerEmailAddress, Strings.ContactControllerEmailSubject);
        }

        /// <summary>
        /// This is an async void event handler, so its own try/catch is what turns a failed send
        /// into an alert rather than an unhandled exception.
        /// </summary>
        private async void OnSendActioned(object sender, EventArgs e)
        {
            // The ?. leaves a null Text as null instead of throwing, and trimming makes
            // whitespace-only input count as empty in the check below.
            var name = nameField.Text?.Trim();
            var emailAddress = emailField.Text?.Trim();
            var company = companyField.Text?.Trim();
            var store = storeField.Text?.Trim();
            var message = messageField.Text?.Trim();

            // Only name, email and message are required; company and store may be empty or null
            // and are passed on as they are.
            if (string.IsNullOrEmpty(name) ||
                string.IsNullOrEmpty(emailAddress) ||
                string.IsNullOrEmpty(message))
            {
                new Alert
                {
                    Title = Strings.ContactControllerValidationFailureAlertTitle,
                    Message = Strings.ContactControllerValidationFailureAlertMessage,
                    PrimaryButton = Strings.OKButtonLabel
                }.Open(this);
                return;
            }

            try
            {
                // The success alert opens only after the send task completes without throwing; any
                // exception skips it and goes to the catch.
                await HTTPClient.SendContactMessage(name, emailAddress, company, store, message);
                new Alert
                {
                    Title = Strings.ContactControllerSuccessAlertTitle,
                    Message = Strings.ContactControllerSuccessAlertMessage,
                    PrimaryButton = Strings.OKButtonLabel
                }.Open(this);
            }
            catch (Exception exception)
            {
                // Shows the generic unknown-error text with the exception's own message on the
                // next line.
                new Alert
                {
                    Title = Strings.ContactControllerValidationFailureAlertTitle,
                    Message = $"{Strings.UnknownErrorMessage}\n{exception.Message}",
                    PrimaryButton = Strings.OKButtonLabel
                }.Open(this);
            }
        }
    }
}
