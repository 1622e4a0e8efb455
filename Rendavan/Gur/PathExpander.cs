/*
 * Replaces percent-delimited tokens in a command line or path with folder paths of the running
 * machine. getExpandedPath trims the input, finds every % sign and pairs the signs from left to
 * right. It hands each paired token, signs included, to substitute, and copies the text before,
 * between and after tokens unchanged. substitute maps a fixed set of upper-cased keys, through a
 * shared table built on first use, to known folders; most of these end in a backslash and pass
 * through ConvertToShortPath. Any other name is resolved as an environment variable, then as a
 * machine-wide registry value, and doubled backslashes where a folder meets the following text are
 * collapsed at the end.
 */
namespace Rendavan.Gur
{
	using System;
	using System.Collections;	
	using System.IO;
	using System.Runtime.InteropServices;
	using System.Text ;
	using System.Text.RegularExpressions;

	
	/// <summary>
	/// Expands strings to full paths. 
	/// </summary>
	/// <remarks>
	/// Expands special keys to directory paths. Keys are matched case independently.
	/// Keys that are not known are looked up as environment variables.
	/// </remarks>
	public class PathExpander {		
		
		//TELREVEX System Variables
		public const string DESKTOP  = "%DESKTOP%"   ; 
		/// <summary>
		/// Each key keeps its surrounding percent signs, because substitute looks up the whole
		/// token exactly as it is cut from the path, after upper-casing it.
		/// </summary>
		public const string MYDOCUMENTS = "%MYDOCUMENTS%"   ; 
		public const string PROGRAMS = "%PROGRAMS%"  ; 
		public const string PROGRAM_FILES = "%PROGRAMFILES%" ; 
		public const string STARTUP = "%STARTUP%"   ; 
		public const string TEMP = "%TEMP%"      ; 
		public const string WINDOWS = "%WINDOWS%"   ; 
		public const string SYSTEM = "%SYSTEM%"    ; 
		public const string ALLUSERS = "%ALLUSERS%"  ; 
		public const string IBMTOOLS = "%IBMTOOLS%"  ; 
		public const string PACKAGEPATH = "%PACKAGEPATH%"  ; 
		public const string SWDISTAPP = "%SWDISTAPP%"  ; 
		public const string MTM = "%MTM%"  ; 

		/// <summary>
		/// Machine-wide variables stored under HKEY_LOCAL_MACHINE are read from this key when a
		/// name is missing from the process environment.
		/// </summary>
		private const string SYSTEM_VARIABLES_REGISTRY_PATH = @"SYSTEM\CurrentControlSet\Control\Session Manager\Environment";

		/// <summary>
		/// Maps each key constant to the case number used in substitute's switch; it is null until
		/// the first call to substitute fills it.
		/// </summary>
		private static Hashtable constants;

		#region DLL Imports
	
