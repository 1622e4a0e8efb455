/*
 * Returns the host processor architecture as a Windows PROCESSOR_ARCHITECTURE code. The native
 * GetNativeSystemInfo call fills SYSTEM_INFO. Where kernel32 or the entry point is unavailable,
 * the runtime's reported OS architecture is mapped onto the same codes, so callers see one value
 * range on either path.
 */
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
			public System.UIntPtr lpMinimumApplicationAddress;
			public System.UIntPtr lpMaximumApplicationAddress;
			public System.UIntPtr dwActiveProcessorMask;
			public uint dwNumberOfProcessors;
			public uint dwProcessorType;
			public uint dwAllocationGranularity;
			public uint dwProcessorLevel;
			public uint dwProcessorRevision;
		}

		/// <summary>
		/// Explicit layout places wProcessorArchitecture over the first two bytes of dwOemId, as in
		/// the native union.
		/// </summary>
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

		[DllImport("kernel32.dll",EntryPoint="GetNativeSystemInfo")]
		private static extern void GetSystemInfo(ref SYSTEM_INFO pSI);

		public static uint Architecture()
		{
			SYSTEM_INFO systemInfo = new SYSTEM_INFO();
			try
			{
				GetSystemInfo(ref systemInfo);
			}
			catch(System.Exception e)
			{
				// Only a missing library or entry point selects the fallback; other exceptions are
				// rethrown.
				if(!(e is System.DllNotFoundException || e is System.EntryPointNotFoundException))
					throw;
				// kernel32 is missing (Mono off Windows): the processor architecture of this machine
				return HostArchitecture(RuntimeInformation.OSArchitecture);
			}
			return systemInfo.uProcessorInfo.wProcessorArchitecture;
		}

		private const uint PROCESSOR_ARCHITECTURE_INTEL = 0;
		private const uint PROCESSOR_ARCHITECTURE_ARM = 5;
		private const uint PROCESSOR_ARCHITECTURE_AMD64 = 9;
		private const uint PROCESSOR_ARCHITECTURE_ARM64 = 12;

		/// <summary>
		/// X64, Arm and Arm64 map to 9, 5 and 12; X86 and any other value fall through to 0.
		/// </summary>
		private static uint HostArchitecture(System.Runtime.InteropServices.Architecture architecture)
		{
			switch(architecture)
			{
				case System.Runtime.InteropServices.Architecture.X64: return PROCESSOR_ARCHITECTURE_AMD64;
				case System.Runtime.InteropServices.Architecture.Arm: return PROCESSOR_ARCHITECTURE_ARM;
				case System.Runtime.InteropServices.Architecture.Arm64: return PROCESSOR_ARCHITECTURE_ARM64;
				default: return PROCESSOR_ARCHITECTURE_INTEL;
			}
		}
	}
}
