/*
 * Lists the BPM ranges that contain at least one song, so songs can be picked by tempo for the
 * playlist being edited. LoadData sorts every song with a BPM into ranges on a background task and
 * drops the ranges left empty. Choosing a row opens the filtered song list with that range's
 * songs.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using tordaVel.Models;
using tordaVel.UI.Views;
using WelbeBex.Xplat.UI;

namespace tordaVel.UI.Controllers
{
    public class PlaylistEditAddBPMRangesController : PlaylistEditAddController<BPMRange>
    {
        public PlaylistEditAddBPMRangesController()
        {
            Title = Strings.PlaylistEditAddBPMRangesControllerTitle;
        }

        protected override async Task<List<BPMRange>> LoadData()
        {
            return await Task.Run(() =>
            {
                var ranges = new List<BPMRange>(BPMRange.All);

                ranges.ForEach(
                    range => { range.Songs.Clear(); });

                var songsWithBPM = DatabaseManager.Instance.SelectSongsWithBPM();
                foreach (var song in songsWithBPM)
                {
                    foreach (var range in ranges)
                    {
                        // Ranges are half-open, with the start included and the end excluded, and
                        // the break puts each song in the first matching range only. For example,
                        // a 120 BPM song with ranges 100–120 and 120–140 goes into 120–140.
                        if (song.BeatsPerMinute >= range.Start && song.BeatsPerMinute < range.End)
                        {
                            range.Songs.Add(song);
                            break;
                        }
                    }
                }

                for (var i = 0; i < ranges.Count; i++)
                {
                    if (ranges[i].Songs.Count == 0)
                    {
                        // Stepping i back after RemoveAt re-checks the index the next range has
                        // just moved into, so adjacent empty ranges are both removed.
                        ranges.RemoveAt(i);
                        i--;
                    }
                }

                return ranges;
            });
        }

        public override void BindRow(RowPath rowPath, IListViewRow row)
        {
            var range = Data[rowPath.Row];
            row.TextLabel.Text = range.Name;
        }

        public override void OnRowActioned(RowPath rowPath)
        {
            var controller = new PlaylistEditAddFilteredSongsController(Data[rowPath.Row].Songs);
            NavigationController.PushViewController(controller, true);
        }
    }
}
