/*
 * Event data set once at construction: the switch's new on state and whether user interaction
 * caused the change.
 */
using System;

namespace WelbeBex.Xplat.UI
{
    public class ToggleSwitchValueChangedEventArgs : EventArgs
    {
        public ToggleSwitchValueChangedEventArgs(bool on, bool isFromUserInteraction)
        {
            On = on;
            IsFromUserInteraction = isFromUserInteraction;
        }

        public bool On { get; private set; }
        public bool IsFromUserInteraction { get; private set; }
    }
}
