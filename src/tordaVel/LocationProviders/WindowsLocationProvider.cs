/*
 * Wraps the .NET Framework GeoCoordinateWatcher at high accuracy. The watcher's permission is
 * mapped to the authorisation status, its position becomes the current location once the
 * coordinate is known, and start and stop pass straight to it. Position changes are only logged at
 * debug level, so callers read CurrentLocation when they need a value.
 */
using WelbeBex.Xplat;

namespace tordaVel.LocationProviders
{
    public class WindowsLocationProvider : ILocationProvider
    {
        System.Device.Location.GeoCoordinateWatcher nativeWatcher;

        public WindowsLocationProvider()
        {
            nativeWatcher = new System.Device.Location.GeoCoordinateWatcher(System.Device.Location.GeoPositionAccuracy.High);
            nativeWatcher.PositionChanged += (sender, e) =>
            {
                Log.Debug("Device location updated: " + e.Position.Location);
            };
        }

        public AuthorisationStatus AuthorisationStatus
        {
            get
            {
                switch (nativeWatcher.Permission)
                {
                    case System.Device.Location.GeoPositionPermission.Granted:
                        return AuthorisationStatus.Authorised;
                    case System.Device.Location.GeoPositionPermission.Denied:
                        return AuthorisationStatus.Denied;
                    default:
                        // Any other permission, such as Unknown, is reported as not determined.
                        return AuthorisationStatus.NotDetermined;
                }
            }
        }

        public Location? CurrentLocation
        {
            get
            {
                // A missing position, or one whose coordinate is unknown, yields null; otherwise
                // the watcher's position is returned through its conversion to Location.
                if (nativeWatcher.Position != null && 
                    nativeWatcher.Position.Location != null &&
                    !nativeWatcher.Position.Location.IsUnknown)
                    return nativeWatcher.Position;
                else
                    return default(Location?);
            }
        }

        public void StartMonitoringLocation()
        {
            // Passing false lets the system show its permission prompt when one is needed.
            nativeWatcher.Start(false);
        }

        public void StopMonitoringLocation()
        {
            nativeWatcher.Stop();
        }
    }
}
