/*
 * An image view that acts as a button. It raises Actioned on left mouse release, shows a
 * highlighted image while the pointer moves over it, and restores the default image when the
 * pointer leaves.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace WelbeBex.Xplat.UI.WPF {
    public class XImageButton : XImageView, IImageButton {
        public XImageButton() {
            BackgroundColour = Colour.Transparent;
            // Draws the image at its natural size instead of the exact fill the base view starts
            // with.
            ScaleMode = ImageScaleMode.None;
        }

        public event EventHandler Actioned;

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e) {
            base.OnMouseLeftButtonUp(e);
            // Raised after the base handling, with null event arguments.
            Actioned?.Invoke(this, null);
        }
        protected override void OnMouseMove(MouseEventArgs e) {
            base.OnMouseMove(e);
            if(HighlightedImage != null && base.Image != HighlightedImage) {
                base.Image = HighlightedImage;
            }
        }
        protected override void OnMouseLeave(MouseEventArgs e) {
            base.OnMouseLeave(e);
            if (base.Image != defaultImage) {
                base.Image = defaultImage;
            }
        }

        /// <summary>
        /// Holds the resting image so the hover swap on the base view can be undone on mouse leave.
        /// </summary>
        Image defaultImage;
        new public Image Image {
            get {
                return defaultImage;
            }
            set {
                defaultImage = value;
                base.Image = value;
            }
        }

        public Image HighlightedImage { get; set; }
    }
}
