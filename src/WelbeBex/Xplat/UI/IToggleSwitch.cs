/*
 * On/off switch with an animated setter and a ValueChanged event.
 */
namespace WelbeBex.Xplat.UI
{
    using System;

    public interface IToggleSwitch : IView
    {
        bool On { get; set; }

        void SetOn(bool on, bool animated);

        event EventHandler<ToggleSwitchValueChangedEventArgs> ValueChanged;
    }
}
