/*
 * Read-only contracts describing the host and the running app: which operating system and version,
 * the device, screen size in both points and pixels with a density, and the app's name, display
 * name, version and user agent.
 */
namespace WelbeBex.Xplat
{
    public enum HostOS { Unknown, Android, iOS, macOS, Windows, Linux }

    public interface IHostInfo
    {
        HostOS OperatingSystem { get; }
        string OperatingSystemVersion { get; }
        string DeviceDescription { get; }
        string DeviceIdentifier { get; }

        float ScreenDensity { get; }
        float ScreenWidthPoints { get; }
        float ScreenHeightPoints { get; }
        int ScreenWidthPixels { get; }
        int ScreenHeightPixels { get; }
    }

    public interface IAppInfo
    {
        string Name { get; }
        string DisplayName { get; }
        System.Version Version { get; }
        string UserAgent { get; }
    }
}
