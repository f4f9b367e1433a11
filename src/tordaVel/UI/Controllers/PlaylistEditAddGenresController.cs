/*
 * Loads the genres from Genre.GetAll on a background task. When one is chosen, it queries that
 * genre's songs from the database and opens them in the filtered song list, for adding to the
 * playlist being edited.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using tordaVel.Models;
using WelbeBex.Xplat.UI;

namespace tordaVel.UI.Controllers
{
    public class PlaylistEditAddGenresController : PlaylistEditAddController<Genre>
    {
        public PlaylistEditAddGenresController()
        {
            Title = Strings.PlaylistEditAddGenresControllerTitle;
        }

        protected override async Task<List<Genre>> LoadData()
        {
            return await Task.Run(() =>
            {
                return Genre.GetAll();
            });
        }

        public override void BindRow(RowPath rowPath, IListViewRow row)
        {
            var genre = Data[rowPath.Row];
            row.TextLabel.Text = genre.Name;
        }

        public override void OnRowActioned(RowPath rowPath)
        {
            var genre = Data[rowPath.Row];
            // The genre's songs are fetched at tap time on the calling thread, not during
            // LoadData.
            var controller = new PlaylistEditAddFilteredSongsController(
                DatabaseManager.Instance.SelectSongsForGenre(genre));
            NavigationController.PushViewController(controller, true);
        }
    }
}
