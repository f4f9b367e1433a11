/*
 * Keeps a stack of view controllers under a 50-unit navigation bar with a back button, a title and
 * a right-hand slot, and shows the top controller in a transitioning content area. The observable
 * collection holds the stack, and each change runs ViewControllersCollectionChanged. That handler
 * links every controller back to this one, shows the back button only above the root, and takes
 * the title from the last entry. Push, pop and set first change the collection, then set the
 * content to the new top with a left, right or plain transition.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MahApps.Metro.Controls;
using WelbeBex.Icons;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.WPF;
using tordaVel.UI.Views;

namespace tordaVel.UI.Controllers
{
	public class NavigationController : ViewController, INavigationController
	{
		/// <summary>
		/// The last element is the visible top of the stack.
		/// </summary>
		readonly ObservableCollection<ViewController> viewControllers = new ObservableCollection<ViewController>();

		Grid navigationBar;
        XImageButton backButton;
        XLabel navigationTitle;
        XContainerView rightBarItemHolder;
        TransitioningContentControl contentView;

		public NavigationController()
			: base()
		{
			viewControllers.CollectionChanged += ViewControllersCollectionChanged;
            // Row 0 is the fixed 50-unit bar, and row 1 gives the content all remaining height.
            RowDefinitions.Add(new RowDefinition() { Height = new GridLength(50) });
            RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

                this.ClipToBounds = true;
                this.Background = Colour.White;
                // Only the bottom edge is 1 thick, so this border draws a keyline under the bar
                // and hosts it as its child.
                Border bounding = new Border()
                {
                    BorderBrush = BrandColour.MediumKeyline,
                    BorderThickness = new Thickness(0, 0, 0, 1)
                };
                Grid.SetRow(bounding, 0);
                this.Children.Add(bounding);

                navigationBar = new LayoutGrid()
                {
                    Background = Colour.White,
                    Margin = new Thickness(15, 0, 15, 0)
                };
                // Columns hold the back button (auto), the title (fills the remaining width) and
                // the right-hand items (auto).
                navigationBar.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0, GridUnitType.Auto) });
                navigationBar.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                navigationBar.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0, GridUnitType.Auto) });
                bounding.Child = navigationBar;

                backButton = this.CreateView<XImageButton>((view) =>
                {
                    view.Width = 40;
                    // Pulls the button 13 units left into the bar's 15-unit margin.
                    view.RenderTransform = new TranslateTransform(-13, 0);
                    view.Image = Icon.Image("chevron-left", 20, BrandColour.MediumGrey);
                    view.HighlightedImage = Icon.Image("chevron-left", 20, BrandColour.Pink);
                    view.Actioned += BackButtonTapped;
                    Grid.SetColumn(view, 0);
                    navigationBar.Children.Add(view);
                });

                navigationTitle = this.CreateView<tordaVel.UI.Views.Label>((view) =>
                {
                    view.VerticalAlignment = VerticalAlignment.Center;
                    view.Font = BrandFont.CachetMedium(22);
                    view.TextColour = BrandColour.Blue;
                    Grid.SetColumn(view, 1);
                    navigationBar.Children.Add(view);
                });

                rightBarItemHolder = this.CreateView<XContainerView>((view) =>
                {
                    Grid.SetColumn(view, 2);
                    navigationBar.Children.Add(view);
                });

					contentView = new TransitioningContentControl()
					{
						Background = BrandColour.DarkGrey
					};
                    Grid.SetRow(contentView, 1);
                    this.Children.Add(contentView);
		}

		public NavigationController(ViewController rootViewController)
			: this()
		{
			// Goes through the setter, so the root becomes the only entry without animation.
			ViewControllers = new List<ViewController>()
			{
				rootViewController
			};
		}

        public XContainerView RightBarItemHolder
        {
            get { return rightBarItemHolder; }
        }

		private void ViewControllersCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Clear raises a change with an empty collection; this guard skips Last(), which would
			// throw on empty.
			if (viewControllers.Count > 0)
			{
				foreach (ViewController viewController in viewControllers)
				{
					viewController.NavigationController = this;
				}

                // With only the root the button is collapsed; after one push the count is 2 and it
                // appears.
                backButton.Visibility = viewControllers.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
                // The title is read at change time, so a later Title change shows only after the
                // next stack change.
                navigationTitle.Text = viewControllers.Last().Title;
			}
		}

        private void BackButtonTapped(object sender, EventArgs e)
		{
			this.PopViewController(true);
		}

		public List<ViewController> ViewControllers
		{
			// Returns a copy, so editing the returned list does not change the stack.
			get { return viewControllers.ToList(); }
			set
			{
				SetViewControllers(value, false);
			}
		}
		
		public void SetViewControllers(List<ViewController> controllers, bool animated)
		{
			if (controllers == null)
			{
				throw new ArgumentNullException("controllers", "At least one ViewController must be in the collection.");
			}
			if (controllers.Count == 0)
			{
				throw new ArgumentOutOfRangeException("controllers", "At least one ViewController must be in the collection.");
			}
			
			// Each Add raises its own change, so the handler runs per item and the last run leaves
			// the final top's title.
			viewControllers.Clear();
			foreach (ViewController viewController in controllers)
			{
				viewControllers.Add(viewController);
			}

            // The content switches to the last controller with the Normal transition.
            contentView.Transition = TransitionType.Normal;
            contentView.Content = controllers.Last();
		}

        public void PopViewController(bool animated)
        {
            // The root is never removed, so a pop with one entry does nothing.
            if (viewControllers.Count > 1)
            {
                viewControllers.Remove(viewControllers.Last());

                // Right is used for going back, and Left (on push) for going forward.
                contentView.Transition = animated ? TransitionType.Right : TransitionType.Normal;
                contentView.Content = viewControllers.Last();
            }
        }

		public void PushViewController(ViewController viewController, bool animated)
		{
			viewControllers.Add(viewController);

            contentView.Transition = animated ? TransitionType.Left : TransitionType.Normal;
            contentView.Content = viewController;
		}
		
		public void PushPlaybackController(bool animated)
		{
			// Off the phone form factor this does nothing.
			if (Host.IsPhoneFormFactor)
			{
				PushViewController(new PlaybackController(), animated);
			}
		}
	}
}
