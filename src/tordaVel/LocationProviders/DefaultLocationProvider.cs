/*
 * Location provider that reports itself authorised yet never has a location: CurrentLocation is
 * always null, and starting or stopping monitoring does nothing.
 */
using WelbeBex.Xplat;

namespace tordaVel.LocationProviders
{
    public class DefaultLocationProvider : ILocationProvider
    {
        public AuthorisationStatus AuthorisationStatus
        {
            get { return AuthorisationStatus.Authorised; }
        }

        public Location? CurrentLocation
        {
            get { return default(Location?); }
        }

        public void StartMonitoringLocation()
        {
        }

        public void StopMonitoringLocation()
        {
        }
    }
}
