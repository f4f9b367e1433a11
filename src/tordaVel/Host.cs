using System;
using WelbeBex.Xplat;
using static WelbeBex.Xplat.Bootstrapper;

namespace tordaVel
{
    public class FuturePlatformException : InvalidOperationException
    {
        public FuturePlatformException()
            : base("Future platform to come...")
        {
        }
    }

    /// <summary>
    /// Static access to the platform host info; members that are not in the base host info require
    /// the host to implement ITordaVelHostInfo.
    /// </summary>
    public static class Host
    {
        public static HostOS OperatingSystem => HostInfo.OperatingSystem;
        public static string OperatingSystemVersion => HostInfo.OperatingSystemVersion;
        public static string DeviceDescription => HostInfo.DeviceDescription;
        public static float ScreenDensity => HostInfo.ScreenDensity;
        public static float ScreenWidthPoints => HostInfo.ScreenWidthPoints;
        public static float ScreenHeightPoints => HostInfo.ScreenHeightPoints;
        public static int ScreenWidthPixels => HostInfo.ScreenWidthPixels;
        public static int ScreenHeightPixels => HostInfo.ScreenHeightPixels;

        /// <summary>
        /// If the host does not implement ITordaVelHostInfo, the cast yields null and the access
        /// throws NullReferenceException.
        /// </summary>
        public static bool IsHeadless => ((HostInfo as ITordaVelHostInfo).IsHeadless);
        public static float SystemVolume
        {
            get { return (HostInfo as ITordaVelHostInfo).SystemVolume; }
            set { (HostInfo as ITordaVelHostInfo).SystemVolume = value; }
        }

        public static Guid CreateUniqueDeviceID()
        {
            return (HostInfo as ITordaVelHostInfo).CreateUniqueDeviceID();
        }

        public static long GetTotalStorageSpace(string path)
        {
            return (HostInfo as ITordaVelHostInfo).GetTotalStorageSpace(path);
        }

        public static long GetFreeStorageSpace(string path)
        {
            return (HostInfo as ITordaVelHostInfo).GetFreeStorageSpace(path);
        }
        public static bool IsPhoneFormFactor
        {
            get
            {
                // Measured in points, not pixels, so the result does not depend on screen density.
                return ScreenWidthPoints < 960F;
            }
        }
    }
}
