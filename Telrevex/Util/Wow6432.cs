using System;
using System.Text.RegularExpressions;

namespace Telrevex.Util
{
	/// <summary>
	/// 32/64 bit facts of this machine and the places where a 64 bit Windows keeps
	/// what a 32 bit descriptor names (system32 -> SysWOW64, Program Files ->
	/// Program Files (x86), HKLM\SOFTWARE -> HKLM\SOFTWARE\Wow6432Node).
	/// </summary>
	public class Wow6432
	{
		#region Constructor

		private Wow6432 ()
		{}

		#endregion

		#region Methods

		/// <summary>
		/// Gets the address width of the operating system.
		/// </summary>
		/// <returns>"64" on a 64 bit operating system, else "32".</returns>
		public static string detect3264 ()
		{
			// This is the width of the OS, not of the process: a 32 bit process on 64 bit Windows
			// also gets "64".
			return System.Environment.Is64BitOperatingSystem ? "64" : "32";
		}

		/// <summary>
		/// Gets the path of a system file of a 32 bit descriptor on this machine.
		/// </summary>
		public static string driverRedirection ( string path )
		{
			if ( path == null || detect3264() != "64" )
				return path;
			// The lookahead matches only a whole path segment: "C:\Windows\System32\drivers"
			// becomes "C:\Windows\SysWOW64\drivers", while "\system32x" is left alone.
			return Regex.Replace( path, @"\\system32(?=\\|$)", @"\SysWOW64", RegexOptions.IgnoreCase );
		}

		/// <summary>
		/// Gets the path of a program file of a 32 bit descriptor on this machine.
		/// </summary>
		public static string programRedirection ( string path )
		{
			if ( path == null || detect3264() != "64" )
				return path;
			// "C:\Program Files\App" becomes "C:\Program Files (x86)\App". A path that already
			// names "Program Files (x86)" fails the lookahead and is unchanged.
			return Regex.Replace( path, @"\\program files(?=\\|$)", @"\Program Files (x86)", RegexOptions.IgnoreCase );
		}

		/// <summary>
		/// Gets the registry key of a 32 bit descriptor on this machine.
		/// </summary>
		public static string registryRedirection ( string key )
		{
			if ( key == null || detect3264() != "64" )
				return key;
			// $1 keeps the root as written, and the negative lookahead leaves an already
			// redirected key unchanged: "HKLM\SOFTWARE\Foo" becomes
			// "HKLM\SOFTWARE\Wow6432Node\Foo".
			return Regex.Replace( key, @"^(HKEY_LOCAL_MACHINE|HKLM)\\SOFTWARE\\(?!Wow6432Node\\)", @"$1\SOFTWARE\Wow6432Node\", RegexOptions.IgnoreCase );
		}

		#endregion
	}
}
