/*
 * Shows one BPM range's songs, sectioned by exact tempo. LoadData takes the range's song list and
 * sorts it by BPM. The overridden SongGroups then buckets the songs by a "<bpm> BPM" key, so
 * sections come out in ascending tempo, with titles sorted inside each section.
 */
using Plugin.GoogleAnalytics;
using tordaVel.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace tordaVel.UI.Controllers
{
    public class BPMSongsController : SongListController
    {
        BPMRange bpmRange;

        /// <summary>
        /// This class's own cache, separate from the base class's; built on first read.
        /// </summary>
        OrderedDictionary<string, List<ISong>> songGroups;

        protected override OrderedDictionary<string, List<ISong>> SongGroups
        {
            get
            {
                if (songGroups == null)
                {
                    songGroups = new OrderedDictionary<string, List<ISong>>();

                    //Get song groupings
                    foreach (var song in Songs)
                    {
                        // E.g. a song at 128 goes under "128 BPM".
                        var key = $"{song.BeatsPerMinute} BPM";
                        if (!songGroups.TryGetValue(key, out List<ISong> group))
                        {
                            group = new List<ISong>();
                            songGroups[key] = group;
                        }
                        group.Add(song);
                    }

                    //Sort inside groups
                    foreach (var group in songGroups)
                        group.Value.Sort((x, y) => x.Title.ComparableString().CompareTo(y.Title.ComparableString()));
                }
                return songGroups;
            }
        }

        public BPMSongsController(BPMRange bpmRange)
        {
            Title = bpmRange.Name;
            this.bpmRange = bpmRange;
        }

        protected override async Task<List<ISong>> LoadData()
        {
            return await Task.Run(() =>
            {
                // The Songs setter sorts the range's own list in place by title.
                Songs = bpmRange.Songs;
                // Re-sorts by tempo; section order follows it, because keys are added as first
                // met.
                Songs.Sort((x, y) => x.BeatsPerMinute.CompareTo(y.BeatsPerMinute));
                return Songs;
            });
        }
    }
}
