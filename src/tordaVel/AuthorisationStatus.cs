/*
 * Three-state permission value reported by ILocationProvider: undecided, granted or refused.
 */
namespace tordaVel
{
	public enum AuthorisationStatus
	{
		NotDetermined,
		Authorised,
		Denied
	}
}
