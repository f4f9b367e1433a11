/*
 * Supplies per-platform host objects that add headless state, system volume, storage space and
 * device-ID creation to the base host info types. Only the Linux and macOS hosts can be
 * constructed, because the Android and iOS constructors throw PlatformNotSupportedException. The
 * Darwin storage queries also throw, so storage calls on macOS fail. Linux reports itself headless
 * with a fixed full volume and sends storage queries to the managed host. macOS reads and sets the
 * volume by running osascript, and polls it on a timer to raise SystemVolumeChanged when the
 * whole-percent value changes.
 */
using System;
using System.Globalization;
using System.IO;
using tordaVel.Audio;
using WelbeBex.Xplat;
using WelbeBex.Xplat.Darwin;
using WelbeBex.Xplat.Droid;
using WelbeBex.Xplat.Linux;
using WelbeBex.Xplat.macOS;
using WelbeBex.Xplat.Windows;

namespace tordaVel.Hosts
{
    /// <summary>
    /// Extension methods for the Darwin host infos that iOSHost and macOSHost call; both storage
    /// queries throw PlatformNotSupportedException whatever the path.
    /// </summary>
    public static class DarwinHost
    {
        public static long GetTotalStorageSpace(this DarwinHostInfo hostInfo, string path)
        {
            throw new PlatformNotSupportedException();
        }

        public static long GetFreeStorageSpace(this DarwinHostInfo hostInfo, string path)
        {
            throw new PlatformNotSupportedException();
        }
    }

    public class LinuxHost : LinuxHostInfo, ITordaVelHostInfo
    {
        public bool IsHeadless
        {
            get { return true; }
        }

        /// <summary>
        /// Fixed at full volume: reads always return 1 and writes are ignored.
        /// </summary>
        public float SystemVolume
        {
            get { return 1f; }
            set { }
        }

        public long GetTotalStorageSpace(string path)
        {
            return ManagedHost.GetTotalStorageSpace(this, path);
        }

        public long GetFreeStorageSpace(string path)
        {
            return ManagedHost.GetFreeStorageSpace(this, path);
        }

        public Guid CreateUniqueDeviceID()
        {
            // Returns a fresh random GUID on each call; Settings.DeviceID saves the first one it
            // gets, so the device keeps that ID on later reads.
            return Guid.NewGuid();
        }

        public event EventHandler SystemVolumeChanged;
    }

    public class AndroidHost : AndroidHostInfo, ITordaVelHostInfo
    {
        /// <summary>
        /// Construction always throws PlatformNotSupportedException; AndroidIDToUUID is static and
        /// can still be called without an instance.
        /// </summary>
        public AndroidHost()
        {
            throw new PlatformNotSupportedException();
        }

        void OnSystemVolumeChange()
        {
            SystemVolumeChanged?.Invoke(this, null);
        }

        /// <summary>
        /// Lets outside code raise SystemVolumeChanged; handlers receive null event args.
        /// </summary>
        public void FireSystemVolumeChanged()
        {
            SystemVolumeChanged?.Invoke(this, null);
        }

        #region ITordaVelHostInfo Implementations

        /// <summary>
        /// If the ID already parses as a GUID, that GUID is returned. Otherwise a hex string of up
        /// to 16 digits is left-padded with zeros to 32 digits and read as a GUID, and anything
        /// else, null included, yields Guid.Empty. Example: "abc" becomes
        /// 00000000-0000-0000-0000-000000000abc.
        /// </summary>
        public static Guid AndroidIDToUUID(string androidID)
        {
            var guid = Guid.Empty;
            if (!Guid.TryParse(androidID ?? "", out guid))
            {
                ulong id;
                // The 16-character cap keeps the value within 64 bits, and the padding then gives
                // exactly the 32 hex digits the Guid constructor reads.
                if (androidID != null && androidID.Length <= 16 && ulong.TryParse(androidID, NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out id))
                    guid = new Guid(androidID.PadLeft(32, '0'));
                else
                    guid = Guid.Empty;
            }
            return guid;
        }

        public Guid CreateUniqueDeviceID()
        {
            throw new PlatformNotSupportedException();
        }

        public bool IsHeadless
        {
            get { return false; }
        }

