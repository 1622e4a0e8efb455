/*
 * Restarts the machine when an update needs it. On a Windows host, RestartSystem enables the
 * shutdown privilege in the process token and then calls ExitWindowsEx with the reboot and
 * force-if-hung flags and a planned-installation reason. On other hosts it only logs a warning.
 * BNeedReboot is a static flag other code can set; RestartSystem does not read it. Failures are
 * logged and never thrown.
 */
using System;
using System.Runtime.InteropServices;
using Rendavan.Util.Log;

namespace Rendavan.Util
{
	/// <summary>
	/// Restarts the machine when an installed update needs it.
	/// </summary>
	public class ExitWindows
	{
		#region Win32

		private const int SE_PRIVILEGE_ENABLED = 0x00000002;
		private const int TOKEN_QUERY = 0x00000008;
		private const int TOKEN_ADJUST_PRIVILEGES = 0x00000020;
		private const string SE_SHUTDOWN_NAME = "SeShutdownPrivilege";
		private const int EWX_REBOOT = 0x00000002;
		private const int EWX_FORCEIFHUNG = 0x00000010;
		// SHTDN_REASON_MAJOR_APPLICATION | SHTDN_REASON_MINOR_INSTALLATION | SHTDN_REASON_FLAG_PLANNED
		private const uint SHTDN_REASON = 0x80040002;

		/// <summary>
		/// Pack = 1 lays this out as TOKEN_PRIVILEGES with one LUID_AND_ATTRIBUTES entry: a 4-byte
		/// count, an 8-byte LUID and 4-byte attributes, 16 bytes in all.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		private struct TokPriv1Luid
		{
			public int Count;
			public long Luid;
			public int Attr;
		}

		[DllImport("kernel32.dll", ExactSpelling = true)]
		private static extern IntPtr GetCurrentProcess();

		[DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
		private static extern bool OpenProcessToken(IntPtr h, int acc, ref IntPtr phtok);

		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern bool LookupPrivilegeValue(string host, string name, ref long pluid);

		[DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
		private static extern bool AdjustTokenPrivileges(IntPtr htok, bool disall, ref TokPriv1Luid newst, int len, IntPtr prev, IntPtr relen);

		[DllImport("user32.dll", ExactSpelling = true, SetLastError = true)]
		private static extern bool ExitWindowsEx(int flg, uint rea);

		#endregion

		private static RendavanLogger logger = RendavanLogger.Instance;

		/// <summary>
		/// An installed update asks for a restart.
		/// </summary>
		public static bool BNeedReboot = false;

		private ExitWindows()
		{
		}

		/// <summary>
		/// Asks the system to restart. Where the Windows shutdown functions are not there,
		/// the request is logged and nothing is restarted.
		/// </summary>
		public static void RestartSystem()
		{
			if (!Rendavan.Gur.Wow64.IsWindowsHost)
			{
				logger.Warning("A restart of the system was requested; it is left to the administrator of this host.");
				return;
			}
			try
			{
				TokPriv1Luid tp;
				IntPtr htok = IntPtr.Zero;
				// ExitWindowsEx refuses a reboot unless the shutdown privilege is enabled in the
				// token, so these steps must come first.
				OpenProcessToken(GetCurrentProcess(), TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, ref htok);
				// Count 1 tells AdjustTokenPrivileges that one entry follows; LookupPrivilegeValue
				// then fills its LUID from the privilege name.
				tp.Count = 1;
				tp.Luid = 0;
				tp.Attr = SE_PRIVILEGE_ENABLED;
				LookupPrivilegeValue(null, SE_SHUTDOWN_NAME, ref tp.Luid);
				// A zero length and null pointers mean the previous privilege state is not
				// returned.
				AdjustTokenPrivileges(htok, false, ref tp, 0, IntPtr.Zero, IntPtr.Zero);
				// SetLastError = true on the import lets GetLastWin32Error report why the call
				// failed.
				if (!ExitWindowsEx(EWX_REBOOT | EWX_FORCEIFHUNG, SHTDN_REASON))
					logger.Severe("The system could not be restarted, error " + Marshal.GetLastWin32Error());
			}
			catch (Exception e)
			{
				// Errors are logged here rather than thrown, so the caller continues.
				logger.Severe("The system could not be restarted", e);
			}
		}
	}
}
