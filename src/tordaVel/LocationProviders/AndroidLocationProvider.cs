/*
 * Android location provider in which every member, the constructor included, throws
 * PlatformNotSupportedException. Creating one therefore always fails, and its other members can't
 * be reached through an instance.
 */
using System;
namespace tordaVel.LocationProviders
{
    public class AndroidLocationProvider : ILocationProvider
    {
        public AndroidLocationProvider()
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
