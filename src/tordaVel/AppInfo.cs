/*
 * Re-exposes the bootstrapper's app info under this namespace as read-only static properties. Each
 * read goes straight to the shared bootstrapper object, so values are current at the time of
 * reading; the display version and revision are computed by a call on every read.
 */
using System;
using WelbeBex.Xplat;
using static WelbeBex.Xplat.Bootstrapper;

namespace tordaVel
{
    public static class AppInfo
    {
        public static string Name { get { return WelbeBex.Xplat.Bootstrapper.AppInfo.Name; } }
        public static string DisplayName { get { return WelbeBex.Xplat.Bootstrapper.AppInfo.DisplayName; } }
        public static Version Version { get { return WelbeBex.Xplat.Bootstrapper.AppInfo.Version; } }
        public static string DisplayVersion { get { return WelbeBex.Xplat.Bootstrapper.AppInfo.DisplayVersion(); } }
        public static string DisplayRevision { get { return  WelbeBex.Xplat.Bootstrapper.AppInfo.DisplayRevision(); } }
        public static string UserAgent { get { return WelbeBex.Xplat.Bootstrapper.AppInfo.UserAgent; } }
    }
}
