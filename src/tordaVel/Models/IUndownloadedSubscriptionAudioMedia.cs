namespace tordaVel.Models
{
	/// <summary>
	/// Subscription media that is listed in a playlist but not yet downloaded, so not playable.
	/// </summary>
	public interface IUndownloadedSubscriptionAudioMedia : IAudioMedia
	{
	}
}
