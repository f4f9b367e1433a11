/*
 * Location source with start and stop monitoring; CurrentLocation is nullable, so callers must
 * handle having no location.
 */
namespace tordaVel.LocationProviders
{
	public interface ILocationProvider
	{
		AuthorisationStatus AuthorisationStatus { get; }
		Location? CurrentLocation { get; }
		void StartMonitoringLocation();
		void StopMonitoringLocation();
	}
}
