/*
 * Shows one audio compressor setting as a list row. Assigning Settings fills the title and detail
 * labels from the model, and IsCurrent ticks a check box held in a 30-unit container that serves
 * as the row's accessory. ConfigureDefaults applies the pink highlight and the bold and regular
 * brand fonts.
 */
using System.Windows.Controls;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.WPF;

namespace tordaVel.UI.Views {
    public class AudioCompressorSettingsSelectorRow : XListViewRow {
        private CheckBox checkbox;
        private tordaVel.Models.AudioCompressorSettings settings;
        private bool isCurrent;

        public AudioCompressorSettingsSelectorRow ()
        {
            checkbox = new CheckBox ();
            checkbox.Background = Colour.White;
            checkbox.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            // The check box is disabled, so clicks cannot change the tick; IsCurrent, through
            // SetCurrent, is the only code that sets it.
            checkbox.IsEnabled = false;

            var container = new XContainerView ();
            container.Width = 30;
            container.Children.Add (checkbox);

            AccessoryView = container;
        }

        private void SetCurrent(bool isCurrent)
        {
            checkbox.IsChecked = isCurrent;
        }

        public tordaVel.Models.AudioCompressorSettings Settings
        {
            get
            {
                return settings;
            }
            set
            {
                // A null value is stored first and then throws when its label text is read.
                settings = value;
                this.TextLabel.Text = value.AppSettingsLabel;
                this.DetailTextLabel.Text = value.AppSettingsDescription;
            }
        }

        public bool IsCurrent
        {
            get
            {
                return isCurrent;
            }
            set
            {
                // The field keeps the value for the getter, while SetCurrent mirrors it onto the
                // check box.
                isCurrent = value;
                this.SetCurrent (value);
            }
        }


        public override void ConfigureDefaults()
        {
            base.ConfigureDefaults ();
            this.HighlightedBackgroundColour = BrandColour.Pink;
            this.TextLabel.Font = BrandFont.ProximaNovaBold (18);
            this.TextLabel.TextColour = BrandColour.DarkText;

            this.DetailTextLabel.Font = BrandFont.ProximaNovaRegular (13);
            this.DetailTextLabel.TextColour = BrandColour.DarkText;
        }
    }
}
