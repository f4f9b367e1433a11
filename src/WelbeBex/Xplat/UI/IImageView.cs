namespace WelbeBex.Xplat.UI
{
    /// <summary>
    /// Modes for fitting an image into a view's bounds. Fit and Uniform are other names for
    /// AspectFit, and Center for None (the image unscaled, centred).
    /// </summary>
    public enum ImageScaleMode { None, AspectFit, AspectFill, ExactFit, Fit = AspectFit, Uniform = AspectFit, Center = None }

    public interface IImageView : IView
    {
        Image Image { get; set; }
        ImageScaleMode ScaleMode { get; set; }
    }
}
