namespace tordaVel.API.Models
{
	/// <summary>
	/// The kind of app calling the v2 API, sent with every request.
	/// </summary>
	public enum AppType
	{
		iOSApp
	}
}
