using System;
using System.IO;

namespace Telrevex.Util
{
	/// <summary>
	/// Disk space of the drives.
	/// </summary>
	public class DiskUtilities
	{
		private DiskUtilities()
		{
		}

		/// <summary>
		/// Free bytes available to the user on the drive ("C:", "C:\") or on the file system
		/// holding the path; 0 when it can not be measured. A drive letter names no drive off
		/// Windows: there the file system of the current directory is measured.
		/// </summary>
		public static long AvailableDiskSpace(string drive)
		{
			try
			{
				string path = drive;
				// Off Windows, a path not starting with '/' (such as "C:") falls back to the
				// current directory.
				if (path == null || path.Trim().Length == 0 || (Path.DirectorySeparatorChar == '/' && !path.StartsWith("/")))
					path = Directory.GetCurrentDirectory();
				else if (path.Length == 2 && path[1] == ':')
					path += Path.DirectorySeparatorChar;
				// "C:" became "C:\" above, so GetFullPath gives the root and not the current
				// directory of that drive.
				path = Path.GetFullPath(path);

				DriveInfo best = null;
				foreach (DriveInfo d in DriveInfo.GetDrives())
				{
					string root = d.RootDirectory.FullName;
					// Drives that are not ready are skipped, and the longest matching root wins,
					// so /home on its own mount beats /.
					if (path.StartsWith(root, StringComparison.OrdinalIgnoreCase) && d.IsReady
						&& (best == null || root.Length > best.RootDirectory.FullName.Length))
						best = d;
				}
				return best == null ? 0 : best.AvailableFreeSpace;
			}
			catch (Exception)
			{
				return 0;
			}
		}
	}
}
