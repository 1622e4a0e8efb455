using System;

namespace Telrevex.XmlPackageProcessor
{
	// Where an enum gives one value several names, the name the descriptors
	// use is declared first: EnumText.Name returns it (ToString may return any of them).

	/// <summary>
	/// Languages of the descriptors (Desc, Cmdline, File ids, OSLang).
	/// </summary>
	[Serializable]
	public enum Language
	{
		AR, CHS, CHT, CS, DA, DE, EL, EN, ES, FI, FR, HE, HU, IT, JP, KO,
		NL, NO, PL, PTB, PTG, RU, SV, TR,
		/// <summary>
		/// Values are implicit positions (EN = 7). Inserting a language moves every later value,
		/// NULLTYPE included.
		/// </summary>
		NULLTYPE
	}

	/// <summary>
	/// Severity of a package, stored as an integer in the descriptor (lower is more severe).
	/// </summary>
	[Serializable]
	public enum SeverityType
	{
		/// <summary>
		/// Critical comes before CRITICAL, so EnumText.Name gives "Critical".
		/// </summary>
		Critical = 1,
		CRITICAL = 1,
		Recommended = 2,
		Optional = 3,
		Local = 4,
		Extra = 9,
		NONE = -1
	}

	/// <summary>
	/// Reboot type of a package, stored as an integer in the descriptor.
	/// </summary>
	[Serializable]
	public enum RebootType
	{
		/// <summary>
		/// 0 has two names; EnumText.Name gives "Default".
		/// </summary>
		Default = 0,
		NoBoot = 0,
		RebootForced = 1,
		REBOOT_FORCED = 1,
		BOTH = 2,
		RebootRequired = 3,
		REBOOT = 3,
		PACKAGE = 3,
		Boot = 3,
		Shutdown = 4,
		SHUTDOWN_FORCED = 4,
		LOW_IMPACT = 5,
		SYSTEM_INSTALLER = 6
	}

	[Serializable]
	public enum InstallType
	{
		cmd = 0,
		inf = 1,
		Full = 1
	}

	[Serializable]
	public enum UninstallType
	{
		cmd,
		inf,
		arp
	}

	[Serializable]
	public enum ManualInstallType
	{
		cmd = 0,
		EXECUTABLE = 0,
		other = 1,
		SHELL = 1
	}

	/// <summary>
	/// How the return code of an installation is checked: the codes of success (rc)
	/// or the codes of failure (rcfailure); nulltype when the descriptor gives none.
	/// </summary>
	[Serializable]
	public enum ReturnCodeType
	{
		/// <summary>
		/// 0 is also the value of an unset field, so an unset field reads as nulltype.
		/// </summary>
		nulltype = 0,
		retgood = 0,
		rc = 1,
		retwithrc = 1,
		RETURN = 1,
		rcfailure = 2,
		FAILURE = 2
	}

	/// <summary>
	/// Registry value types of _RegistryKeyValue (values as the Windows REG_* constants).
	/// </summary>
	[Serializable]
	public enum KeyType
	{
		/// <summary>
		/// The numbers match Microsoft.Win32.RegistryValueKind: String 1, ExpandString 2, Binary 3,
		/// DWord 4, MultiString 7.
		/// </summary>
		REG_SZ = 1,
		SZ = 1,
		REG_EXPAND_SZ = 2,
		EXPAND_SZ = 2,
		REG_BINARY = 3,
		BINARY = 3,
		REG_DWORD = 4,
		DWORD = 4,
		REG_MULTI_SZ = 7,
		MULTI_SZ = 7
	}

	/// <summary>
	/// Devices of _Ioctl, passed by name to tpisysidsu.exe (values are the bit masks of its answer).
	/// </summary>
	[Serializable]
	public enum DeviceType
	{
		/// <summary>
		/// Powers of two so an answer can be tested with &amp;, e.g. 6 = TOSA | KARAFUTO. There is
		/// no [Flags], so ToString of a combination gives the number.
		/// </summary>
		GWWAN = 1,
		TOSA = 2,
		KARAFUTO = 4,
		AKITA = 8,
		APS = 16,
		UB = 32,
		BDCB = 64,
		SATAPM = 128
	}

	[Serializable]
	public enum RMLicenseCRCSizeType
	{
		None,
		CRCExist,
		SizeExist,
		Exist
	}

	[Serializable]
	public enum DetectVersionType
	{
		/// <summary>
		/// File is 0, which is also the default Type of DetectVersionElement.
		/// </summary>
		File = 0,
		file = 0,
		Inf = 1,
		pnpid = 1,
		Registry = 2,
		registry = 2
	}

	/// <summary>
	/// Kinds of file lists; the name is the XML element of the list.
	/// </summary>
	[Serializable]
	public enum FileListType
	{
		Installer = 0,
		installers = 0,
		Readme = 1,
		readmes = 1,
		License = 2,
		licenses = 2,
		External = 3,
		externals = 3,
		ExtrasImage = 4
	}

	/// <summary>
	/// Native (installation) language of the OS by its Windows LCID; the name is the
	/// value that _OSNLang compares with.
	/// </summary>
	[Serializable]
	public enum NativeLanguage
	{
		/// <summary>
		/// LCIDs hold the primary language in the low 10 bits and the sublanguage above them. PTB
		/// 0x0416 and PTG 0x0816 differ only in sublanguage.
		/// </summary>
		AR = 0x0401,
		CHS = 0x0804,
		CHT = 0x0404,
		CS = 0x0405,
		DA = 0x0406,
		DE = 0x0407,
		EL = 0x0408,
		EN = 0x0409,
		ES = 0x0C0A,
		FI = 0x040B,
		FR = 0x040C,
		HE = 0x040D,
		HU = 0x040E,
		IT = 0x0410,
		JP = 0x0411,
		KO = 0x0412,
		NL = 0x0413,
		NO = 0x0414,
		PL = 0x0415,
		PTB = 0x0416,
		PTG = 0x0816,
		RU = 0x0419,
		SV = 0x041D,
		TR = 0x041F
	}
}
