/*
 * Asynchronous exchange keyed by device UDID: push the upcoming song list, then fetch the
 * requested songs as an array.
 */
using tordaVel.API.Models;
using System.Threading.Tasks;

namespace tordaVel
{
	public interface IJukeboxBroker
	{
		Task SetUpcomingSongsAsync(string deviceUDID, System.Collections.Generic.IEnumerable<UpcomingSong> upcomingSongs);
		Task<JukeboxSongRequest[]> GetRequestedSongsAsync(string deviceUDID);
	}
}
