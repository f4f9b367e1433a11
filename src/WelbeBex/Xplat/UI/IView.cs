namespace WelbeBex.Xplat.UI
{
    /// <summary>
    /// Callback that receives a view to configure; TView is contravariant.
    /// </summary>
    public delegate void ViewConfigurationDelegate<in TView>(TView view) where TView : class;

    /// <summary>
    /// Base contract shared by every cross-platform view in this set of interfaces.
    /// </summary>
    public interface IView
    {
        bool IsHidden { get; set; }

        /// <summary>
        /// The width of the view in device-independent pixels. Use WidthFloat
        /// if you need the exact width rather than rounding to the nearest
        /// integer.
        /// </summary>
        int Width { get; }

        /// <summary>
        /// The height of the view in device-independent pixels. Use HeightFloat
        /// if you need the exact height rather than rounding to the nearest
        /// integer.
        /// </summary>
        int Height { get; }

        /// <summary>
        /// The exact width of the view in device-independent pixels.
        /// </summary>
        float WidthFloat { get; }

        /// <summary>
        /// The exact height of the view in device-independent pixels.
        /// </summary>
        float HeightFloat { get; }

        /// <summary>
        /// Uses the shared Colour type, not a native colour.
        /// </summary>
        Colour BackgroundColour { get; set; }

        /// <summary>
        /// Applies the view's default look.
        /// </summary>
        void ConfigureDefaults();
    }
}
