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
		
		public static int OSSuiteMask()
		{
			OSVERSIONINFOEX osvi = new OSVERSIONINFOEX();
			osvi.dwOSVersionInfoSize = System.Runtime.InteropServices.Marshal.SizeOf(osvi);
			GetVersionEx(ref osvi);
			return (int)(osvi.wSuiteMask);
		}

        
		public static int OSProductType()
		{
			OSVERSIONINFOEX osvi = new OSVERSIONINFOEX();
			osvi.dwOSVersionInfoSize = System.Runtime.InteropServices.Marshal.SizeOf(osvi);
			GetVersionEx(ref osvi);
			return (int)(osvi.wProductType);
		}
	}
}
