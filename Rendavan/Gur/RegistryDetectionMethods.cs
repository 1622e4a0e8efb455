/*
 * Checks registry facts for detection rules: whether any key in a list exists, whether a named
 * value equals an expected string, string list, integer or byte sequence, and whether a value's
 * text matches a level or version pattern. Each public method splits a full path into a hive part
 * (the text before the first backslash, from getOpenKey) and a path part (the rest, from
 * getKeyLocation). It then validates its arguments, reads through Settings or Wow64RegistryKey,
 * and logs the outcome through the shared logger. Key lookups and string-form reads probe twice:
 * once between Wow64.DisableRedirection and Wow64.EnableRedirection, and once after
 * EnableRedirection. Every path through those probes ends with redirection enabled. In the value
 * overloads, an exception from a Settings read becomes a false result.
 */
namespace Rendavan.Gur
{
		using System;
		using Microsoft.Win32;
		using Rendavan.Environment;
		using Rendavan.Util.Log;
		using Telrevex.Util.Log;

	public class RegistryDetectionMethods 
	{
		/// <summary>
		/// Shared singleton logger; every public Eval method reports its result through it at
		/// Level.IMPORTANT.
		/// </summary>
		private static RendavanLogger logger = RendavanLogger.Instance;

		private System.Collections.Hashtable hexval = new System.Collections.Hashtable();

		/// <summary>
		/// These four type codes are only tags checked by validateArguments; none of them is passed
		/// to a registry call in this class.
		/// </summary>
		public const int REG_SZ = 0;
		public const int REG_BINARY = 1; 
		public const int REG_DWORD = 2; 
		public const int REG_EXPAND_SZ = 3;
		
		
		/// <summary>
		/// Returns true as soon as one entry is found, so later entries are not probed; an empty
		/// array yields false. An entry with no backslash, such as "HKEY_CURRENT_USER", has an
		/// empty path part and is skipped.
		/// </summary>
		public bool EvalRegistryKey( string [] registryKeys )
		{
			bool computerHasIt = false;

			string key = "";
			string keyLocation = "";
			string keysToVerify = "";
			bool keyInDB=false;
			int index;

			for( index = 0; index < registryKeys.Length; index++)
			{
				key = registryKeys[index];
				keyLocation = getKeyLocation( key );
				key = getOpenKey( key );

				if( !key.Equals("") && !keyLocation.Equals("") )
				{
					// First probe runs with redirection disabled; a hit re-enables it before
					// breaking, so the loop does not exit with redirection off.
					Wow64.DisableRedirection();
					keyInDB = Wow64RegistryKey.OpenRegKey( key, keyLocation );
					if( keyInDB )
					{
						Wow64.EnableRedirection();
						computerHasIt = true;
						break;
					}
					Wow64.EnableRedirection();
					// Second probe runs with redirection back on. A hit here counts only if
					// Settings.getRegistryKey(hive).OpenSubKey also returns a key. Only entries
					// reaching this branch are added to keysToVerify, so hits from the first probe
					// leave the logged list empty.
					keyInDB = Wow64RegistryKey.OpenRegKey( key, keyLocation );
					if( keyInDB )
					{
						RegistryKey tmpKey = Settings.getRegistryKey( key ).OpenSubKey( keyLocation );
						keysToVerify += " \n" + registryKeys[index];
	
						if( tmpKey != null)
						{
							computerHasIt = true;
							break;
						}
					}
				}
			}//for
			
			logger.Logger.Log( Level.IMPORTANT, "Keys to Verify: " + keysToVerify.Substring( 0, keysToVerify.Length ) +"\nResult: " + computerHasIt);
			return computerHasIt;
		}//EvaluateRegistryKey
        
