/*
 * Answers whether a process with a given name is running by trying up to four lookups in turn: the
 * .NET process list, a WMI query over Win32_Process, a Toolhelp snapshot, and an export of
 * tools.dll. The first lookup that returns true ends the chain. Each lookup catches its own
 * exceptions and returns false, so a failure just moves on to the next one. Each lookup reports
 * through the shared static logger.
 */
using System;
using System.Diagnostics;
using System.Management;
using System.Runtime.InteropServices;
using System.IO;
using Telrevex.Util.Log;

namespace Telrevex.Util
{
	/// <summary>
	/// Summary description for ProcessRunningUtil.
	/// </summary>
	public class ProcessRunningUtil
	{

		#region Delegate

		/// <summary>
		/// Shared by all callers and starts as a NullLogger, so the lookups can log before any
		/// logger is assigned and their messages are discarded.
		/// </summary>
		private static ILogger logger = new NullLogger();
		#endregion

		#region fPublic static methods

		public static ILogger Logger
		{
			get 
			{
				return logger;
			}
			// Null is refused, so the lookup methods can call logger without checking it.
			set 
			{
				if (value == null)
					throw new NullReferenceException ( "The logger can not be null" );
				else
					logger = value;
			}
		}
		/// <summary>
		/// processName is compared against file names stripped of their extension. Because ||
		/// short-circuits, later and costlier lookups run only after earlier ones return false. For
		/// an absent process, all four run.
		/// </summary>
		public static bool IsProcessRunning(string processName)
		{
			
			// Try each way in turn to find the process named processName
			return IsProcessRunningByName(processName) || IsProcessRunningByWMI(processName) || IsProcessRunningBySnapShot(processName)  || IsProcessRunningByTool(processName);

		}
	    #endregion

		#region Private static methods
		/// <summary>
		/// Check if the given  the process is running by System.Diagnostics
		/// </summary>
		/// <param name="processName">name of process</param>
		/// <returns>the result</returns>
		private static bool IsProcessRunningByName(string processName)
		{
			bool result = false;
		
			try
			{		
				Process[] processArray = Process.GetProcessesByName(processName);
				if ( processArray != null && processArray.Length > 0)
				{
					logger.Log(Telrevex.Util.Log.Level.Info, "find process: "+processName+" by Sysem.Diagnostics");
					result = true;
				}
			}
			catch (Exception e)
			{
				logger.Log(Telrevex.Util.Log.Level.Severe, "Can't get the process from system. error message: "+e.Message);
				result = false;
			}

			return result;
		}

		/// <summary>
		/// Check if the given process is running by WMI
		/// </summary>
		/// <param name="processName">name of process</param>
		/// <returns>the result</returns>
		private static bool IsProcessRunningByWMI(string processName)
		{
			bool result = false;
			object appPath = null;

			string queryString = "SELECT * FROM Win32_Process";
			try
			{
				ManagementObjectSearcher objectSearcher = new ManagementObjectSearcher ( queryString);
				
				// Rows with a null ExecutablePath are skipped. The match ignores case through
				// ToUpper on both sides, so C:\App\Foo.EXE matches foo.
				foreach ( ManagementObject processObject in objectSearcher.Get() )
				{
					PropertyDataCollection classProperties = processObject.Properties;					
					appPath = classProperties["ExecutablePath"].Value;

					if (appPath != null && Path.GetFileNameWithoutExtension(appPath.ToString()).ToUpper() == processName.ToUpper())
					{
						logger.Log(Telrevex.Util.Log.Level.Info, "find process: "+processName+" by WMI");
						result = true;
						break;
					}
				}
			}
			catch (Exception e)
			{
				logger.Log(Telrevex.Util.Log.Level.Severe, "Can't get the process from WMI. error message: "+e.Message);
				result = false;
			}

			return result;
			
		}

