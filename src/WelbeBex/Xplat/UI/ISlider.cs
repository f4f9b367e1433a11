/*
 * Slider with a float value, an animated setter and a ValueChanged event.
 */
namespace WelbeBex.Xplat.UI
{
    using System;

    public interface ISlider : IView
    {
        float Value { get; set; }

        void SetValue(float value, bool animated);

        event EventHandler<SliderValueChangedEventArgs> ValueChanged;
    }
}
