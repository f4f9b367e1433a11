/*
 * Declares P/Invoke bindings to the WinSparkle native updater's C functions, each mapped by its
 * exact entry point with the cdecl calling convention. App.OnStartup sets automatic checks, the
 * appcast URL, the app details and the build before calling Init.
 */
using System.Runtime.InteropServices;

namespace tordaVel
{
    internal class WinSparkle
    {
        /// <summary>
        /// A delegate handed to native code must stay referenced from managed code while WinSparkle
        /// can call it, or the garbage collector may free it.
        /// </summary>
        public delegate int WinSparkleCanShutdownCheckCallback();
        [DllImport("WinSparkle.dll", EntryPoint = "win_sparkle_set_can_shutdown_callback", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true)]
        public static extern void SetCanShutdownCallback(WinSparkleCanShutdownCheckCallback cb);

        public delegate void WinSparkleRequestShutdownCallback();
        [DllImport("WinSparkle.dll", EntryPoint = "win_sparkle_set_shutdown_request_callback", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true)]
        public static extern void SetShutdownRequestCallback(WinSparkleRequestShutdownCallback cb);

        /// <summary>
        /// Settings calls belong before Init, which starts the updater with them.
        /// </summary>
        [DllImport("WinSparkle.dll", EntryPoint = "win_sparkle_init", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true)]
        public static extern void Init();
        [DllImport("WinSparkle.dll", EntryPoint = "win_sparkle_cleanup", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true)]

        public static extern void Cleanup();
        [DllImport("WinSparkle.dll", EntryPoint = "win_sparkle_set_appcast_url", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true)]
        public static extern void SetAppcastUrl(string url);
        /// <summary>
        /// Unicode marshalling passes these strings as UTF-16, while the appcast URL and registry
        /// path are marshalled as ANSI.
        /// </summary>
        [DllImport("WinSparkle.dll", EntryPoint = "win_sparkle_set_app_details", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, ExactSpelling = true)]
        public static extern void SetAppDetails(string companyName, string appName, string appVersion);
        [DllImport("WinSparkle.dll", EntryPoint = "win_sparkle_set_app_build_version", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, ExactSpelling = true)]
        public static extern void SetAppBuildVersion(string build);
        [DllImport("WinSparkle.dll", EntryPoint = "win_sparkle_set_registry_path", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true)]
        public static extern void SetRegistryPath(string path);
        [DllImport("WinSparkle.dll", EntryPoint = "win_sparkle_check_update_with_ui", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true)]
        public static extern void CheckUpdateWithUI();
        [DllImport("WinSparkle.dll", EntryPoint = "win_sparkle_check_update_without_ui", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true)]
        public static extern void CheckUpdateWithoutUI();

        /// <summary>
        /// Takes an int flag; App.OnStartup passes 1 to turn periodic checks on.
        /// </summary>
        [DllImport("WinSparkle.dll", EntryPoint = "win_sparkle_set_automatic_check_for_updates", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true)]
        public static extern void SetAutomaticCheckForUpdates(int state);
    }
}
