/*
 * Builds a header of setting rows above a list of volume levelling presets and writes each change
 * straight to Settings. The header is built on its first read and kept, so its controls take their
 * first values from Settings once. The volume levelling switch and a tapped preset also change the
 * compressor that PlaybackManager is running. The list holds the signed-in user's presets with the
 * player default added last. Handlers hooked while building the header are unhooked when the view
 * unloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using tordaVel.Audio;
using tordaVel.Models;
using tordaVel.UI.Views;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.WPF;
using WLabel = tordaVel.UI.Views.Label;
using WToggleSwitch = tordaVel.UI.Views.ToggleSwitch;

namespace tordaVel.UI.Controllers
{
    /// <summary>
    /// The playback settings nothing else sets: crossfade and its length, volume levelling, and the
    /// volume levelling preset, chosen from the signed-in user's presets and the player default.
    /// </summary>
    public class PreferencesController : ListController<AudioCompressorSettings>
    {
        /// <summary>
        /// The header's height is this times the row count: 3 rows give 147, and 1 row gives 49 for
        /// clients with advertisements.
        /// </summary>
        private const int SettingRowHeight = 49;

        /// <summary>
        /// Null until ListHeaderAccessoryView is first read, and so are the controls below.
        /// </summary>
        private IView listHeaderAccessoryView;
        /// <summary>
        /// These controls are kept so that ViewDidUnloadShared can unhook their handlers.
        /// </summary>
        private WToggleSwitch crossFadingSwitch;
        private WLabel crossFadeIntervalLabel;
        private ISlider crossFadeIntervalSlider;
        private WToggleSwitch volumeLevellingSwitch;

        public PreferencesController()
        {
            Title = Strings.PreferencesControllerTitle;
        }

        /// <summary>
        /// Crossfade is left out for clients with advertisements, as they never crossfade.
        /// </summary>
        protected override IView ListHeaderAccessoryView
        {
            get
            {
                // Building only once keeps the same controls, and the same handler subscriptions,
                // for the life of the view.
                if (listHeaderAccessoryView == null)
                {
                    var rows = new List<FrameworkElement>();

                    if (!User.AuthenticatedUser.Client.HasAdvertisements)
                    {
                        crossFadingSwitch = this.CreateView<WToggleSwitch>(view =>
                        {
                            view.On = Settings.CrossFadingEnabled;
                            view.ValueChanged += OnCrossFadingSwitchValueChanged;
                        });
                        rows.Add(CreateSettingRow(CreateSettingLabel(Strings.PreferencesCrossFadingLabel), crossFadingSwitch));

                        // The text starts empty and is set by BindCrossFadeIntervalLabel once the
                        // slider exists.
                        crossFadeIntervalLabel = CreateSettingLabel(null);
                        crossFadeIntervalSlider = this.CreateView<ISlider>(view =>
                        {
                            view.AsNative().Width = 150;
                            // The slider runs from 0 to 1 over the 1 to 10 seconds Settings allows.
                            view.Value = (float)((Settings.CrossFadeInterval.TotalSeconds - 1) / 9);
                            // At 5 seconds the slider starts at (5 - 1) / 9, about 0.444.
                            view.ValueChanged += OnCrossFadeIntervalSliderValueChanged;
                        });
                        BindCrossFadeIntervalLabel();
                        rows.Add(CreateSettingRow(crossFadeIntervalLabel, crossFadeIntervalSlider.AsNative()));
                    }

                    volumeLevellingSwitch = this.CreateView<WToggleSwitch>(view =>
                    {
                        view.On = Settings.VolumeLevellingEnabled;
                        view.ValueChanged += OnVolumeLevellingSwitchValueChanged;
                    });
                    rows.Add(CreateSettingRow(CreateSettingLabel(Strings.PreferencesVolumeLevellingLabel), volumeLevellingSwitch));

                    // The outer container stacks the rows one per grid row.
                    listHeaderAccessoryView = this.CreateView<XContainerView>(view =>
                    {
                        view.Height = rows.Count * SettingRowHeight;
                        view.BackgroundColour = BrandColour.DarkGrey;

                        foreach (var row in rows)
                        {
                            view.RowDefinitions.Add(new RowDefinition { Height = new GridLength(SettingRowHeight) });
                            // After each Add the new row's index is Count - 1, so rows appear in
                            // the order they were added to the list.
                            Grid.SetRow(row, view.RowDefinitions.Count - 1);
                            view.Children.Add(row);
                        }
                    });
                }
                return listHeaderAccessoryView;
            }
        }

        public override void ViewDidUnloadShared()
        {
            // The crossfade controls are null for clients with advertisements, and all three stay
            // null if the header was never built.
            if (crossFadingSwitch != null)
            {
                crossFadingSwitch.ValueChanged -= OnCrossFadingSwitchValueChanged;
            }
            if (crossFadeIntervalSlider != null)
            {
                crossFadeIntervalSlider.ValueChanged -= OnCrossFadeIntervalSliderValueChanged;
            }
            if (volumeLevellingSwitch != null)
            {
                volumeLevellingSwitch.ValueChanged -= OnVolumeLevellingSwitchValueChanged;
            }

            // The handlers are unhooked before the base unload runs.
            base.ViewDidUnloadShared();
        }

        private WLabel CreateSettingLabel(string text)
        {
            return this.CreateView<WLabel>(view =>
            {
                view.Font = BrandFont.ProximaNovaBold(17);
                view.TextColour = Colour.White;
                view.VerticalGravity = VerticalGravity.Centre;
                view.Text = text;
            });
        }

        /// <summary>
        /// The label fills the row and the control keeps its own width on the right.
        /// </summary>
        private FrameworkElement CreateSettingRow(WLabel label, FrameworkElement control)
        {
            return this.CreateView<XContainerView>(view =>
            {
                view.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                view.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0, GridUnitType.Auto) });

                // The 15-unit margins keep the label and control off the outer edges of the row.
                label.Margin = new Thickness(15, 0, 0, 0);
                Grid.SetColumn(label, 0);
                view.Children.Add(label);

                control.Margin = new Thickness(0, 0, 15, 0);
                control.VerticalAlignment = VerticalAlignment.Center;
                Grid.SetColumn(control, 1);
                view.Children.Add(control);
            });
        }

        private void BindCrossFadeIntervalLabel()
        {
            // The whole seconds are formatted into the string, so a 6-second interval shows as 6.
            crossFadeIntervalLabel.Text = string.Format(Strings.PreferencesCrossFadeIntervalLabel, Settings.CrossFadeInterval.TotalSeconds);
        }

        private void OnCrossFadingSwitchValueChanged(object sender, ToggleSwitchValueChangedEventArgs e)
        {
            // Only the stored setting changes here, and nothing is sent to playback.
            Settings.CrossFadingEnabled = e.On;
        }

        private void OnCrossFadeIntervalSliderValueChanged(object sender, SliderValueChangedEventArgs e)
        {
            // Changes that don't come from the user leave the stored interval and the label as
            // they are.
            if (e.IsFromUserInteraction)
            {
                // Whole seconds only, e.g. 0.5 on the slider gives 6 seconds.
                Settings.CrossFadeInterval = TimeSpan.FromSeconds(Math.Round(1 + e.Value * 9));
                // The slider itself isn't snapped, so it can rest between steps while the label
                // shows the rounded seconds.
                BindCrossFadeIntervalLabel();
            }
        }

        /// <summary>
        /// Like the compressor switch of the playback settings, this also switches the running
        /// compressor, as far as the client allows volume levelling.
        /// </summary>
        private void OnVolumeLevellingSwitchValueChanged(object sender, ToggleSwitchValueChangedEventArgs e)
        {
            Settings.VolumeLevellingEnabled = e.On;
            // The setting is stored as switched, but the compressor runs only when the client also
            // allows volume levelling. For a client without it, switching on stores true and
            // leaves the compressor off.
            PlaybackManager.Instance.Compressor.Active = User.AuthenticatedUser.Client.EnableVolumeLevelling && e.On;
        }

        /// <summary>
        /// The presets are already at hand, so the task completes at once.
        /// </summary>
        protected override async Task<List<AudioCompressorSettings>> LoadData()
        {
            // ToList makes a new list, so adding the default doesn't add to the user's own
            // collection.
            var presets = User.AuthenticatedUser.AudioCompressorSettings.ToList();
            presets.Add(AudioCompressorSettings.PlayerDefault);
            return presets;
        }

        protected override string GetTitleForSection(int section)
        {
            // There is one section, and its title is the same whatever the index.
            return Strings.PreferencesAudioCompressorSettingsHeaderLabel;
        }

        public override int GetSectionHeaderHeight(int section)
        {
            // The header row height is 30, and preset rows are 70.
            return 30;
        }

        public override int GetRowHeight(RowPath rowPath)
        {
            return 70;
        }

        public override IListViewRow CreateRow(Type rowType)
        {
            // Every row is a preset selector, whatever type is asked for.
            return this.CreateView<AudioCompressorSettingsSelectorRow>();
        }

        public override void BindRow(RowPath rowPath, IListViewRow row)
        {
            // Rows index Data directly, which matches the single section.
            var preset = Data[rowPath.Row];
            var selectorRow = (AudioCompressorSettingsSelectorRow)row;
            selectorRow.Settings = preset;
            // Only a preset equal to AudioCompressorSettings.Current is marked, so the mark
            // follows how Current is resolved.
            selectorRow.IsCurrent = preset == AudioCompressorSettings.Current;
        }

        /// <summary>
        /// The chosen preset is stored and, as in the playback settings, applied to the running
        /// compressor at once.
        /// </summary>
        public override void OnRowActioned(RowPath rowPath)
        {
            var preset = Data[rowPath.Row];
            // Only the key is stored, and the preset's values are then pushed one by one.
            Settings.AudioCompressorSettingsKey = preset.Key;

            // The five values are applied whether or not the compressor is active.
            PlaybackManager.Instance.Compressor.ApplyValue(CompressorSetting.Threshold, preset.Threshold);
            PlaybackManager.Instance.Compressor.ApplyValue(CompressorSetting.Ratio, preset.Ratio);
            PlaybackManager.Instance.Compressor.ApplyValue(CompressorSetting.Attack, preset.Attack);
            PlaybackManager.Instance.Compressor.ApplyValue(CompressorSetting.Release, preset.Release);
            PlaybackManager.Instance.Compressor.ApplyValue(CompressorSetting.OutputGain, preset.OutputGain);

            // Rebinding every row reads IsCurrent again, so the mark moves to the new preset.
            ListView.NotifyDataChanged();
        }
    }
}
