/*
 * Supplies the host version facts used to build the host section model. Major and minor versions
 * come from Environment.OSVersion, while suite mask and product type come from an OSVERSIONINFOEX
 * filled by GetVersionEx. When kernel32 or the entry point is missing, HostVersionEx fills the
 * same structure from the runtime's version data and the OS release file instead.
 */
using System;
using System.Runtime.InteropServices;

namespace Rendavan.GenericPackageInstaller
{
	/// <summary>
	/// Summary description for OperatingSystemInfo.
	/// </summary>
	public class OperatingSystemInfo
	{
		public OperatingSystemInfo()
		{
		}
		
		/// <summary>
		/// Sequential layout follows the native structure field for field; szCSDVersion is
		/// marshalled inline as a fixed 128-character buffer.
		/// </summary>
		[StructLayout (LayoutKind.Sequential)]
		public struct OSVERSIONINFOEX
		{
			public int dwOSVersionInfoSize; 
			public int dwMajorVersion; 
			public int dwMinorVersion; 
			public int dwBuildNumber; 
			public int dwPlatformId; 
			[MarshalAs(UnmanagedType.ByValTStr,SizeConst=128)] 
			public string szCSDVersion;
			public short wServicePackMajor; 
			public short wServicePackMinor; 
			public short wSuiteMask; 
			public byte wProductType; 
			public byte wReserved; 
		}

		[DllImport("kernel32.dll",EntryPoint="GetVersionEx")]
		public static extern int GetVersionEx(ref OSVERSIONINFOEX info);
		
		public static int OSMajorVersion()
		{
			return System.Environment.OSVersion.Version.Major;
		}
		
		public static int OSMinorVersion()
		{
			return System.Environment.OSVersion.Version.Minor;
		}
		
		private const byte VER_NT_WORKSTATION = 1;
		private const byte VER_NT_SERVER = 3;
		private const short VER_SUITE_TERMINAL = 0x10;
		private const short VER_SUITE_SINGLEUSERTS = 0x100;

		/// <summary>
		/// GetVersionEx, or where kernel32 is missing (Mono off Windows) the same facts read from this machine:
		/// a server when the OS release says so, otherwise a workstation.
		/// </summary>
		private static void HostVersionEx(ref OSVERSIONINFOEX osvi)
		{
			try
			{
				GetVersionEx(ref osvi);
			}
			catch(Exception e)
			{
				// Only a missing library or entry point selects the fallback; any other failure is
				// rethrown.
				if(!(e is DllNotFoundException || e is EntryPointNotFoundException))
					throw;

				System.Version version = System.Environment.OSVersion.Version;
				string release = "";
				if(System.IO.File.Exists("/etc/os-release"))
					release = System.IO.File.ReadAllText("/etc/os-release").ToLower();

				osvi.dwMajorVersion = version.Major;
				osvi.dwMinorVersion = version.Minor;
				osvi.dwBuildNumber = version.Build;
				osvi.dwPlatformId = (int)System.Environment.OSVersion.Platform;
				osvi.szCSDVersion = System.Environment.OSVersion.ServicePack;
				// A release file containing "server" anywhere yields product type 3 and suite mask
				// 0x10|0x100 = 0x110. Anything else, including a missing file, yields product type
				// 1 and mask 0x100.
				if(release.IndexOf("server") >= 0)
				{
					osvi.wProductType = VER_NT_SERVER;
					osvi.wSuiteMask = VER_SUITE_TERMINAL | VER_SUITE_SINGLEUSERTS;
				}
				else
				{
					osvi.wProductType = VER_NT_WORKSTATION;
					osvi.wSuiteMask = VER_SUITE_SINGLEUSERTS;
				}
			}
		}

		public static int OSSuiteMask()
		{
			OSVERSIONINFOEX osvi = new OSVERSIONINFOEX();
			// GetVersionEx reads the size field to tell which structure it was given, so the size
			// is set before every call.
			osvi.dwOSVersionInfoSize = System.Runtime.InteropServices.Marshal.SizeOf(osvi);
			HostVersionEx(ref osvi);
			return (int)(osvi.wSuiteMask);
		}

        
		public static int OSProductType()
		{
			OSVERSIONINFOEX osvi = new OSVERSIONINFOEX();
			osvi.dwOSVersionInfoSize = System.Runtime.InteropServices.Marshal.SizeOf(osvi);
			HostVersionEx(ref osvi);
			return (int)(osvi.wProductType);
		}
	}
}
