/*
 * A subscription playlist that differs from its base only in reporting its source as
 * advertisements. Both constructors pass their arguments straight to the base.
 */
using System.Collections.Generic;
using WelbeBex.Xplat;

namespace tordaVel.Models
{
	public class AdvertisementsPlaylist : SubscriptionPlaylist
	{
		public AdvertisementsPlaylist(JSONObject data, List<IAudioMedia> items)
			: base(data, items)
		{
		}

		public AdvertisementsPlaylist(PlaylistDAO playlist)
			: base(playlist)
		{
		}

		public override MediaSource Source
		{
			get { return MediaSource.Advertisement; }
		}
	}
}
