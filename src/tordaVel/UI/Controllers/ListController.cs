/*
 * Shows a list screen that displays a spinner while its data loads, then either the list or a "no
 * data" label, with an optional search bar and accessory view stacked in the list header.
 * ViewDidLoadShared creates the spinner, list and label. ViewDidLoadNative adds them to the native
 * container and builds the header. PostViewDidLoadShared starts BindData after one animation
 * duration, and BindData awaits the subclass's LoadData. The first bind attaches this controller
 * as the list's binder, and later binds only notify the list that its data changed. Search shows a
 * fading mask under the search bar, driven by focus, text and cancel events from the header's
 * field and button.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.WPF;

namespace tordaVel.UI.Controllers
{
    /// <summary>
    /// Subclasses supply rows through BindRow and data through LoadData. They turn on search by
    /// overriding IsSearchable and add a header accessory by overriding ListHeaderAccessoryView.
    /// </summary>
    public abstract class ListController<T> : ViewController, IListController, IListViewBinder
    {
        #region Search

        /// <summary>
        /// Two-column grid: the search field sits in the star column and the cancel button in the
        /// auto-sized column. It is only created when IsSearchable is true as the native view
        /// loads.
        /// </summary>
        Views.LayoutGrid searchLayout;

        /// <summary>
        /// Overlay that holds the search controller; PresentSearch replaces it whenever its parent
        /// is not the current root view.
        /// </summary>
        XContainerView searchMask;
        XTextField searchField;
        XTextButton searchCancelButton;

        ISpinner loadSpinner;

        IListView listView;
        ILabel noDataLabel;
        /// <summary>
        /// Set only between a PresentSearch and the next DismissSearch; typed text is forwarded to
        /// it while it is set.
        /// </summary>
        SearchController searchController;

        #endregion

        #region Views

        public IListView ListView => listView;

        #endregion

        #region Override
        public override void ViewDidLoadNative()
        {
            base.ViewDidLoadNative();

            loadSpinner.AsNative<XSpinner>(view =>
            {
                View.AsNative<XContainerView>().Children.Add(view);
            });

            var headerAccessory = ListHeaderAccessoryView;
            if (IsSearchable || headerAccessory != null)
            {
                var listHeader = new System.Windows.Controls.StackPanel
                {
                    Orientation = System.Windows.Controls.Orientation.Vertical,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                    Background = BrandColour.DarkGrey
                };
                // The header container starts at zero height and grows by the height of each part
                // added below. A 49-high search bar plus a 30-high accessory gives a header 79
                // high.
                listView.HeaderView = this.CreateView<XContainerView>(view =>
                {
                    view.Height = 0;
                    view.Children.Add(listHeader);
                });

                if (IsSearchable)
                {
                    searchLayout = new Views.LayoutGrid
                    {
                        Background = BrandColour.MediumGrey,
                        Height = 49
                    };
                    searchLayout.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition
                    {
                        Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star)
                    });
                    searchLayout.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition
                    {
                        Width = new System.Windows.GridLength(0, System.Windows.GridUnitType.Auto)
                    });

                    listHeader.Children.Add(searchLayout);
                    listView.HeaderView.AsNative().Height += searchLayout.Height;

                    searchField = this.CreateView<XTextField>(view =>
                    {
                        view.Margin = new System.Windows.Thickness(8, 8, 8, 8);
                        view.BorderWidth = 0;
                        view.CornerRadius = 7;
                        view.Font = BrandFont.ProximaNovaRegular(15);
                        view.PlaceholderText = Strings.SearchFieldPlaceholder;
                        view.GotFocus += OnSearchFieldGotFocus;
                        view.TextChanged += OnSearchFieldTextChanged;
                        view.LostFocus += OnSearchFieldLostFocus;

                        // Column 0 is the star column, so the field takes all the width the cancel
                        // button leaves.
                        System.Windows.Controls.Grid.SetColumn(view, 0);
                        searchLayout.Children.Add(view);
                    });

                    searchCancelButton = this.CreateView<XTextButton>(view =>
                    {
                        view.Margin = new System.Windows.Thickness(0, 0, 8, 0);
                        view.BorderWidth = 0;
                        view.BackgroundColour = Colour.Transparent;
                        view.HighlightedBackgroundColour = Colour.Transparent;
                        view.TextColour = Colour.White;
                        view.HighlightedTextColour = BrandColour.Pink;
                        view.Text = Strings.CancelButtonLabel;
                        // Collapsed rather than hidden, so the auto-sized column takes no width
                        // until PresentSearch shows the button.
                        view.Visibility = System.Windows.Visibility.Collapsed;
                        view.Actioned += OnSearchCancelButtonActioned;

                        System.Windows.Controls.Grid.SetColumn(view, 1);
                        searchLayout.Children.Add(view);
                    });
                }

                if (headerAccessory != null)
                {
                    // A screen loaded again on Back reuses its cached accessory, which the header
                    // of its old view still holds.
                    (headerAccessory.AsNative().Parent as System.Windows.Controls.Panel)?.Children.Remove(headerAccessory.AsNative());
                    listHeader.Children.Add(headerAccessory.AsNative());
                    listView.HeaderView.AsNative().Height += headerAccessory.Height;
                }
            }

            listView.AsNative(view =>
            {
                View.AsNative<XContainerView>().Children.Add(view);
            });

            noDataLabel.AsNative(view =>
            {
                View.AsNative<XContainerView>().Children.Add(view);
            });
        }

        private void OnSearchFieldGotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            PresentSearch();
        }

        private void OnSearchFieldLostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            DismissKeyboard();
        }

        public override void ViewDidUnloadNative()
        {
            // Both stay null on screens that are not searchable, because only the searchable
            // branch of ViewDidLoadNative creates them. Unsubscribing here matches the
            // subscriptions made on load, so a field from an unloaded view stops calling this
            // controller.
            if (searchField != null)
            {
                searchField.AsNative<XTextField>(view =>
                {
                    view.GotFocus -= OnSearchFieldGotFocus;
                    view.TextChanged -= OnSearchFieldTextChanged;
                    view.LostFocus -= OnSearchFieldLostFocus;
                });
            }
            if (searchCancelButton != null)
            {
                searchCancelButton.Actioned -= OnSearchCancelButtonActioned;
            }

            base.ViewDidUnloadNative();
        }

        /// <summary>
        /// Loaded with rows shows only the list. Loaded but empty shows only the label. Not loaded
        /// hides both.
        /// </summary>
        private void SetDataViewVisibility(bool dataHasLoaded, bool isEmptyData)
        {
            listView.IsHidden = (!dataHasLoaded || isEmptyData);
            noDataLabel.IsHidden = (!dataHasLoaded || !isEmptyData);
        }

        #endregion

        #region Search

        /// <summary>
        /// The mask and controller are created lazily on first use. Later calls reuse the mask until
        /// the screen loads a new view, and a new controller is created after each dismissal
        /// because DismissSearch clears the field.
        /// </summary>
        public void PresentSearch(Action completion = null)
        {
            // This is also true on the first call, when searchMask is null. After a view reload,
            // the old mask's parent is the old view, so a new mask is built on the current one.
            if (searchMask?.Parent != View.AsNative())
            {
                searchMask = this.CreateView<XContainerView>(view =>
                {
                    // The top margin equals the search bar's rendered height, so the mask covers
                    // only the area below the bar and leaves the field and the cancel button
                    // usable.
                    view.Margin = new System.Windows.Thickness(0, searchLayout.ActualHeight, 0, 0);
                    view.BackgroundColour = Colour.Black.WithAlpha(0.8);

                    View.AsNative<XContainerView>().Children.Add(view);
                });
            }
            if (searchController == null)
            {
                searchController = new SearchController(null);
                searchMask.Children.Add(searchController);
            }

            searchCancelButton.AsNative().Visibility = System.Windows.Visibility.Visible;

            // Opacity is reset to 0 so that every present fades in from transparent, even if an
            // earlier dismiss is still fading out.
            searchMask.Opacity = 0;
            searchMask.Visibility = System.Windows.Visibility.Visible;
            searchMask.BeginAnimation(System.Windows.UIElement.OpacityProperty, new System.Windows.Media.Animation.DoubleAnimation
            {
                To = 1,
                Duration = new System.Windows.Duration(Constants.ViewControllerAnimationDuration)
            });

            // The handler is added on every present and removed on every dismiss. Focus can
            // present the search again before a dismiss, so it is taken off first to be added once.
            searchMask.MouseDown -= OnSearchMaskClick;
            searchMask.MouseDown += OnSearchMaskClick;
        }

        public void DismissSearch(Action completion = null)
        {
            // The field is cleared first, so any TextChanged raised by emptying the text below
            // finds no controller and runs no search.
            var searchController = this.searchController;
            this.searchController = null;

            searchMask.BeginAnimation(System.Windows.UIElement.OpacityProperty, new System.Windows.Media.Animation.DoubleAnimation
            {
                To = 0,
                Duration = new System.Windows.Duration(Constants.ViewControllerAnimationDuration)
            });
            searchMask.MouseDown -= OnSearchMaskClick;

            // Collapsing waits for the fade-out to finish, so the mask stays visible while it
            // fades and only stops taking input afterwards.
            Async.DoAfter(Constants.ViewControllerAnimationDuration, () =>
            {
                searchMask.Visibility = System.Windows.Visibility.Collapsed;
            });

            searchField.Text = "";
            // Moving focus out of the field means a later click into it raises GotFocus again and
            // presents the search anew.
            searchField.AsNative().MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Down));
            searchCancelButton.AsNative().Visibility = System.Windows.Visibility.Collapsed;
            searchMask.Children.Remove(searchController);

            DismissKeyboard();
        }

        private void OnSearchMaskClick(object sender, EventArgs e)
        {
            DismissSearch();
        }
        #endregion

        #region Life Cycle

        public override void ViewDidLoadShared()
        {
            base.ViewDidLoadShared();

            View.BackgroundColour = Host.IsPhoneFormFactor ? BrandColour.DarkGrey : BrandColour.MediumGrey;

            // ViewDidLoadNative adds these three views to the native container, so it relies on
            // them being created here.
            loadSpinner = this.CreateView<Views.Spinner>();

            listView = this.CreateView<Views.ListView>(view =>
            {
            });

            noDataLabel = this.CreateView<Views.Label>(view =>
            {
                view.Font = BrandFont.ProximaNovaBold(18);
                view.TextColour = Colour.White.WithAlpha(0.75);
                view.Text = NoDataText;
                view.HorizontalGravity = HorizontalGravity.Centre;
                view.VerticalGravity = VerticalGravity.Centre;
                view.IsHidden = true;
            });
        }

        public override void PostViewDidLoadShared()
        {
            base.PostViewDidLoadShared();

            // Both views stay hidden until BindData decides which one to show, so only the spinner
            // is visible.
            listView.IsHidden = noDataLabel.IsHidden = true;
            loadSpinner.Start();

            // Loading waits one animation duration, presumably so the transition can finish first.
            // The returned task is not awaited: BindData handles a failed LoadData itself.
            Async.DoAfter(Constants.ViewControllerAnimationDuration, () =>
            {
                BindData();
            });
        }
        #endregion

        public List<T> Data { get; private set; }

        protected virtual string NoDataText
        {
            get
            {
                return Strings.NoListItemsDefaultLabel;
            }
        }

        protected virtual IView ListHeaderAccessoryView
        {
            get { return null; }
        }

        public virtual bool IsSearchable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// If a subclass does not override this, the throw is caught in BindData and the screen
        /// shows the empty-data label.
        /// </summary>
        protected virtual async Task<List<T>> LoadData()
        {
            throw new InvalidOperationException("Subclasses must override this method (and not call this base method).");
        }

        /// <summary>
        /// This can be called again to reload. Each call hides the label and restarts the spinner
        /// before awaiting LoadData.
        /// </summary>
        protected virtual async Task<List<T>> BindData()
        {
            noDataLabel.IsHidden = true;
            loadSpinner.Start();

            try
            {
                Data = await LoadData();
            }
            catch (Exception ex)
            {
                // A failed load shows as an empty list, so the spinner stops and the label shows.
                Log.Error("Couldn't load the list's data.", ex);
                Data = new List<T>();
            }

            loadSpinner.Stop();

            // Setting the binder is what first makes the list query this controller for counts and
            // rows. On reloads the binder is already set, so the list is only told to re-query.
            if (ListView.Binder == null)
            {
                listView.Binder = this;
            }
            else
            {
                listView.NotifyDataChanged();
            }

            // Data is null here only if LoadData returned null, and then both views stay hidden.
            // Ten items show the list, and zero items show the label.
            SetDataViewVisibility(Data != null, Data == null || Data.Count == 0);

            return Data;
        }

        protected virtual string GetTitleForSection(int section)
        {
            // The default title is empty for every section; BindSectionHeader writes it into each
            // header's label.
            return "";
        }

        private void OnSearchFieldTextChanged(object sender, TextChangedEventArgs e)
        {
            // With no search presented, the controller is null and typed text is ignored.
            searchController?.Search(e.Text);
        }

        private void OnSearchCancelButtonActioned(object sender, EventArgs e)
        {
            DismissSearch();
        }

        public abstract void BindRow(RowPath rowPath, IListViewRow row);

        #region IListViewBinder

        /// <summary>
        /// The defaults give one section with a zero-height header and rows 49 high. Subclasses
        /// override these to add sections or resize rows.
        /// </summary>
        public virtual int GetSectionCount()
        {
            return 1;
        }

        public virtual int GetSectionHeaderHeight(int section)
        {
            return 0;
        }

        public virtual IListViewSectionHeader CreateSectionHeader(Type sectionHeaderType)
        {
            // The requested type is ignored, so every header is a Views.ListViewSectionHeader
            // unless this is overridden.
            return this.CreateView<Views.ListViewSectionHeader>();
        }

        public virtual void BindSectionHeader(int section, IListViewSectionHeader sectionHeader)
        {
            sectionHeader.TextLabel.Text = GetTitleForSection(section);
        }

        public virtual int GetRowCount(int section)
        {
            // With a null Data the binder is still attached but the list stays hidden, with no rows.
            return Data?.Count ?? 0;
        }

        public virtual int GetRowHeight(RowPath rowPath)
        {
            return 49;
        }

        public virtual IListViewRow CreateRow(Type rowType)
        {
            // As with headers, the row type is ignored and every row is a Views.ListViewRow.
            return this.CreateView<Views.ListViewRow>();
        }

        /// <summary>
        /// Taps on rows do nothing unless a subclass overrides this.
        /// </summary>
        public virtual void OnRowActioned(RowPath rowPath)
        {
        }
        #endregion
    }
}
