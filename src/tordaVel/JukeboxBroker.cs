/*
 * Static front for the jukebox: one DefaultJukeboxBroker, created once, receives the device ID
 * from Settings on every call. Failures are logged, not thrown, so setting upcoming songs fails
 * quietly and fetching requests yields an empty array.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using tordaVel.API.Models;
using tordaVel.JukeboxBrokers;
using WelbeBex.Xplat;

namespace tordaVel
{
	public class JukeboxBroker
	{
		static readonly IJukeboxBroker broker;

		static JukeboxBroker()
		{
			var hostOS = Host.OperatingSystem;
			broker = new DefaultJukeboxBroker();
		}

		public static async Task SetUpcomingSongsAsync(IEnumerable<UpcomingSong> upcomingSongs)
		{
			try
			{
				// Reading Settings.DeviceID may create and store a new device ID on first use.
				await broker.SetUpcomingSongsAsync(Settings.DeviceID, upcomingSongs).ConfigureAwait(false);
			}
			catch (System.Exception ex)
			{
				Log.Error("JukeboxBroker.SetUpcomingSongsAsync failed.", ex);
			}
		}

		public static async Task<JukeboxSongRequest[]> GetRequestedSongsAsync()
		{
			try
			{
				return await broker.GetRequestedSongsAsync(Settings.DeviceID).ConfigureAwait(false);
			}
			catch (System.Exception ex)
			{
				Log.Error("JukeboxBroker.GetRequestedSongsAsync failed.", ex);
			}
			return new JukeboxSongRequest[0];
		}
	}
}
