using System.IO;

namespace tordaVel.Hosts
{
	/// <summary>
	/// Storage queries resolve a path to the first drive whose root directory prefixes it; a full
	/// drive reports no free space.
	/// </summary>
	public static class ManagedHost
	{
		public static long GetTotalStorageSpace(this ITordaVelHostInfo host, string path)
		{
			var drives = DriveInfo.GetDrives();
			
			foreach (var d in drives)
			{
				if (path.StartsWith(d.RootDirectory.FullName))
				{
					return d.TotalSize;
				}
			}
			// No matching drive yields long.MaxValue.
			return long.MaxValue;
		}

		public static long GetFreeStorageSpace(this ITordaVelHostInfo host, string path)
		{
			var drives = DriveInfo.GetDrives();

			foreach (var d in drives)
			{
				if (path.StartsWith(d.RootDirectory.FullName))
				{
					return d.AvailableFreeSpace;
				}
			}
			// Unmatched paths report unlimited free space rather than zero.
			return long.MaxValue;
		}
	}
}
