/*
 * Event data set once at construction: the slider's new float Value and whether user interaction
 * caused the change.
 */
using System;

namespace WelbeBex.Xplat.UI
{
    public class SliderValueChangedEventArgs : EventArgs
    {
        public SliderValueChangedEventArgs(float value, bool isFromUserInteraction)
        {
            Value = value;
            IsFromUserInteraction = isFromUserInteraction;
        }

        public float Value { get; private set; }
        public bool IsFromUserInteraction { get; private set; }
    }
}