		/// <summary>
		/// Maps a to its long path name. File or Dir should exist at time of call.
		/// </summary>
		/// <param name="shortname">short path name</param>
		/// <param name="longnamebuff">Output buffer that recieves a long name.</param>
		/// <param name="buffersize">longbuffer size</param>
		/// <returns></returns>
		[DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		private static extern uint GetLongPathName(string shortname, StringBuilder longnamebuff, uint buffersize);

		/// <summary>
		/// Maps a to its short path name. File or Dir should exist at time of call.
		/// </summary>
		/// <param name="path">Input path that you need to convert</param>
		/// <param name="shortPath">Output Buffer to receive short name</param>
		/// <param name="shortPathLength">lenght of buffer</param>
		/// <returns></returns>
		[DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		public static extern int GetShortPathName
			([MarshalAs(UnmanagedType.LPTStr)] string path, 
			[MarshalAs(UnmanagedType.LPTStr)] StringBuilder shortPath, 
			int shortPathLength
		);
		#endregion DLL Imports
		
		/// <summary>
		/// Expans tokens in buffer using wildcard tokens.
		/// </summary>
		/// <remarks>
		/// Only the preceeding tokens are expanded in the path.
		/// </remarks>
		/// <param name="path">Path containing wildcard tokens.</param>
		/// <returns></returns>
		public static string getExpandedPath(string path)
		{
			// Trimming also strips trailing newlines, so inputs ending in "\n\r" come back without
			// them.
			path = path.Trim();
			Console.WriteLine("\nReceived Path: {0}", path);
			string[] splitted= path.Split('%');
			// The % signs are counted first so the positions array can be sized exactly, then a
			// second pass records where each one is.
			int tokenCount = 0 ;
			char[] chars = path.ToCharArray();
			for ( int i = 0 ; i < chars.Length ; i++ )
				if( chars[i].Equals('%') ) 
					++tokenCount ;

			int[] positions = new int[tokenCount];
			tokenCount = 0 ;

			for(int i = 0 ; i < chars.Length ; i++)
				if( chars[i] == '%' ) 
				{
					positions[tokenCount] = i ;
					++tokenCount ;
				}
			
			// One slot for each piece between signs: an optional prefix, tokens, the text between
			// tokens, and the tail after the last closing sign.
			string[] destBuffer = new string[tokenCount + 1 ];
			// With fewer than two signs there is no token to expand, so the whole path is kept as
			// the only piece.
			if(tokenCount < 2)
				destBuffer[0] = path;
			// Stays true until a prefix is stored; the join below uses it to know whether the last
			// slot was filled.
			bool first = true ;
			int destCount = 0 ;
			
			// Each pass handles one pair of signs, since i is advanced once inside the body and
			// once by the loop. For "%TEMP%\a", positions are [0,5]: slot 0 becomes the expanded
			// "%TEMP%", slot 1 becomes "\a", and the loop ends with i at 2.
			for(int i =0 ; i + 1 < positions.Length  ; i++)
			{	
				// The prefix exists only when the path does not start with %; positions[0] never
				// changes, so the first flag is what keeps it from being stored twice.
				if(positions[0] > 0)			//First char is not but there is a "%" somewhere
				{
					if(first)
					{
						destBuffer[0] = path.Substring(0, positions[i]) ;
						destCount ++ ;
						first = false ;
					}
				}
				
				// The length runs from the opening sign through the closing one, so substitute
				// receives, for example, "%TEMP%" and not "TEMP".
				destBuffer[destCount] = path.Substring (positions[i], positions[1+i] - positions[i]+1);
				destBuffer[destCount] = substitute ( destBuffer[destCount]);

				// A token that expands to null, or to the literal text "null", contributes nothing
				// to the result.
				if(destBuffer[destCount] == null || destBuffer[destCount].Equals("null"))
					destBuffer[destCount] = "" ;

				destCount ++ ;
				i ++ ;
				// When another pair of signs follows, only the text up to the next opening sign is
				// taken. Otherwise everything after this closing sign is the tail, stray % signs
				// included: for "%A%b%c" the tail is "b%c".
				if(destCount < destBuffer.Length && ((i+2) < positions.Length))
				{
					destBuffer[destCount] = path.Substring(positions[i]+1, positions[1+i] - positions[i] -1) ;
					destCount ++ ;
				}
				else
				{
					// This branch is also reached when the signs are odd in number, so the
					// unpaired sign and its text are copied literally.
					destBuffer[destCount] = path.Substring(positions[i]+1);
					destCount ++ ;
				}
			}
			

			// A path with no % sign is returned as trimmed, without the backslash clean-up.
			if(path.IndexOf('%') != -1)
			{
				path = "" ;
				// Without a prefix, one slot fewer is filled, so the last one is skipped. With an
				// odd number of signs an unfilled slot may still be included, and appending a null
				// string adds nothing.
				int n = destBuffer.Length ; if( first ) --n ;
				for(int i = 0 ; i < n ; i ++)
					path += destBuffer[i] ;

				// Collapses two or more backslashes into one when they follow a character that is
				// not whitespace, a double quote or a backslash. "C:\Temp\\\a" becomes
				// "C:\Temp\a", while a leading "\\server" or one after a space or a quote is kept.
				path = Regex.Replace(path, @"(?<=[^\s""\\])\\{2,}", "\\");
			}

			Console.WriteLine("Return Path: \"" + path + "\"");

			return path ;
		}		
		
		/// <summary>
		/// Replaces key with value.
		/// </summary>
		/// <remarks>
		/// method to replace Sting input (keys) to computer paths.
		/// Case independent.
		/// </remarks>
		/// <param name="subPath">vatiable to replace</param>
		/// <returns>String which contains the actual windows path.</returns>
		private static string substitute(string subPath )
		{
			// The table is built on the first call and then shared by every later call.
			if( PathExpander.constants == null )
			{
				Hashtable tabla = new Hashtable(28, 0.5f);
				tabla.Add(PathExpander.DESKTOP     ,0);
				tabla.Add(PathExpander.MYDOCUMENTS ,1);
				tabla.Add(PathExpander.PROGRAMS     ,2);
				tabla.Add(PathExpander.PROGRAM_FILES,3);
				tabla.Add(PathExpander.STARTUP      ,4);
				tabla.Add(PathExpander.TEMP         ,5);
				tabla.Add(PathExpander.WINDOWS      ,6);
				tabla.Add(PathExpander.SYSTEM       ,7);
				tabla.Add(PathExpander.ALLUSERS     ,8);
				tabla.Add(PathExpander.IBMTOOLS     ,9);
				tabla.Add(PathExpander.PACKAGEPATH  ,10);
				tabla.Add(PathExpander.SWDISTAPP  ,11);
				tabla.Add(PathExpander.MTM        ,12);
				PathExpander.constants = tabla;
			}

			// Upper-casing makes the lookup case-independent, so "%temp%" finds the "%TEMP%"
			// entry, while unknown names keep their original case for the environment lookup.
			string variable = subPath.ToUpper(); // I know, i'm lazy!
			object index = PathExpander.constants[ variable ];
			// An unknown token has no table entry and goes to the default case.
			switch( index == null ? -1 : (int)index )
			{
				case 0 : // "%DESKTOP%"
					try
					{
						// A trailing backslash is appended before conversion, and any doubled
						// separator it creates with the following text is collapsed by
						// getExpandedPath's final Replace.
						subPath = Environment.GetFolderPath( Environment.SpecialFolder.Desktop ) + @"\";
						subPath = ConvertToShortPath(subPath);
					}
					catch(Exception e)
					{
						// If an exception is thrown before the first assignment, subPath still
						// holds the token text, so it is written back into the path literally.
						Console.WriteLine( e.StackTrace ) ;
					}
					break ;
				case 1 : // "%MYDOCUMENTS%"
					try
					{
                        subPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\";
						subPath = ConvertToShortPath(subPath);
					}
					catch(Exception e)
					{
						Console.WriteLine( e.StackTrace ) ;
					}
					break ;
				case 2 : // "%PROGRAMS%" 
					try
					{
                        subPath = Environment.GetFolderPath(Environment.SpecialFolder.Programs) + @"\";
						subPath = ConvertToShortPath(subPath);
					}
					catch(Exception e)
					{
						Console.WriteLine( e.StackTrace ) ;
					}			
					break ;
				case 3 : // "%PROGRAMFILES%" 
					try
					{
						// The first branch is taken on a 32-bit OS or when redirection is enabled,
						// and falls back to "/opt" when the platform reports no folder.
						if( !Wow64.Is64bitOS ||
							(Wow64.Is64bitOS && Wow64.IsWow64RedirectionEnabled) )
							subPath = HostFolder( Environment.GetFolderPath( Environment.SpecialFolder.ProgramFiles ), "/opt" ) + @"\";
						else
						{
							// This branch runs only on a 64-bit OS with redirection disabled; it
							// enables redirection and nothing here disables it again.
							Wow64.EnableRedirection();
                      
								subPath = Environment.GetFolderPath( Environment.SpecialFolder.ProgramFiles );
								// The last six characters of the reported folder are dropped
								// before the backslash is appended.
								subPath = subPath.Substring(0,subPath.Length - 6) + @"\" ;
						}

						subPath = ConvertToShortPath(subPath);
					}
					catch(Exception e)
					{
						Console.WriteLine( e.StackTrace ) ;
					}
					break ;
				case 4 : // "%STARTUP%" 
					try
					{
                        subPath = Environment.GetFolderPath( Environment.SpecialFolder.Startup ) + @"\";
						subPath = ConvertToShortPath(subPath);
					}
					catch(Exception e)
					{
						Console.WriteLine( e.StackTrace ) ;
					}
					break ;
				case 5 : // "%TEMP%"
					try
					{
                        // GetTempPath already ends in a separator, so the result has a doubled
                        // backslash here until the final Replace in getExpandedPath collapses it.
                        subPath = System.IO.Path.GetTempPath() + @"\";
						subPath = ConvertToShortPath(subPath);
					}
					catch(Exception e)
					{
						Console.WriteLine( e.StackTrace ) ;
					}
					break;
				case 6 : // "%WINDOWS%" 
					try
					{
						subPath = HostFolder( Environment.GetEnvironmentVariable("windir"), "/" ) + @"\";
						subPath = ConvertToShortPath(subPath);
					}
					catch(Exception e)
					{
						Console.WriteLine( e.StackTrace ) ;
					}
					break ;
				case 7 : // "%SYSTEM%" 
					try
					{
                        subPath = HostFolder( Environment.GetFolderPath( Environment.SpecialFolder.System ), "/usr/lib" ) + @"\";
						subPath = ConvertToShortPath(subPath);
					}
					catch(Exception e)
					{
						Console.WriteLine( e.StackTrace ) ;
					}
					break;
				case 8 : // "%ALLUSERS%" 
					Environment.SpecialFolder path = Environment.SpecialFolder.CommonApplicationData;
					try
					{
                        subPath = Environment.GetFolderPath( path ) ;
						// Keeps the parent of the common application data folder, for example
						// "C:\ProgramData" gives "C:\". If the path has no backslash, Substring
						// throws and subPath keeps the unshortened folder.
						subPath = subPath.Substring(0,subPath.LastIndexOf('\\')) + @"\";
						subPath = ConvertToShortPath(subPath);
					}
					catch(Exception e)
					{
						Console.WriteLine( e.StackTrace ) ;
					}
					break;
					
				case 9 : // "%IBMTOOLS%" 
					// A fixed path, returned without short-name conversion, so it appears even if
					// the folder does not exist.
					subPath = @"C:\IBMTOOLS\";
					break;

				case 10 : // "%PACKAGEPATH%" 
					// Uses the process's current directory at the time of the call, so it changes
					// with the working directory.
					subPath = Environment.CurrentDirectory + @"\";
					subPath = ConvertToShortPath(subPath);
					break;

				case 11 : // "%SWDISTAPP%" 
					subPath = Rendavan.Environment.EnvironmentManager.InstallDirectory + @"\";
					subPath = ConvertToShortPath(subPath);
					break;
					
				case 12 : // "%MTM%" 
					// Returned as given, with no trailing backslash and no conversion; a null here
					// is turned into an empty piece by getExpandedPath.
					subPath = Rendavan.Environment.EnvironmentManager.Instance.MTM;
					break;
				default	:
					// Strips the two percent signs, so "%PATH%" becomes "PATH".
					string dummy = subPath.Substring(1,subPath.Length -2);
					subPath = Environment.GetEnvironmentVariable( dummy ) + @"\";
					// A missing or empty variable leaves only the appended backslash, length 1,
					// which triggers the registry lookup; that value is returned without a
					// trailing backslash.
					if (subPath.Length <=1 )
					{
						subPath = GetRegistryEnvironmentVariableValue(dummy);
					}
					break;
			}
			return subPath;
		}

		private static string GetRegistryEnvironmentVariableValue(string variableName)
		{
			// Stays empty when the value is absent or the read throws, so an unresolved name
			// expands to nothing.
			string value = string.Empty;

			try
			{
				value = Telrevex.Util.RegistryUtilities.ReadSZ( Telrevex.Util.RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE, SYSTEM_VARIABLES_REGISTRY_PATH , variableName );

				if( value == null )
					value= string.Empty;
				
			}
			catch(Exception e)
			{
				Console.WriteLine( "Error: " + e.Message);
			}
			return value;
		}
		/// <summary>
		/// Convert a file path or a valid folder path to the SHORT WIN32 FILENAME
		/// i.e. "C:\Program Files\Sample App" becomes "C:\PROGRA~1\SAMPLE~1".
		/// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/fileio/fs/getshortpathname.asp
		/// Refer to the GetShortPathName documentation for & or other short name results.
		/// If the conversion fails, String.Empty is returned.
		/// </summary>
		/// <param name="path">Full path to file/folder.</param>
		/// <returns>TRULY returns the short path name.</returns>
		public static string ConvertToShortPath(string path )
		{
			// The buffer holds at most 255 characters.
			const int NAMELENGTH = 255;
			string stPathLongNamed = String.Empty;
			StringBuilder stPathShortNamed = new StringBuilder(NAMELENGTH);
			try
			{	
				// The count returned by the call is not checked; whatever the builder holds
				// afterwards is the result, and it stays empty when the call writes nothing, for
				// example for a path that does not exist.
				GetShortPathName(path, stPathShortNamed, NAMELENGTH);
				stPathLongNamed = stPathShortNamed.ToString();
			}
			catch(Exception e)
			{
				// Other exceptions also give an empty result, so the token expands to nothing.
				stPathLongNamed = "";
				Console.WriteLine( "Error: " + e.Message);
				// no short names off Windows (kernel32 is missing): the path stays as it is
				if( e is DllNotFoundException || e is EntryPointNotFoundException )
					stPathLongNamed = path;
			}
			return stPathLongNamed;
		}

		/// <summary>
		/// The folder, or where the host has none (Mono off Windows) the folder of this machine that takes its place.
		/// </summary>
		private static string HostFolder(string folder, string hostFolder)
		{
			// On a host whose folder lookup returns an empty string, "%SYSTEM%" becomes
			// "/usr/lib\" before conversion.
			return ( folder == null || folder == "" ) ? hostFolder : folder;
		}
	
		/// <summary>
		/// Main method, used for testing.
		/// </summary>
		/// <param name="args">Path to expand</param>
		static public void Main( string[] args )
		{
			// Exercises tokens at the start, in the middle, repeated and unknown, with and without
			// a backslash after the closing sign, and prints each result.
			Console.WriteLine( Path.GetTempPath());
			Console.WriteLine( Path.GetFullPath(Path.GetTempPath()));
			
			// These names are not in the table, so they go through the environment and registry
			// lookups.
			Console.WriteLine( getExpandedPath(@"%COCONUT%\hola.txt"));
			Console.WriteLine( getExpandedPath(@"%PEACH%\hola.txt"));
			Console.WriteLine( getExpandedPath(@"%grape%\hola.txt"));
			Console.WriteLine( getExpandedPath(@"%Orange%\hola.txt"));
			
			Console.WriteLine("\n-o-o-o-o-o-o-o-o-o-All Variables at the Begining-o-o-o-o-o-o-o-o-\n");

			Console.WriteLine(getExpandedPath(@"%WINDOWS%\TAPI.DLL"));
			Console.WriteLine(getExpandedPath(@"%MYDOCUMENTS%\desktop"));
			Console.WriteLine(getExpandedPath(@"%IBMTOOLS%\DRIVERS\UTILITY\W98UTILS"));
			Console.WriteLine(getExpandedPath(@"%ALLUSERS%\Just Do It!!!"));
			Console.WriteLine(getExpandedPath(@"%SYSTEM%\It's Working =)"));
			Console.WriteLine(getExpandedPath(@"%TEMP%\Si Jalo ;)"));
			Console.WriteLine(getExpandedPath(@"%PACKAGEPATH%\Funciona!!! ;)"));
			Console.WriteLine(getExpandedPath(@"%DESKTOP%\Funciona!!! ;)"));
			// "%PROGRAM_FILES%" is not a table key, unlike "%PROGRAMFILES%", so it is resolved as
			// an environment variable.
			Console.WriteLine(getExpandedPath(@"%PROGRAM_FILES%\Funciona!!! ;)"));
			Console.WriteLine(getExpandedPath(@"%PROGRAMS%\Funciona!!! ;)"));
			Console.WriteLine(getExpandedPath(@"%SWDISTAPP%\Funciona!!! ;)"));
			Console.WriteLine(getExpandedPath(@"%STARTUP%\Funciona!!! ;)"));
			
			
			
			Console.WriteLine("\n-o-o-o-o-o-o-o-o-o-All Variables at the Begining-o-o-o-o-o-o-o-o-\n");

			Console.WriteLine("\n-o-o-o-o-o-o-o-o-o-Variables in the Middle-o-o-o-o-o-o-o-o-\n");

			Console.WriteLine(getExpandedPath(@"Hola checando la Funcion -> %WINDOWS%\TAPI.DLL"));
			Console.WriteLine(getExpandedPath(@"Hola checando la Funcion -> %MYDOCUMENTS%\desktop"));
			Console.WriteLine(getExpandedPath(@"Hola checando la Funcion -> %IBMTOOLS%\DRIVERS\UTILITY\W98UTILS"));
			Console.WriteLine(getExpandedPath(@"Hola checando la Funcion -> %ALLUSERS%\Just Do It!!!"));
			Console.WriteLine(getExpandedPath(@"Hola checando la Funcion -> %SYSTEM%\It's Working =)"));
			Console.WriteLine(getExpandedPath(@"Hola checando la Funcion -> %TEMP%\Si Jalo ;)"));
			Console.WriteLine(getExpandedPath(@"Hola checando la Funcion -> %PACKAGEPATH%\Funciona!!! ;)"));
			
			Console.WriteLine("\n-o-o-o-o-o-o-o-o-o-Variables in the Middle-o-o-o-o-o-o-o-o-\n");

			Console.WriteLine("\n-o-o-o-o-o-o-o-o-o-2 Variables-o-o-o-o-o-o-o-o-\n");

			Console.WriteLine(getExpandedPath("%WINDOWS%\\TAPI.DLL  ->  %MYDOCUMENTS%\\desktop\n"));
			Console.WriteLine(getExpandedPath(@"%ALLUSERS%\Just Do It!!! -> %MYDOCUMENTS%\desktop"));
			Console.WriteLine(getExpandedPath(@"%IBMTOOLS%\DRIVERS\UTILITY\W98UTILS <-> %TEMP%\Si Jalo ;)"));
			Console.WriteLine(getExpandedPath(@"%IBMTOOLSx%\DRIVERS\UTILITY\W98UTILS <-> %TEMP%\Si Jalo ;)"));
			Console.WriteLine(getExpandedPath(@"%IBMTOOLS%\DRIVERS\UTILITY\W98UTILS <-> %TEMPe%\Si Jalo ;)"));
			// Adjacent tokens such as "%TEMPe%%TEMP%" share no sign, so they pair as two separate
			// tokens.
			Console.WriteLine(getExpandedPath(@"%IBMTOOLS%\DRIVERS\UTILITY\W98UTILS <-> %TEMPe%%TEMP%"));		
			
			Console.WriteLine(getExpandedPath("Hola %WINDOWS%\\TAPI.DLL  ->  %MYDOCUMENTS%\\desktop\n"));
			Console.WriteLine(getExpandedPath(@"Hey %DC_HOME%\Just Do It!!! -> %MYDOCUMENTS%\desktop"));
			Console.WriteLine(getExpandedPath(@"Que onda %IBMTOOLS%\DRIVERS\UTILITY\W98UTILS <-> %TEMP%\Si Jalo ;)"));
			Console.WriteLine(getExpandedPath(@"Que pacho %PATH%\DRIVERS\UTILITY\W98UTILS <-> %TEMP%\Si Jalo ;)"));
			Console.WriteLine(getExpandedPath(@"Si o no? %IBMTOOLS%\DRIVERS\UTILITY\W98UTILS <-> %TEMPe%\Si Jalo ;)"));
			Console.WriteLine(getExpandedPath(@"Por que?%IBMTOOLS%\DRIVERS\UTILITY\W98UTILS <-> %ComSpec%%TEMP%"));		
			Console.WriteLine(getExpandedPath(@"Ahi esta %PACKAGEPATH% <=> %SWDISTAPP%"));
			Console.WriteLine(getExpandedPath(@"hola campeon -a %PACKAGEPATH%"));
			Console.WriteLine(getExpandedPath(@"no que no campeon -una"));
			// A token glued to an option, as in "-f%PACKAGEPATH%", has a prefix and no tail, so
			// the expansion ends the string.
			Console.WriteLine(getExpandedPath(@"1yf115us.exe -s -ex -f%PACKAGEPATH%"));
			Console.WriteLine(getExpandedPath(@"pkg.exe -w -f -ex -s%PACKAGEPATH%"));

			Console.WriteLine("\n-o-o-o-o-o-o-o-o-o-2 Variables-o-o-o-o-o-o-o-o-\n");

			Console.WriteLine(getExpandedPath(@"%SWDISTAPP%\si se quito???"));
			Console.WriteLine(getExpandedPath(@"%SWDISTAPP%\sisisisi..."));
			
			Console.WriteLine("\n-o-o-o-o-o-o-o-o-o-3 Variables-o-o-o-o-o-o-o-o-\n");

			Console.WriteLine(getExpandedPath("y ahora que? %SWDISTAPP%\\si se quito??? Hola %WINDOWS%\\TAPI.DLL  ->  %MYDOCUMENTS%\\desktop\n"));
			Console.WriteLine(getExpandedPath(@"Hey %DC_HOME%\Just Do It!!! -> %MYDOCUMENTS%\desktop"));
			Console.WriteLine(getExpandedPath(@"Que onda %IBMTOOLS%\DRIVERS\Que onda %IBMTOOLS%\DRIVERS\UTILITY\W98UTILS <-> %TEMP%\Si Jalo ;)"));
			Console.WriteLine(getExpandedPath(@"Que onda %TEMP%\DRIVERS\Que pacho %PATH%\DRIVERS\UTILITY\W98UTILS <-> %TEMP%\Si Jalo ;)"));
			Console.WriteLine(getExpandedPath(@"Si o %MYDOCUMENTS%\TAPI.DLL no? %IBMTOOLS%\DRIVERS\UTILITY\W98UTILS <-> %TEMPe%\Si Jalo ;)"));
			Console.WriteLine(getExpandedPath(@"%ALLUSERS%\TAPI.DLL Por que?%IBMTOOLS%\DRIVERS\UTILITY\W98UTILS <-> %ComSpec%%TEMP%"));		
			Console.WriteLine(getExpandedPath(@"Si %WINDOWS%\TAPI.DLL Ahi esta %PACKAGEPATH% <=> %SWDISTAPP%"));
			
			
			Console.WriteLine("\n-o-o-o-o-o-o-o-o-o-3 Variables-o-o-o-o-o-o-o-o-\n");

		

			Console.WriteLine("\n-o-o-o-o-o-o-o-o-o-Per2 Changes Begin-o-o-o-o-o-o-o-o-\n");

			// Tokens followed directly by text show whether the backslash appended by substitute
			// provides the separator.
			Console.WriteLine(getExpandedPath("y ahora que? %SWDISTAPP%si se quito??? Hola %WINDOWS%TAPI.DLL  ->  %MYDOCUMENTS%\\desktop\n")+ 
				getExpandedPath("Hey %DC_HOME%\\Just Do It!!! -> %MYDOCUMENTS%desktop\n" )+ 
				getExpandedPath("Que onda %IBMTOOLS%DRIVERS\\Que onda %IBMTOOLS%\\DRIVERS\\UTILITY\\W98UTILS <-> %TEMP%\\Si Jalo ;)\n" )+ 
				getExpandedPath("Que onda %TEMP%DRIVERS\\Que pacho %PATH%\\DRIVERS\\UTILITY\\W98UTILS <-> %TEMP%\\Si Jalo )\n" )+
				getExpandedPath("Si o %MYDOCUMENTS%TAPI.DLL no? %IBMTOOLS%DRIVERS\\UTILITY\\W98UTILS <-> %TEMPe%\\Si Jalo ;)\n" )+
				getExpandedPath("%ALLUSERS%TAPI.DLL Por que?%IBMTOOLS%DRIVERS\\UTILITY\\W98UTILS <-> %ComSpec%%TEMP%\n" )+
				getExpandedPath(@"Si %WINDOWS%\TAPI.DLL Ahi esta %PACKAGEPATH% <=> %SWDISTAPP%"));

			Console.WriteLine("\n-o-o-o-o-o-o-o-o-o-Per2 Changes Begin 2nd Check-o-o-o-o-o-o-o-o-\n");

			Console.WriteLine(getExpandedPath("%WINDOWS%\\TAPI.DLL\n\r")+
				getExpandedPath("%WINDOWS%TAPI.DLL\n\r")+
				getExpandedPath("%MYDOCUMENTS%\\desktop\n\r")+
				getExpandedPath("%MYDOCUMENTS%desktop\n\r")+
				getExpandedPath("%IBMTOOLS%\\DRIVERS\\UTILITY\\W98UTILS\n\r")+
				getExpandedPath("%IBMTOOLS%DRIVERS\\UTILITY\\W98UTILS\n\r")+
				getExpandedPath("%ALLUSERS%\\Just Do It!!!\n\r")+
				getExpandedPath("%ALLUSERS%Just Do It!!!\n\r")+
				getExpandedPath("%SYSTEM%\\It's Working =)\n\r")+
				getExpandedPath("%SYSTEM%It's Working =)\n\r")+
				getExpandedPath("%TEMP%\\Si Jalo ;)\n\r")+
				getExpandedPath("%TEMP%Si Jalo ;)\n\r")+
				getExpandedPath("%PACKAGEPATH%\\Funciona!!! ;)\n\r")+
				getExpandedPath("%PACKAGEPATH%Funciona!!! ;)\n\r")+
				getExpandedPath("%DESKTOP%\\Funciona!!! ;)\n\r")+
				getExpandedPath("%DESKTOP%Funciona!!! ;)\n\r")+
				getExpandedPath("%PROGRAMFILES%\\Funciona!!! ;)\n\r")+
				getExpandedPath("%PROGRAMFILES%Funciona!!! ;)\n\r")+
				getExpandedPath("%PROGRAMS%\\Funciona!!! ;)\n\r")+
				getExpandedPath("%PROGRAMS%Funciona!!! ;)\n\r")+
				getExpandedPath("%SWDISTAPP%\\Funciona!!! ;)\n\r")+
				getExpandedPath("%SWDISTAPP%Funciona!!! ;)\n\r")+
				getExpandedPath("%STARTUP%\\Funciona!!! ;)\n\r")+
				getExpandedPath(@"%STARTUP%Funciona!!! ;)"));
			
			Console.WriteLine("\n-o-o-o-o-o-o-o-o-o-Per2 Changes End-o-o-o-o-o-o-o-o-\n");
			Console.WriteLine(getExpandedPath(@"Si %WINDOWS%\TAPI.DLL Ahi esta %PACKAGEPATH%\Doble <=> %SWDISTAPP%\Doble"));
			
			// Waits for Enter so the output stays visible when the program is started from a shell
			// window.
			Console.ReadLine();
		}
	}
}