		/// <summary>
		/// Check if the given process is running by a process snapshot
		/// </summary>
		/// <returns>the result</returns>
		private static bool IsProcessRunningBySnapShot(string processName)
		{
			bool result = false;

			IntPtr snapShotHandle = IntPtr.Zero;
			try
			{
				PROCESSENTRY32 processInfo = new PROCESSENTRY32();
				// Toolhelp requires dwSize to hold the structure size before Process32First, or
				// the call fails.
				processInfo.dwSize = (uint) Marshal.SizeOf(typeof(PROCESSENTRY32));

				// Flag 0x2 asks for processes only, and the process ID argument is ignored for
				// this kind of snapshot.
				snapShotHandle = CreateToolhelp32Snapshot((uint)SnapshotFlags.Process,0);
				
				if (Process32First(snapShotHandle,ref processInfo ))
				{
					do
					{
						// Unlike the WMI lookup, this comparison is case-sensitive: a szExeFile of
						// Foo.exe matches Foo but not foo.
						if (processName  ==  Path.GetFileNameWithoutExtension(processInfo.szExeFile))
						{
							logger.Log(Telrevex.Util.Log.Level.Info, "find process: "+processName+" by Snapshot");
							result = true;
							break;
						}
					}while ( Process32Next(snapShotHandle, ref processInfo));
				}
				else
				{
					// GetLastWin32Error is meaningful here because the imports set
					// SetLastError=true.
					logger.Log(Telrevex.Util.Log.Level.Severe, "Can't get the process from snapshot. error code: " + Marshal.GetLastWin32Error() );
					result = false;
				}
			}
			catch (Exception e)
			{
				logger.Log(Telrevex.Util.Log.Level.Severe, "Can't get the process from snapshot. error message: "+e.Message);
				result = false;
			}
			finally
			{
				// A failed CreateToolhelp32Snapshot returns -1 rather than zero, so both values
				// are excluded before closing.
				if (snapShotHandle != IntPtr.Zero && snapShotHandle != new IntPtr(-1))
					CloseHandle(snapShotHandle);
			}

			return result;
		
		}

		/// <summary>
		/// this function has poor performance,just use it as the last resort
		/// </summary>
		private static bool IsProcessRunningByTool(string processName)
		{
			bool result = false;

			// Reached only after the other three lookups have returned false. A miss is logged at
			// Severe here, while the other lookups log only hits.
			result = IsProcessRunningDll(processName);

			if (result)
				logger.Log( Telrevex.Util.Log.Level.Info, "find process: "+processName+" by Tool");
			else
				logger.Log( Telrevex.Util.Log.Level.Severe, "can't find process: "+processName+" by Tool");

			return result;
		}


		#endregion

		#region Invoke DLL
		
		[DllImport("tools.dll", EntryPoint="IsProcessRunning")]
		private static extern  bool IsProcessRunningDll(string appName);
	
		#endregion
        
		#region Kernel32.dll

		/// <summary>
		/// With CharSet.Auto the runtime binds to the Unicode entry points on current Windows. This
		/// matches the structure's CharSet, so szExeFile marshals as wide characters.
		/// </summary>
		[DllImport("kernel32", CharSet=CharSet.Auto, SetLastError=true)]
		private static extern IntPtr CreateToolhelp32Snapshot([In]uint dwFlags, [In]uint th32ProcessID);
		[DllImport("kernel32", CharSet=CharSet.Auto, SetLastError=true)]
		private static extern bool Process32First([In]IntPtr hSnapshot, ref PROCESSENTRY32 lppe);
		[DllImport("kernel32", CharSet=CharSet.Auto, SetLastError=true)]
		private static extern bool Process32Next([In]IntPtr hSnapshot, ref PROCESSENTRY32 lppe);
		[DllImport("kernel32", SetLastError=true)]
		private static extern bool CloseHandle([In]IntPtr hObject);

		
		/// <summary>
		/// Field order and types mirror the native PROCESSENTRY32. th32DefaultHeapID is IntPtr
		/// because the native field is pointer-sized, and szExeFile is a fixed buffer of 260
		/// characters.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
		private struct PROCESSENTRY32
		{
			private const int MAX_PATH = 260;

			internal uint dwSize;
			internal uint cntUsage;
			internal uint th32ProcessID;
			internal IntPtr th32DefaultHeapID;
			internal uint th32ModuleID;
			internal uint cntThreads;
			internal uint th32ParentProcessID;
			internal int pcPriClassBase;
			internal uint dwFlags;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=MAX_PATH)]
			internal string szExeFile;
		}

		/// <summary>
		/// All (0x1F) is the union of the first five flags; the code passes only Process.
		/// </summary>
		[Flags]
		private enum SnapshotFlags : uint
		{
			HeapList = 0x00000001,
			Process = 0x00000002,
			Thread = 0x00000004,
			Module = 0x00000008,
			Module32 = 0x00000010,
			Inherit = 0x80000000,
			All = 0x0000001F
		}
		#endregion

		public static void Main ()
		{
		}
	}
}
