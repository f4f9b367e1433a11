/*
 * Lists every genre, loaded on a worker thread, and opens an artist list limited to the chosen
 * genre.
 */
using tordaVel.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.WPF;

namespace tordaVel.UI.Controllers
{
    public class GenreListController : ListController<Genre>
    {
        public GenreListController()
        {
            Title = Strings.GenreListControllerTitle;
        }

        protected override async Task<List<Genre>> LoadData()
        {
            return await Task.Run(() => Genre.GetAll());
        }

        public override void BindRow(RowPath rowPath, IListViewRow row)
        {
            var genre = Data[rowPath.Row];
            row.TextLabel.Text = genre.Name;
        }

        public override void OnRowActioned(RowPath rowPath)
        {
            var genre = Data[rowPath.Row];
            // Passing both artists and genre makes the artist screen skip the library-wide fetch
            // and take its albums from the genre.
            var controller = new ArtistListController(genre.GetArtists(), genre);
            // Does nothing if the screen has no navigation controller.
            NavigationController?.PushViewController(controller, true);
        }
    }
}
