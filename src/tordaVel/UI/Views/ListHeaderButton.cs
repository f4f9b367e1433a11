/*
 * A clickable header bar, 49 units tall, built on a two-column grid. The title label fills a
 * star-sized column and an icon view sits in an auto-sized column on the right. Moving the mouse
 * shades the background from a stored default colour, leaving restores that colour, and releasing
 * the left button invokes Actioned. Setting BackgroundColour updates both the visible background
 * and the stored default, so hover shading always starts from the last colour assigned.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.WPF;

namespace tordaVel.UI.Views {
    public class ListHeaderButton : XContainerView, IView {
        Colour defaultBackgroundColour;
        ILabel textLabel;
        IImageView iconView;

        public ListHeaderButton () : base()
        {
            Height = 49;

            // Label
            ColumnDefinitions.Add (new ColumnDefinition () { Width = new GridLength (1, GridUnitType.Star) });

            // Icon
            ColumnDefinitions.Add (new ColumnDefinition () { Width = new GridLength (0, GridUnitType.Auto) });

            TextLabel.AsNative (view => {
                view.Margin = new Thickness (15, 0, 0, 0);
                Grid.SetColumn (view, 0);
                Children.Add (view);
            });

            IconView.AsNative (view => {
                view.Margin = new Thickness (15, 0, 15, 0);
                Grid.SetColumn (view, 1);
                Children.Add (view);
            });
        }

        protected override void OnMouseMove (MouseEventArgs e)
        {
            base.OnMouseMove (e);
            // Recomputed on each move from the stored default rather than the current background,
            // so repeated moves do not keep darkening it.
            Background = defaultBackgroundColour.DarkerShade(1).LighterShade(0.5f);
        }

        protected override void OnMouseLeave (MouseEventArgs e)
        {
            base.OnMouseLeave (e);
            Background = defaultBackgroundColour;
        }

        protected override void OnMouseLeftButtonUp (MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp (e);

            // WPF raises this on release even when the press began elsewhere; nothing happens if
            // no callback is set.
            Actioned?.Invoke ();
        }

        public Colour BackgroundColour { 
            get { return base.BackgroundColour; }
            set {
                // Both are assigned together so that OnMouseLeave restores exactly this colour.
                base.BackgroundColour = defaultBackgroundColour = value;
            }
        }

        public ILabel TextLabel => textLabel ?? (textLabel = this.CreateView<Label> (view => {
            view.TextColour = Colour.White;
            view.Font = BrandFont.ProximaNovaBold (18);
        }));

        public IImageView IconView => iconView ?? (iconView = this.CreateView<IImageView> (view => {
            view.ScaleMode = ImageScaleMode.Uniform;
        }));

        public Action Actioned { get; set; }

        /// <summary>
        /// Does not call the base ConfigureDefaults; it only sets the dark grey background through
        /// the property above.
        /// </summary>
        public override void ConfigureDefaults ()
        {
            BackgroundColour = BrandColour.DarkGrey;
        }
    }
}
