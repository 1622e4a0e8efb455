using System;
using System.Collections;
using System.Security.Principal;

namespace Telrevex.Util
{
	/// <summary>
	/// Facts about the user and the system the application runs on.
	/// </summary>
	public class EnvironmentUtilities
	{
		private static string contentMode = "Active";
		/// <summary>
		/// Synchronized wrapper: each single call takes a lock, but enumerating still needs
		/// SyncRoot.
		/// </summary>
		private static Hashtable failedRepository = Hashtable.Synchronized(new Hashtable());

		private EnvironmentUtilities()
		{
		}

		/// <summary>
		/// The current user belongs to the administrators (root off Windows).
		/// </summary>
		public static bool IsAdministrator
		{
			get
			{
				try
				{
					// WindowsIdentity throws off Windows, and that gives false here.
					WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
					return principal.IsInRole(WindowsBuiltInRole.Administrator);
				}
				catch (Exception)
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Windows Vista or a later Windows.
		/// </summary>
		public static bool IsWindowsVista
		{
			get
			{
				OperatingSystem os = System.Environment.OSVersion;
				// Vista is NT version 6.0, so any later Windows passes too.
				return os.Platform == PlatformID.Win32NT && os.Version.Major >= 6;
			}
		}

		/// <summary>
		/// The packages searched: "Test" for the packages in test, else the active ones.
		/// </summary>
		public static string ContentMode
		{
			get { return contentMode; }
			set { contentMode = value; }
		}

		/// <summary>
		/// The repositories that could not be reached in this session (name -> name).
		/// </summary>
		public static Hashtable FailedRepository
		{
			get { return failedRepository; }
		}
	}
}