		//Evaluates with an equal value
		public bool EvalRegistryKeyValueByValue( string key, string keyName, string keyValue )
		{
			// REG_SZ always passes the type check, so this call only rejects a null key or
			// keyName.
			validateArguments(key, keyName, REG_SZ);
			if( keyValue.Equals(null) )
				throw new System.NullReferenceException();

			bool result = false;
			string keyToOpen = key;
			string keyLocation = getKeyLocation( keyToOpen );
			keyToOpen = getOpenKey( keyToOpen );
            
			// Console trace of the split parts: "HKEY_LOCAL_MACHINE\SOFTWARE\X\2.0" prints openKey
			// "HKEY_LOCAL_MACHINE" and keyLocation "SOFTWARE\X\2.0".
			System.Console.WriteLine( "openKey: " + keyToOpen );
			System.Console.WriteLine( "keyLocation: " + keyLocation );
			System.Console.WriteLine( "keyName: " + keyName );
			System.Console.WriteLine( "keyValue: " + keyValue );

			string regValue; 
			// Any exception from the read, including one for a missing key or value, is logged and
			// reported as false instead of propagating.
			try
			{
				regValue = Settings.getRegistryValueSZ( keyToOpen, keyLocation, keyName );
			}
			catch( System.Exception )
			{
				logger.Logger.Log( Level.IMPORTANT, "Registry Key Value to Evaluate: " + key + @"\" + keyName + " is null or inexistent.");
				return false;
			}

			// Comparison is case-insensitive through ToLower on both sides, so "C:\Dir" matches
			// "c:\dir"; a null read counts as a mismatch.
			if( regValue != null && ( regValue.ToLower().Equals(keyValue.ToLower())) )
				result = true;

			logger.Logger.Log( Level.IMPORTANT, "Registry Key Value to Evaluate: " + key + @"\" + keyName + ", Validation key: " + keyValue + ", Result: "+result);

			return result;
		}//EvaluateRegistryKeyValueByValue

		//Evaluates with an array value
		public bool EvalRegistryKeyValueByValue( string key, string keyName, string [] keyValue )
		{
			// REG_EXPAND_SZ only serves to pass the type check; the value itself is read as a
			// string list through getRegistryValueSZM. An empty expected array throws before the
			// registry is touched.
			validateArguments(key, keyName, REG_EXPAND_SZ);
			if( keyValue.Length <= 0)
				throw new System.NullReferenceException();
			
			// Starts true and is cleared at the first difference in length or element.
			bool result = true;
			string keyToOpen = key;
			string keyLocation = getKeyLocation( keyToOpen );
			keyToOpen = getOpenKey( keyToOpen );

			string [] regValue;
			try
			{
				regValue = Settings.getRegistryValueSZM( keyToOpen, keyLocation, keyName );
			}
			catch( System.Exception )
			{
				logger.Logger.Log( Level.IMPORTANT, "Registry Key Value to Evaluate: " + key + @"\" + keyName + " is null or inexistent.");
				return false;
			}


			int index = 0;

			// Lengths must match, and then elements are compared in order, case-insensitively. For
			// a registry value {"A","b"}, the expected list {"a","B"} gives true, {"a"} gives
			// false by length, and {"b","a"} gives false at index 0.
			if( regValue == null || regValue.Length != keyValue.Length )
				result = false;
			else
			{
				foreach( string s in regValue )
				{
					if( !s.ToLower().Equals( keyValue[index].ToLower()) )
					{
						result = false;
						break;
					}
					index++;
				}
			}		

			logger.Logger.Log( Level.IMPORTANT, "Registry Key Value to Evaluate: " + key + @"\" + keyName + ", Validation key: " + keyValue + ", Result: "+result);
			return result;
		}//EvaluateRegistryKeyValueByValue

		//Evaluates with an int value
		public bool EvalRegistryKeyValueByValue( string key, string keyName, Int32 keyValue )
		{
			// DWORD values go through the same path split and error handling as the string
			// overload.
			validateArguments(key, keyName, REG_DWORD);
			if( keyValue.Equals(null) )
				throw new System.NullReferenceException();

			bool result = false;
			string keyToOpen = key;
			string keyLocation = getKeyLocation( keyToOpen ); //"Software\DirectX"
			keyToOpen = getOpenKey( keyToOpen ); //HKEY_LOCAL_MACHINE
		
			int regValue = 0;
			try
			{
				regValue = Settings.getRegistryValueDWord( keyToOpen, keyLocation, keyName );
			}
			catch( System.Exception )
			{
				logger.Logger.Log( Level.IMPORTANT, "Registry Key Value to Evaluate: " + key + @"\" + keyName + " is null or inexistent.");
				return false;
			}
			
			// Plain integer equality with no conversion: a stored 685 matches only an expected
			// 685.
			if( regValue.Equals(keyValue) )
				result = true;

			logger.Logger.Log( Level.IMPORTANT, "Registry Key Value to Evaluate: " + key + @"\" + keyName + ", Validation key: " + keyValue + ", Result: "+result);
			return result;
		}//EvaluateRegistryKeyValueByValue
		
		//Evaluates with an array value
		public bool EvalRegistryKeyValueByValue( string key, string keyName, byte [] keyValue )
		{
			validateArguments(key, keyName, REG_BINARY);
			// An empty expected byte array throws before any read.
			if( keyValue.Length <= 0)
				throw new System.NullReferenceException();
			
			bool result = true;
			string keyToOpen = key;
			string keyLocation = getKeyLocation( keyToOpen );

			keyToOpen = getOpenKey( keyToOpen );
			byte [] regValue;
			try
			{
				regValue = Settings.getRegistryValueBinary( keyToOpen, keyLocation, keyName );
			}
			catch( System.Exception )
			{
				logger.Logger.Log( Level.IMPORTANT, "Registry Key Value to Evaluate: " + key + @"\" + keyName + " is null or inexistent.");
				return false;
			}


			int index = 0;
			// tmpLog builds a two-column table of registry byte and expected byte, in decimal,
			// with one row per matching pair.
			string tmpLog = "\n\tReg\t\tXML\n\t";
			if( regValue == null || regValue.Length != keyValue.Length )
				result = false;
			else
			{
				// Stops at the first differing byte, so the differing pair never reaches the
				// table. Registry {1,2,3} against expected {1,2,4} logs rows "1 -> 1" and "2 -> 2"
				// and returns false.
				foreach( byte i in regValue )
				{
					if( !i.Equals( keyValue[index]) )
					{
						result = false;
						break;
					}

					tmpLog += i + "\t->\t" + keyValue[index] + "\n\t";
					index++;
				}
			}		

			// The table is logged at Info even when the lengths differ; in that case it holds only
			// its header.
			logger.Info(tmpLog);
			logger.Logger.Log( Level.IMPORTANT, "Registry Key Value to Evaluate: " + key + @"\" + keyName + ", Validation key: " + keyValue + ", Result: "+result);
			return result;
		}//EvaluateRegistryKeyValueByValue
		
		//Parses the given registry value by level and evaluates it against the given pattern
		public bool EvalRegistryValueByLevel( string key, string keyName, string pattern )
		{
			// The value is read in text form by GetRegistryValueAsString. A missing value, or one
			// of a type it does not convert, gives null and so false. Otherwise matching is
			// delegated to LevelVersionParser.parseLevel. Exceptions from that helper's reads are
			// not caught here.
			validateArguments(key, keyName, REG_SZ);
			if(pattern == null)
				throw new System.NullReferenceException();

			bool result = false;
			string keyToOpen = key;
			string keyLocation = getKeyLocation( keyToOpen );
			keyToOpen = getOpenKey( keyToOpen );

			// A binary value comes back as "" rather than null, so it still reaches the parser.
			string regValue = GetRegistryValueAsString( keyToOpen, keyLocation, keyName );

			if( regValue != null )
				result = LevelVersionParser.parseLevel( pattern, regValue );
			else
				result = false;

			logger.Logger.Log( Level.IMPORTANT, "Registry Key Value to Evaluate: " + key + @"\" + keyName + ", Validation key: " + pattern + ", Result: "+result);
			return result;
		}//EvalRegistryValueByLevel

		//Parses the given registry value by version and evaluates it against the given pattern
		public bool EvalRegistryValueByVersion( string key, string keyName, string pattern)
		{
			// Same flow as EvalRegistryValueByLevel, but matching is delegated to
			// LevelVersionParser.parseVersion.
			validateArguments(key, keyName, REG_SZ);
			if(pattern == null )
				throw new System.NullReferenceException();

			bool result = false;
			string keyToOpen = key;
			string keyLocation = getKeyLocation( keyToOpen );
			keyToOpen = getOpenKey( keyToOpen );
			
			string regValue = GetRegistryValueAsString( keyToOpen, keyLocation, keyName );

			if( regValue != null )
				result = LevelVersionParser.parseVersion( pattern, regValue );
			else
				result = false;

			logger.Logger.Log( Level.IMPORTANT, "Registry Key Value to Evaluate: " + key + @"\" + keyName + ", Validation key: " + pattern + ", Result: "+result);
			return result;
		}//EvalRegistryValueByVersion

		/// <summary>
		/// Turns a value into text according to the .NET type name that QueryRegValueType reports.
		/// Values of other types return null.
		/// </summary>
		private string GetRegistryValueAsString( string openKey, string keyLocation, string keyName )
		{
			string strRegValue = null;
			string value = "";
			bool isRegKeyExists = false;

			//Check under Wow3264Node flag=0 
			Wow64.DisableRedirection();

			// First lookup runs with redirection disabled, and the type is queried before
			// redirection is re-enabled.
			isRegKeyExists = Wow64RegistryKey.OpenRegKey( openKey, keyLocation, keyName );
			
			if( isRegKeyExists )
			{
				value = Wow64RegistryKey.QueryRegValueType( openKey, keyLocation, keyName );
				Wow64.EnableRedirection();
			}
			else
			{
				//Check under Wow3264Node flag=1 
				Wow64.EnableRedirection();

				// Fallback lookup after re-enabling; in both branches redirection is on when the
				// switch below performs the actual read through Settings.
				isRegKeyExists = Wow64RegistryKey.OpenRegKey( openKey, keyLocation, keyName );
				if ( isRegKeyExists )
					value = Wow64RegistryKey.QueryRegValueType( openKey, keyLocation, keyName );
			}


			if( isRegKeyExists )
			{
				switch( value )
				{
					case "String":
						strRegValue = Settings.getRegistryValueSZ( openKey, keyLocation, keyName );
						break;
			
					// Binary content is not converted; it becomes the empty string.
					case "Byte[]":
						strRegValue = "";
						break;
			
					case "Int32":
						// Decimal text of the DWORD, e.g. 685 becomes "685".
						strRegValue = "" + Settings.getRegistryValueDWord( openKey, keyLocation, keyName );
						break;
			
					// Each element is prefixed with a space. {"a","b"} gives " a b", because null
					// + " " + "a" is " a" in C#. An empty or null list leaves the result null.
					case "String[]":
						string[] tmp = Settings.getRegistryValueSZM( openKey, keyLocation, keyName );
						if( tmp != null )
						{
							for( int i = 0; i < tmp.Length; i++ )
								strRegValue = strRegValue + " " + tmp[i];
						}
						break;
				}//switch
			}//if( regKeyExists )

			// Both null and "" are logged as no value, but only null makes the pattern evaluators
			// return false.
			if( ( strRegValue == null ) || ( strRegValue == "" ) )
			{
				logger.Info( "Registry Key: No Value" );
			}

			return strRegValue;
		}//GetRegistryValueAsString


		/// <summary>
		/// Decimal text of a 64-bit number, e.g. 42 becomes "42".
		/// </summary>
		private string REG_DWORD_AsString( Int64 val )
		{
			return "" + val;
		}//REG_DWORD_AsString

		/// <summary>
		/// The type code is checked first, so an unknown code throws InvalidCastException even when
		/// key is null. The expected value is checked separately by each caller.
		/// </summary>
		private void validateArguments( string key, string keyName, int keyType )
		{
			if( (keyType != REG_SZ) && (keyType != REG_BINARY) && (keyType != REG_DWORD) && 
				(keyType != REG_EXPAND_SZ) )
			{
				throw new System.InvalidCastException();
			}

			if( ( key == null ) || ( keyName == null ) )
			{
				throw new System.NullReferenceException("Arguments cannot be null");
			}
		}//validateArguments

		//Functions to parse out the correct registry key location or key
		//for the the given registry key line
		private string getOpenKey( string openKey )
		{
			// For a string with no backslash, the whole string is returned as the hive part.
			string [] registryKeyArray = openKey.Split('\\');
			return registryKeyArray[0];
		}//getOpenKey

		private string getKeyLocation( string openKey )
		{
			// "HKEY_LOCAL_MACHINE\SOFTWARE\Foo" splits into three parts; the loop builds
			// "SOFTWARE\Foo\" and the trailing backslash is trimmed to give "SOFTWARE\Foo". A
			// single part returns "".
			string [] registryKeyArray = openKey.Split('\\');
			string keyLocation ="";
			
			for( int i = 1; i < registryKeyArray.Length; i++ )
			{
				keyLocation = keyLocation + registryKeyArray[i] + "\\";
			}

			if( registryKeyArray.Length > 1 )
				keyLocation = keyLocation.Substring( 0, keyLocation.Length - 1 );

			return keyLocation;
		}//getKeyLocation

		/// <summary>
		/// Console driver that runs each kind of check against fixed paths, prints the results, and
		/// then waits for a line of input.
		/// </summary>
		public static void Main(string[] args)
		{
			RegistryDetectionMethods ed = new RegistryDetectionMethods();

			
			string[] registryKeys = {  @"HKEY_CURRENT_USER\AppEvents\Schemes\Apps\Explorer\ActivatingDocument",
										@"HKEY_CURRENT_USER\Control Panel\Accessibility\StickyKeys",
										@"HKEY_CURRENT_CONFIG\System\CurrentControlSet\Control\VIDEO\{23A77BF7-ED96-40EC-AF06-9B1F4867732A}",
										@"HKEY_LOCAL_MACHINE\SOFTWARE\IBM\SystemUpdate"};

			// These paths differ from the first set in their last segment and serve as a second
			// case for EvalRegistryKey.
			string[] regKey = {"HKEY_CURRENT_USER\\AppEvents\\Schemes\\Apps\\Explorer\\ActivatingDocumen",
									   "HKEY_CURRENT_USER\\Control Panel\\Accessibility\\StickyKe",
									   "HKEY_CURRENT_CONFIG\\System\\CurrentControlSet\\Control\\VIDEO\\{23A77BF7-ED96-40EC-AF06-9B1F4867732A" };

			Console.WriteLine( ed.EvalRegistryKey( registryKeys ) );
			Console.WriteLine( ed.EvalRegistryKey( regKey ) );

			string[] value1 = { "IBM    - 1040", "Phoenix FirstBIOS(tm) Notebook Pro Version 2.0 for IBM ThinkPad", "Ver 1.00PARTTBLH" };
			string[] value2 = { "Quinn IBM    - 1040", "Phoenix FirstBIOS(tm) Notebook Pro Version 2.0 for IBM ThinkPad", "Ver 1.00PARTTBLH" };
			Console.WriteLine( "Reg_SZ => True -> " + ed.EvalRegistryKeyValueByValue( "HKEY_LOCAL_MACHINE\\SOFTWARE\\Evritra\\System Update\\2.0", "InstallationDir", "C:\\Program Files\\Evritra\\System Update\\" ) + "\nReg_SZ => False -> " + ed.EvalRegistryKeyValueByValue( "HKEY_LOCAL_MACHINE\\SOFTWARE\\Evritra\\System Update\\2.0", "InstallationDir", "1" ) +
				"\nReg_Dword => True -> " + ed.EvalRegistryKeyValueByValue( "HKEY_LOCAL_MACHINE\\HARDWARE\\DESCRIPTION\\System", "Capabilities", (Int32) 685 ) + "\nReg_Dword => False -> " + ed.EvalRegistryKeyValueByValue( "HKEY_LOCAL_MACHINE\\HARDWARE\\DESCRIPTION\\System", "Capabilities", (Int32) 2 ) +
				"\nReg_Expand_SZ => True -> " + ed.EvalRegistryKeyValueByValue( "HKEY_LOCAL_MACHINE\\HARDWARE\\DESCRIPTION\\System", "SystemBiosVersion", value1 ) + "\nReg_Expand_SZ => False -> " + ed.EvalRegistryKeyValueByValue( "HKEY_LOCAL_MACHINE\\HARDWARE\\DESCRIPTION\\System", "SystemBiosVersion", value2 ) );

			// t1 is sixteen zero bytes, and t2 matches it except in the last byte, so at most one
			// of the two binary checks can succeed.
			byte[] t1 = new byte[16];
			byte[] t2 = new byte[16];
			t2[15] = 0xAA;

			Console.WriteLine( "Reg_Binary => True -> " + ed.EvalRegistryKeyValueByValue( "HKEY_LOCAL_MACHINE\\HARDWARE\\DESCRIPTION\\System", "Component Information", t1 ) + "\nReg_Binary => False -> " + ed.EvalRegistryKeyValueByValue( "HKEY_LOCAL_MACHINE\\HARDWARE\\DESCRIPTION\\System", "Component Information", t2 ) );

			byte[] value = { 0x80, 0x86, 0x56, 0x38, 0x59, 0x0E, 0xC5, 0x02};
			Console.WriteLine( "Reg_Binary =>" + ed.EvalRegistryKeyValueByValue( "HKEY_CURRENT_USER\\Control Panel\\Desktop", "ConvertedWallpaper Last WriteTime", value ) );

			byte[] value1_fuente = new byte[4];
			value1_fuente[3] = 0x02;

			Console.WriteLine( "Reg_Binary =>" + ed.EvalRegistryKeyValueByValue( "HKEY_CURRENT_USER\\Control Panel\\Appearance\\New Schemes\\0\\Sizes\\0", "Font #1", value1_fuente ) );

			Console.WriteLine( "*******************************************************\n" +
				"Evaluate by level:\n" + 
				"*******************True*******************\n" +
				"EvalRegistryValueByLevel : " + ed.EvalRegistryValueByLevel( "HKEY_LOCAL_MACHINE\\SOFTWARE\\Adobe\\Atmosphere Player", "version", "3.0.15.212" ) +
				"\nEvalRegistryValueByLevel : " + ed.EvalRegistryValueByLevel( "HKEY_LOCAL_MACHINE\\SOFTWARE\\Adobe\\Atmosphere Player", "version", "3.0.15.*" ) +
				"\nEvalRegistryValueByLevel : " + ed.EvalRegistryValueByLevel( "HKEY_LOCAL_MACHINE\\SOFTWARE\\Adobe\\Atmosphere Player", "version", "*.0.15.212" ) +
				"\nEvalRegistryValueByLevel : " + ed.EvalRegistryValueByLevel( "HKEY_LOCAL_MACHINE\\SOFTWARE\\Adobe\\Atmosphere Player", "version", "*.0.15.*" ) +
				"\n*******************False*******************\n" +
				"EvalRegistryValueByLevel : " + ed.EvalRegistryValueByLevel( "HKEY_LOCAL_MACHINE\\SOFTWARE\\Adobe\\Atmosphere Player", "version", "3.4.15.212" ) +
				"\nEvalRegistryValueByLevel : " + ed.EvalRegistryValueByLevel( "HKEY_LOCAL_MACHINE\\SOFTWARE\\Adobe\\Atmosphere Player", "version", "3.4.15.*" ) +
				"\nEvalRegistryValueByLevel : " + ed.EvalRegistryValueByLevel( "HKEY_LOCAL_MACHINE\\SOFTWARE\\Adobe\\Atmosphere Player", "version", "*.4.15.212" ) +
				"\nEvalRegistryValueByLevel : " + ed.EvalRegistryValueByLevel( "HKEY_LOCAL_MACHINE\\SOFTWARE\\Adobe\\Atmosphere Player", "version", "*.4.15.*" ) +
				"\n********************************************************\n" +
				"Evaluate by version:\n" + 
				"*******************True*******************\n" + 
				"EvalRegistryValueByVersion : " + ed.EvalRegistryValueByVersion( "HKEY_LOCAL_MACHINE\\SOFTWARE\\Adobe\\Atmosphere Player", "version", "3.0.15.212" ) +
				"\nEvalRegistryValueByVersion : " + ed.EvalRegistryValueByVersion( "HKEY_LOCAL_MACHINE\\SOFTWARE\\Adobe\\Atmosphere Player", "version", "3.0.15.212^" ) +
				"\nEvalRegistryValueByVersion : " + ed.EvalRegistryValueByVersion( "HKEY_LOCAL_MACHINE\\SOFTWARE\\Adobe\\Atmosphere Player", "version", "^3.0.15.212" ) +
				"\nEvalRegistryValueByVersion : " + ed.EvalRegistryValueByVersion( "HKEY_LOCAL_MACHINE\\SOFTWARE\\Adobe\\Atmosphere Player", "version", "2.10^4.0" ) +
				"\nEvalRegistryValueByVersion : " + ed.EvalRegistryValueByVersion( "HKEY_LOCAL_MACHINE\\SOFTWARE\\Adobe\\Atmosphere Player", "version", "3.0.15^" ) +
				"\n*******************False*******************\n" +
				"EvalRegistryValueByVersion : " + ed.EvalRegistryValueByVersion( "HKEY_LOCAL_MACHINE\\SOFTWARE\\Adobe\\Atmosphere Player", "version", "3.0.16.212" ) +
				"\nEvalRegistryValueByVersion : " + ed.EvalRegistryValueByVersion( "HKEY_LOCAL_MACHINE\\SOFTWARE\\Adobe\\Atmosphere Player", "version", "3.0.15.213^" ) +
				"\nEvalRegistryValueByVersion : " + ed.EvalRegistryValueByVersion( "HKEY_LOCAL_MACHINE\\SOFTWARE\\Adobe\\Atmosphere Player", "version", "^3.0.15.211" ) +
				"\nEvalRegistryValueByVersion : " + ed.EvalRegistryValueByVersion( "HKEY_LOCAL_MACHINE\\SOFTWARE\\Adobe\\Atmosphere Player", "version", "3.10^4.0" ) +
				"\nEvalRegistryValueByVersion : " + ed.EvalRegistryValueByVersion( "HKEY_LOCAL_MACHINE\\SOFTWARE\\Adobe\\Atmosphere Player", "version", "2.10.2^2.10.5" ) +
				"\nEvalRegistryValueByVersion : " + ed.EvalRegistryValueByVersion( "HKEY_LOCAL_MACHINE\\SOFTWARE\\Adobe\\Atmosphere Player", "version", "3.0.16^" ) );

			Console.ReadLine();
		}//Main
	}
}
