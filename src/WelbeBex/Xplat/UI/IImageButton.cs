/*
 * A tappable view with a normal image, a separate highlighted image and a scale mode, raising
 * Actioned.
 */
namespace WelbeBex.Xplat.UI
{
    using System;

    public interface IImageButton : IView
    {
        Image Image { get; set; }
        Image HighlightedImage { get; set; }

        ImageScaleMode ScaleMode { get; set; }

        event EventHandler Actioned;
    }
}
