/*
 * Lists tempo ranges that hold at least one song and opens a song list for the chosen range.
 * LoadData, on a worker thread, clears each range's songs and places each song with a BPM into the
 * first range whose span holds it. It then drops the ranges left empty.
 */
using Plugin.GoogleAnalytics;
using tordaVel.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.WPF;

namespace tordaVel.UI.Controllers
{
    public class BPMListController : ListController<BPMRange>
    {
        public BPMListController()
        {
            Title = Strings.BPMListControllerTitle;
        }

        protected override async Task<List<BPMRange>> LoadData()
        {
	        return await Task.Run(() =>
            {
                // A new list, so removing ranges leaves BPMRange.All intact; the range objects
                // themselves are shared, which is why their songs are cleared before refilling.
                var ranges = new List<BPMRange>(BPMRange.All);
                ranges.ForEach((range) => range.Songs.Clear());
                var songs = DatabaseManager.Instance.SelectSongsWithBPM();
                foreach (var song in songs)
                {
                    foreach (var range in ranges)
                    {
    	                // Spans are half-open: with ranges 100–120 and 120–140, a song at 120 goes
    	                // into the second; break stops at the first match.
    	                if (song.BeatsPerMinute >= range.Start &&
                            song.BeatsPerMinute < range.End)
                        {
                            range.Songs.Add(song);
                            break;
                        }
    	            }
    	        }

    	        for (int i = 0; i < ranges.Count; i++)
    	        {
    	            if (ranges[i].Songs.Count == 0)
                    {
                        ranges.RemoveAt(i);
                        // Steps back so the element shifted into slot i is not skipped.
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
            // The range already carries its songs from LoadData.
            var controller = new BPMSongsController(Data[rowPath.Row]);
            NavigationController?.PushViewController(controller, true);
        }
    }
}
