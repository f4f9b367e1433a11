/*
 * Adds to the Windows host facts the system volume, through the shared AudioManager whose change
 * event is forwarded from construction on, and the storage space of the drive holding a path.
 */
using System;
using tordaVel.Audio;
using WelbeBex.Xplat.Windows;

namespace tordaVel.Hosts
{
    public class WindowsHost : WindowsHostInfo, ITordaVelHostInfo
    {
        public WindowsHost()
        {
            // The subscription ties this host to AudioManager.Instance for as long as that lives;
            // the audio manager's sender is passed on unchanged.
            AudioManager.Instance.SystemVolumeChanged += (sender, e) =>
            {
                SystemVolumeChanged?.Invoke(sender, e);
            };
        }

        public bool IsHeadless
        {
            get { return false; }
        }

        public float SystemVolume
        {
            // An unknown volume (null) reads as full, 1.
            get => AudioManager.Instance.GetSystemVolume() ?? 1f;
            set => AudioManager.Instance.SetSystemVolume(value);
        }

        public long GetTotalStorageSpace(string path)
        {
            foreach (var drive in System.IO.DriveInfo.GetDrives())
            {
                // Uses the first drive whose root is a prefix of the path; the comparison is
                // case-sensitive, and a full drive counts like any other.
                if (path.StartsWith(drive.RootDirectory.FullName))
                    return drive.TotalSize;
            }
            // A path on no listed drive, such as a relative path, reports unlimited space.
            return long.MaxValue;
        }

        public long GetFreeStorageSpace(string path)
        {
            foreach (var drive in System.IO.DriveInfo.GetDrives())
            {
                if (path.StartsWith(drive.RootDirectory.FullName))
                    return drive.AvailableFreeSpace;
            }
            return long.MaxValue;   
        }

        public Guid CreateUniqueDeviceID()
        {
            return Guid.NewGuid();
        }

        public event EventHandler SystemVolumeChanged;
    }
}
