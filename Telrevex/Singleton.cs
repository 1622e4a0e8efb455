using System;
using System.Collections;
using System.IO;

namespace Telrevex
{
	/// <summary>
	/// Lets one instance of an application run on the machine at a time. The instance holds a lock
	/// on a file named after the application in the temporary folder; the system drops the lock
	/// when the process ends.
	/// </summary>
	public class Singleton
	{
		// application name -> open lock file
		private static Hashtable lockFiles = new Hashtable();
		private static readonly object sync = new object();

		private Singleton()
		{
		}

		/// <summary>
		/// Takes the lock of the application.
		/// </summary>
		/// <param name="name">name of the application</param>
		/// <returns>true for the first instance; false when another instance holds the lock</returns>
		public static bool AmIFirst(string name)
		{
			// sync guards lockFiles between the threads of this process.
			lock (sync)
			{
				// this process holds it already (closing a second handle of the file would drop the lock)
				if (lockFiles.ContainsKey(name))
					return false;
				FileStream stream = null;
				try
				{
					// FileShare.None makes the open fail with IOException while another process
					// holds the file; the one-byte lock adds to it. The file is never deleted.
					stream = new FileStream(Path.Combine(Path.GetTempPath(), name + ".lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
					stream.Lock(0, 1);
				}
				catch (IOException)
				{
					// The open may succeed and Lock fail; the handle is closed before reporting
					// false.
					if (stream != null)
						stream.Close();
					return false;
				}
				// The stream stays open for the life of the process, since closing it drops the
				// lock.
				lockFiles[name] = stream;
				return true;
			}
		}

		/// <summary>
		/// Releases the locks, so that a new instance can start.
		/// </summary>
		public static void ReleaseMutex()
		{
			lock (sync)
			{
				foreach (FileStream stream in lockFiles.Values)
				{
					try
					{
						// A stream whose unlock fails is still closed.
						stream.Unlock(0, 1);
					}
					catch (IOException)
					{
					}
					stream.Close();
				}
				lockFiles.Clear();
			}
		}

		/// <summary>
		/// Releases the locks when the application ends.
		/// </summary>
		public static void Dispose()
		{
			ReleaseMutex();
		}
	}
}
