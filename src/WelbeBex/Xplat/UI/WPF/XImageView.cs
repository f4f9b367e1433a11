/*
 * Shows a cross-platform Image inside a WPF Grid that holds a single Image control. The view's
 * scale mode is translated to and from that control's Stretch setting. The IView members report
 * visibility, size and background the same way as the other WPF views.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WelbeBex.Xplat.UI.WPF;

namespace WelbeBex.Xplat.UI.WPF {
	public class XImageView: Grid, IImageView {
		System.Windows.Controls.Image imageControl;

		public XImageView() {
			imageControl = new System.Windows.Controls.Image();
			Children.Add(imageControl);

			// New views stretch the image to fill exactly and use high-quality bitmap scaling.
			ScaleMode = ImageScaleMode.ExactFit;
            imageControl.SetValue(RenderOptions.BitmapScalingModeProperty, BitmapScalingMode.HighQuality);
        }

        #region IView
        public bool IsHidden {
			get {
				return Visibility == Visibility.Hidden;
			}
			set {
				Visibility = value ? Visibility.Hidden : Visibility.Visible;
			}
		}

		public int Width {
			get {
				return (int)this.GetWidth();
			}
			set {
				base.Width = value;
			}
		}
		public int Height {
			get {
				return (int)this.GetHeight();
			}
			set {
				base.Height = value;
			}
		}
		public float WidthFloat {
			get {
				return this.GetWidth();
			}
		}
		public float HeightFloat {
			get {
				return this.GetHeight();
			}
		}

		public Colour BackgroundColour {
			get {
				var backgroundColor = Background as SolidColorBrush;
				return backgroundColor == null ? Colour.Transparent : backgroundColor.Color;
			}
			set {
				Background = value;
			}
		}
		public virtual void ConfigureDefaults() {}

		#endregion

		new public Image Image {
			get {
				// Each read wraps the control's current bitmap in a new Image, so two reads never
				// return the same object; an empty control gives null.
				return (Image)(BitmapSource)imageControl.Source;
			}
			set {
				// Assigning null clears the control through the null-to-null conversion.
				imageControl.Source = (BitmapSource)value;
			}
        }

		public ImageScaleMode ScaleMode {
			get {
                // Fill reads as ExactFit, Uniform as AspectFit and UniformToFill as AspectFill;
                // anything else reads as None.
                switch (imageControl.Stretch) {
                    case Stretch.Fill:
                        return ImageScaleMode.ExactFit;
                    case Stretch.Uniform:
                        return ImageScaleMode.AspectFit;
                    case Stretch.UniformToFill:
                        return ImageScaleMode.AspectFill;
                    default:
                        return ImageScaleMode.None;
                }
			}
			set {
                switch (value) {
                    case ImageScaleMode.ExactFit:
                        imageControl.Stretch = Stretch.Fill;
                        break;
                    case ImageScaleMode.AspectFit:
                        imageControl.Stretch = Stretch.Uniform;
                        break;
                    case ImageScaleMode.AspectFill:
                        imageControl.Stretch = Stretch.UniformToFill;
                        break;
                    // Any mode other than the three fitting modes turns stretching off and shows
                    // the image at its natural size.
                    default:
                        imageControl.Stretch = Stretch.None;
                        break;
                }
			}
		}
    }
}
