/*
 * Location provider for Apple platforms that throws PlatformNotSupportedException from its
 * constructor and from every member. No instance can be created, so the property and method bodies
 * are never reached.
 */
using System;
namespace tordaVel.LocationProviders
{
    public class AppleUnifiedLocationProvider : ILocationProvider
    {
        public AppleUnifiedLocationProvider()
        {
            throw new PlatformNotSupportedException();
        }

        public AuthorisationStatus AuthorisationStatus
        {
            get 
            {
                throw new PlatformNotSupportedException();
            }
        }

        public Location? CurrentLocation
        {
            get
            {
                throw new PlatformNotSupportedException();
            }
        }

        public void StartMonitoringLocation()
        {
            throw new PlatformNotSupportedException();
        }

        public void StopMonitoringLocation()
        {
            throw new PlatformNotSupportedException();
        }
    }
}
