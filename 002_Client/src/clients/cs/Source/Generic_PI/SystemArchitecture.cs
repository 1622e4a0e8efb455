using System.Runtime.InteropServices;

namespace Rendavan.GenericPackageInstaller
{
	/// <summary>
	/// Reads the processor architecture of the host.
	/// </summary>
	public class SystemArchitecture
	{
		public SystemArchitecture()
		{
		}

		[StructLayout (LayoutKind.Sequential)]
		public struct SYSTEM_INFO
		{
			internal _PROCESSOR_INFO_UNION uProcessorInfo;
			public uint dwPageSize;
			public uint lpMinimumApplicationAddress;
			public uint lpMaximumApplicationAddress;
			public uint dwActiveProcessorMask;
			public uint dwNumberOfProcessors;
			public uint dwProcessorType;
			public uint dwAllocationGranularity;
			public uint dwProcessorLevel;
			public uint dwProcessorRevision;
		}

		[StructLayout (LayoutKind.Explicit)]
		public struct _PROCESSOR_INFO_UNION
		{
			[FieldOffset(0)]
			internal uint dwOemId;
			[FieldOffset(0)]
			internal ushort wProcessorArchitecture;
			[FieldOffset(2)]
			internal ushort wReserved;
		}

		[DllImport("kernel32.dll",EntryPoint="GetSystemInfo")]
		private static extern void GetSystemInfo(ref SYSTEM_INFO pSI);

		public static uint Architecture()
		{
			SYSTEM_INFO systemInfo = new SYSTEM_INFO();
			GetSystemInfo(ref systemInfo);
			return systemInfo.uProcessorInfo.wProcessorArchitecture;
		}
	}
}
