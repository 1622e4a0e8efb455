/*
 * Reads, writes and deletes registry values under one of five root hives, chosen by enum. The read
 * helpers share Read, which walks a backslash-separated path one subkey at a time. Each read
 * helper turns a failure into a sentinel: an empty string, null or int.MinValue. Write and delete
 * return false instead of throwing.
 */
using System;
using Microsoft.Win32;

namespace Telrevex.Util
{
	/// <summary>
	/// RegistryUtilities 的摘要说明。
	/// </summary>
	public class RegistryUtilities
	{
		/// <summary>
		/// 根键
		/// </summary>
		public enum REGUTIL_KEYS {HKCR, HKCU, HKLM, HKU, HKCC, HKEY_LOCAL_MACHINE = HKLM, HKEY_CURRENT_USER = HKCU, REGUTIL_KEY_HKEY_LOCAL_MACHINE = HKLM};


		public RegistryUtilities()
		{
			
		}
		/// <summary>
		/// Aliases such as HKEY_LOCAL_MACHINE share HKLM's value and land in its case. Any value
		/// outside the five returns CurrentUser.
		/// </summary>
		private static RegistryKey SelectKey(REGUTIL_KEYS Key)
		{
			switch (Key)
			{
				case REGUTIL_KEYS.HKCR:
					return Registry.ClassesRoot;
				case REGUTIL_KEYS.HKCU:
					return Registry.CurrentUser;
				case REGUTIL_KEYS.HKLM:
					return Registry.LocalMachine;
				case REGUTIL_KEYS.HKU:
					return Registry.Users;
				case REGUTIL_KEYS.HKCC:
					return Registry.CurrentConfig;
				default :
					return Registry.CurrentUser;
			};
		}
		/// <summary>
		/// A missing value gives null, because Read returns null and the cast passes it through. A
		/// value of another type throws on the cast, and the catch returns an empty string.
		/// </summary>
		public static string ReadSZ ( REGUTIL_KEYS Key,  string RegPath, string KeyName )
		{
			try
			{
				return (string)Read ( Key, RegPath, KeyName );
			}
			catch ( Exception )
			{
				return "";
			}
		}
		public static string [] ReadSZM ( REGUTIL_KEYS Key,  string RegPath, string KeyName )
		{
			try
			{
				return (string [])Read ( Key, RegPath, KeyName );
			}
			catch ( Exception )
			{
				return null;
			}
		}
		public static byte [] ReadBinary ( REGUTIL_KEYS Key, 
			string RegPath, string KeyName )
		{
			try
			{
				return (byte [])Read ( Key, RegPath, KeyName );
			}
			catch ( Exception )
			{
				return null;
			}
		}
		/// <summary>
		/// A missing value also gives int.MinValue, because unboxing null throws. So does any value
		/// not stored as a 32-bit integer.
		/// </summary>
		public static int ReadDWORD ( REGUTIL_KEYS Key, 
			string RegPath, string KeyName )
		{
			try
			{
				return (int) Read ( Key, RegPath, KeyName );
			}
			catch (Exception )
			{
				return int.MinValue;
			}
		}
		private static object Read ( REGUTIL_KEYS Key, string RegPath, string KeyName )
		{
			string [] p;
			object value = null;
			try
			{
				// For example, Software\A\B splits into three names: k[1] to k[3] are opened
				// read-only and KeyName is read from k[3]. If a subkey is missing, OpenSubKey
				// returns null, the next step throws, and null comes back.
				p = RegPath.Split( Delimit );
				RegistryKey [] k = new RegistryKey [ RegPath.Length + 1 ];
				k[0] = SelectKey ( Key );
				for ( int i = 0; i < p.Length; i ++ )
				{
					k[i + 1] = k[i].OpenSubKey ( p[i] );
					if ( i == p.Length - 1 )
						value = k[i+1].GetValue ( KeyName );
				}
			}
			catch ( Exception )
			{
				return value;
			}
			return value;
		}
		/// <summary>
		/// 写入注册表
		/// </summary>
		/// <param name="rootKey">根键</param>
		/// <param name="regPath">子键路径</param>
		/// <param name="keyName">键值名(键名)</param>
		/// <param name="keyValue">需要写入的值</param>
		public static bool WriteRegistryValue(REGUTIL_KEYS rootKey, string regPath, string keyName, object keyValue)
		{
			try
			{
				RegistryKey r = SelectKey ( rootKey );
				// Opens an existing subkey for writing and creates nothing. A missing subkey or
				// denied access ends in the catch and returns false.
				RegistryKey k = r.OpenSubKey ( regPath, true );
				k.SetValue ( keyName, keyValue );
				k.Close ();
				return true;
			}
			catch ( Exception )
			{
				return false;
			}
		}
		/// <summary>
		/// 删除注册表键值
		/// </summary>
		/// <param name="rootKey">根键</param>
		/// <param name="regPath">子键路径</param>
		/// <param name="keyName">键值名(键名)</param>
		public static bool DeleteRegName(REGUTIL_KEYS rootKey, string regPath, string keyName)
		{
			try
			{
				RegistryKey r = SelectKey ( rootKey );
				RegistryKey k = r.OpenSubKey ( regPath, true );
				// Passing false means a value that is already absent still yields true.
				k.DeleteValue ( keyName, false );
				k.Close ();
				return true;
			}
			catch ( Exception )
			{
				return false;
			}
		}

		public static void Main ()
		{
			Console.WriteLine ( ReadSZ ( REGUTIL_KEYS.HKLM, 
				@"Software\Evritra\System Update\2.0",
				"InstallationDir" ) );
			byte [] b = ReadBinary ( REGUTIL_KEYS.HKLM, 
				@"Software\Microsoft\Cryptography\RNG", "Seed" );
			for ( int i = 0; i < b.Length; i ++ )
				Console.WriteLine ( b[i].ToString() );
		}

		static char [] Delimit = { '\\' };
	}
}