        public float SystemVolume
        {
            get { throw new PlatformNotSupportedException(); }
            set { throw new PlatformNotSupportedException(); }
        }

        public long GetTotalStorageSpace(string path)
        {
            throw new PlatformNotSupportedException();
        }

        public long GetFreeStorageSpace(string path)
        {
            throw new PlatformNotSupportedException();
        }

        public event EventHandler SystemVolumeChanged;
        #endregion
    }

    public class iOSHost : WelbeBex.Xplat.iOS.iOSHostInfo, ITordaVelHostInfo
    {
        /// <summary>
        /// Construction always throws. Of the members, the volume getter throws while the setter
        /// discards the value, and the storage queries go to the Darwin extensions, which throw.
        /// </summary>
        public iOSHost()
        {
            throw new PlatformNotSupportedException();
        }

        #region ITordaVelHostInfo Implementations

        public bool IsHeadless
        {
            get { return false; }
        }

        public float SystemVolume
        {
            get { throw new PlatformNotSupportedException(); }
            set { }
        }

        public long GetTotalStorageSpace(string path)
        {
            return DarwinHost.GetTotalStorageSpace(this, path);
        }

        public long GetFreeStorageSpace(string path)
        {
            return DarwinHost.GetFreeStorageSpace(this, path);
        }

        public Guid CreateUniqueDeviceID()
        {
            return Guid.NewGuid();
        }

        public event EventHandler SystemVolumeChanged;
        #endregion
    }

    public class macOSHost : macOSHostInfo, ITordaVelHostInfo
    {
        bool isHeadless;

        /// <summary>
        /// One-shot timer that the tick handler restarts itself.
        /// </summary>
        System.Timers.Timer volumeCheckTimer;
        /// <summary>
        /// Last seen volume in whole percent. It starts at -1, so the first reading in the 0 to 100
        /// range counts as a change and raises SystemVolumeChanged.
        /// </summary>
        int volume = -1;

        public macOSHost(bool isHeadless)
        {
            this.isHeadless = isHeadless;

            // Polls 250 ms after each check ends because the volume is only available by running a
            // script; each tick starts a process, and the timer is restarted only when the tick is
            // done, so ticks never overlap.
            volumeCheckTimer = new System.Timers.Timer(250) { AutoReset = false };
            volumeCheckTimer.Elapsed += (sender, e) =>
            {
                try
                {
                    // Volume is compared in whole percent: a script output of 37 reads as 0.37 and
                    // converts back to 37 here, so only a change of at least one percent raises
                    // the event.
                    int v = (int)(SystemVolume * 100f);
                    if (v != volume)
                    {
                        volume = v;
                        SystemVolumeChanged?.Invoke(this, null);
                    }
                }
                finally
                {
                    // Sits in finally so polling continues even when running or parsing the script
                    // throws.
                    volumeCheckTimer.Start();
                }
            };
            volumeCheckTimer.Start();
        }

        #region ITordaVelHostInfo Implementations

        public bool IsHeadless
        {
            get { return isHeadless; }
        }

        public float SystemVolume
        {
			get
			{
				// Parses the script's trimmed output as an integer percent and divides by 100, so
				// an output of 50 gives 0.5; output that isn't an integer makes int.Parse throw.
				return int.Parse(WelbeBex.Xplat.Shell.Execute("osascript", "-e 'output volume of (get volume settings)'").Trim()) / 100f;
			}
			set
			{
				// Scales the 0 to 1 value to a percent and truncates it: 0.756 sets 75.
				WelbeBex.Xplat.Shell.Execute("osascript", string.Format("-e 'set volume output volume {0}'", (int)(value * 100f)));
			}
        }

        public long GetTotalStorageSpace(string path)
        {
            return DarwinHost.GetTotalStorageSpace(this, path);
        }

        public long GetFreeStorageSpace(string path)
        {
            return DarwinHost.GetFreeStorageSpace(this, path);
        }

        public Guid CreateUniqueDeviceID()
        {
            return Guid.NewGuid();
        }

        /// <summary>
        /// Raised from the polling timer on a thread-pool thread, not the thread that built the
        /// host, with null event args.
        /// </summary>
        public event EventHandler SystemVolumeChanged;
        #endregion
    }
}
