/*
 * Forwards jukebox calls for one device to the shared APIClient and copies the fetched requests
 * into an array. Errors propagate to the caller; JukeboxBroker catches and logs them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using tordaVel.API.Client;
using tordaVel.API.Models;

namespace tordaVel.JukeboxBrokers
{
	public class DefaultJukeboxBroker : IJukeboxBroker
	{
        public async Task SetUpcomingSongsAsync(string deviceUDID, IEnumerable<UpcomingSong> upcomingSongs)
        {
            await APIClient.Instance.SetUpcomingJukeboxSongsForDeviceAsync(deviceUDID, upcomingSongs).ConfigureAwait(false);
        }

        public async Task<JukeboxSongRequest[]> GetRequestedSongsAsync(string deviceUDID)
        {
            return (await APIClient.Instance.GetJukeboxSongRequestsForDeviceAsync(deviceUDID).ConfigureAwait(false)).ToArray();
        }
    }
}
