/*
 * Builds the side menu as a list whose rows come from one shared, lazily built array of entries,
 * each pairing a MenuItem value with a title and an icon name. ViewDidLoadShared creates the logo
 * and list views and makes this controller the list's binder. The list is created there, so that
 * method must run before ViewDidLoadNative, which adds the native list to the container. After
 * load, playlist manager events are moved to the main thread and only ask the list to redraw. Rows
 * are bound by index into Items, and selecting one passes its MenuItem to the main window
 * controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using WelbeBex.Icons;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.WPF;
using tordaVel.API.Models;
using tordaVel.Models;
using tordaVel.UI.Views;

namespace tordaVel.UI.Controllers
{
	public class MenuController : ViewController, IListViewBinder
	{
		/// <summary>
		/// Static cache shared by every instance and filled on first read of Items; nothing here
		/// resets it, so later changes to the user's disable flags are not reflected.
		/// </summary>
		private static MenuItemData[] items;

        private IImageView logoView;
        readonly Size logoSize = new Size(103, 40);
		private IListView menuList;
		
        public override void ViewDidLoadNative()
        {
            base.ViewDidLoadNative();

            View.BackgroundColour = BrandColour.DarkGrey;

            // The callback receives the native list view and places it inside this controller's
            // native container.
            menuList.AsNative<XListView>((view) =>
            {
                View.AsNative<XContainerView>(null).Children.Add(view);
            });
        }

		/// <summary>
		/// Render transforms shift the drawn label by 10 and the icon by 13 units to the right
		/// without changing the row's layout.
		/// </summary>
		private void ConfigureNewNativeRow(WelbeBex.Xplat.UI.WPF.XListViewRow row)
        {
            row.TextLabel.AsNative<XLabel>((view) =>
            {
                view.RenderTransform = new System.Windows.Media.TranslateTransform(10, 0);
            });
            row.ImageView.AsNative<XImageView>((view) =>
            {
                view.RenderTransform = new System.Windows.Media.TranslateTransform(13, 0);
            });
        }
		
		public static MenuItemData[] Items
		{
			get
			{
				// Reads the authenticated user's client, so one must exist on first access.
				// Insertion order is the row order. With both disable flags set, 11 of the 13
				// possible entries remain.
				if (items == null)
				{
					var user = User.AuthenticatedUser.Client;
					var menuItems = new List<MenuItemData>();
					menuItems.Add(new MenuItemData() { Item = MenuItem.Playlists, Title = Strings.MenuPlaylists, IconName = "list-alt" });
					menuItems.Add(new MenuItemData() { Item = MenuItem.Songs, Title = Strings.MenuSongs, IconName = "music" });
                    menuItems.Add(new MenuItemData() { Item = MenuItem.Genres, Title = Strings.MenuGenres, IconName = "drum" });
					if (!user.DisableFavouritePlaylist)
                    {
                        menuItems.Add(new MenuItemData() { Item = MenuItem.Favourites, Title = Strings.MenuFavourites, IconName = "star" });
                    }
                    menuItems.Add(new MenuItemData() { Item = MenuItem.Artists, Title = Strings.MenuArtists, IconName = "users" });
                    menuItems.Add(new MenuItemData() { Item = MenuItem.Albums, Title = Strings.MenuAlbums, IconName = "compact-disc" });
					menuItems.Add(new MenuItemData() { Item = MenuItem.BPM, Title = Strings.MenuBPM, IconName = "heart-rate" });
					if (!user.DisableSkippedPlaylist)
					{
						menuItems.Add(new MenuItemData() { Item = MenuItem.Skipped, Title = Strings.MenuSkipped, IconName = "ban" });
					}
					menuItems.Add(new MenuItemData() { Item = MenuItem.Downloads, Title = Strings.MenuDownloads, IconName = "cloud-download" });
					menuItems.Add(new MenuItemData() { Item = MenuItem.Account, Title = Strings.MenuAccount, IconName = "user-circle" });
					menuItems.Add(new MenuItemData() { Item = MenuItem.Preferences, Title = Strings.MenuPreferences, IconName = "cog" });
					menuItems.Add(new MenuItemData() { Item = MenuItem.Contact, Title = Strings.MenuContact, IconName = "envelope" });
					menuItems.Add(new MenuItemData() { Item = MenuItem.About, Title = Strings.MenuAbout, IconName = "info-circle" });
					items = menuItems.ToArray();
				}
				return items;
			}
		}

		public override void ViewDidLoadShared()
		{
			base.ViewDidLoadShared();

            logoView = this.CreateView<IImageView>((view) =>
            {
                view.Image = WelbeBex.Xplat.UI.Image.FromBundle("logo");
            });
            menuList = this.CreateView<tordaVel.UI.Views.ListView>((view) =>
            {
                view.Binder = this;
                view.HideRowSeparators = true;
            });
		}

        public override void PostViewDidLoadShared()
        {
            base.PostViewDidLoadShared();
            // Both handlers do the same thing, so either event triggers a full menu redraw.
            PlaylistManager.Instance.NewPlaylistsAvailable += OnNewPlaylistsAvailable;
            PlaylistManager.Instance.PlaylistsChanged += OnPlaylistsChanged;
        }

        void OnNewPlaylistsAvailable(object sender, PlaylistManager.NewPlaylistsAvailableEventArgs e)
        {
            // DoOnMain queues the reload for the main thread, where the list view is touched.
            Async.DoOnMain(() =>
            {
                ReloadMenu();
            });
        }

        void OnPlaylistsChanged(object sender, PlaylistManager.PlaylistsChangedEventArgs e)
        {
            Async.DoOnMain(() =>
            {
                ReloadMenu();
            });
        }

        void ReloadMenu()
        {
            // Makes the list re-read its data through this binder, which is how the Downloads
            // badge count is refreshed.
            menuList.NotifyDataChanged();
        }

		public int GetRowCount(int section)
		{
            // The section is ignored, so the menu is a single flat section.
            return Items.Length;
		}

		public int GetRowHeight(RowPath rowPath)
		{
			return 45;
		}

        /// <summary>
        /// The row type is ignored; every row gets the same transparent, white-text styling.
        /// </summary>
        public IListViewRow CreateRow(Type rowType)
	    {
            var cell = this.CreateView<ListViewRow>((view) => 
            {
                view.BackgroundColour = Colour.Transparent;
                // The highlight is the menu background darkened by half.
                view.HighlightedBackgroundColour = BrandColour.DarkGrey.DarkerShade(0.5f);

                view.ImageView.ScaleMode = ImageScaleMode.None;
                view.TextLabel.TextColour = Colour.White;
                view.TextLabel.Font = BrandFont.ProximaNovaBold(17);

                ConfigureNewNativeRow(view);
            });
			return cell;
		}

		public void BindRow (RowPath rowPath, IListViewRow row)
		{
			// rowPath.Row indexes Items directly and must stay within the count from GetRowCount.
			var item = Items[rowPath.Row];
			row.ImageView.Image = Icon.Image(item.IconName, 19, (System.Windows.Media.Color)Colour.White);
			
			row.TextLabel.Text = item.Title;

            // Cleared on every bind so a row does not keep a stale badge after it is rebound to
            // another item or the count drops to zero.
            row.AccessoryView = null;
            if (item.Item == MenuItem.Downloads)
            {
                int count = PlaylistManager.Instance.GetUndownloadedPlaylistCount();
                // The badge shows only for a positive count. For example, 3 undownloaded playlists
                // show "3", and 0 shows nothing.
                if (count > 0)
                {
                    var badge = this.CreateView<DownloadCountBadge>(null);
                    badge.Text = count.ToString();
                    row.AccessoryView = badge;
                }
            }
		}

		public void OnRowActioned (RowPath rowPath)
		{
			// The chosen row's MenuItem, not its index, is what the main window switches on.
			App.Instance.MainWindowController.SwitchToMenuItem(Items[rowPath.Row].Item);
		}

		/// <summary>
		/// Plain data holder for one menu row.
		/// </summary>
		public class MenuItemData
		{
            public MenuItem Item;
			public string Title;
			public string IconName;
		}
    }
}
