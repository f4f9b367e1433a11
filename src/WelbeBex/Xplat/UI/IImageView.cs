namespace WelbeBex.Xplat.UI
{
    /// <summary>
    /// Modes for fitting an image into a view's bounds.
    /// </summary>
    public enum ImageScaleMode { None, AspectFit, AspectFill, ExactFit }

    public interface IImageView : IView
    {
        Image Image { get; set; }
        ImageScaleMode ScaleMode { get; set; }
    }
}
