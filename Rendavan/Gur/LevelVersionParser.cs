/*
 * Matches result attributes against wildcard patterns: level strings, versions, supported-system
 * codes and OS languages, each through its own static method that returns true on a match. Most
 * methods lower-case both inputs first, so matching ignores case, and log pattern, value and
 * outcome through the shared static logger. The methods keep no state between calls, so they can
 * be called in any order. Main runs the supported-systems matcher over fixed sample values and
 * prints the results to the console.
 */
using System;
using System.CodeDom.Compiler;

using Rendavan.Util.Log;
using Telrevex.Util.Log;

namespace Rendavan.Gur
{
	public class LevelVersionParser
	{	
		//  der Patternwert, kann "xxx", "xx*", "*xxx", "*xx*", "*xx*x*", "*x*x*"
        //  sein; der Wert ist nur als Wort zu verstehen, beliebige Zeichen.
		
		private static RendavanLogger rendavanLog =  Rendavan.Util.Log.RendavanLogger.Instance;
		
		/// <summary>
		/// Parses the level/severity of a results. The values can contain '*'
		/// Parameter pattern: can be "xxx", "xx*", "*xxx", "*xx*", "*xx*x*", "*x*x*";
		/// </summary>
		public static bool parseLevel(String pattern, String val)
		{
			// Null inputs become empty strings, so the checks below never see null. Two empty
			// inputs return false at the early return, while an empty value tested against "*"
			// returns true.
			if(pattern == null) pattern = ""; 
			if(val == null)val = "";
			pattern = pattern.ToLower();
			val = val.ToLower();
			String FILLER="*";
			rendavanLog.Logger.Log(Level.ALL,"Pattern Received: '"+ pattern + "', Value Received: '"+val+"'");
			int valLength = val.Length;
			int patternLength = pattern.Length;
			bool result = false;
			
			if(val.Equals("") && pattern.Equals(""))return result;
			
			// With a star at both ends, the inner text must appear somewhere in the value. For
			// example, "*err*" against "xerrx" gives pat "err", index 3 and maxval 2, and the
			// window at i = 1 matches. Stars inside the inner text are compared as literal
			// characters.
			if(pattern.StartsWith(FILLER) && pattern.EndsWith(FILLER))
			{
				int index = 0;
				// For a lone "*" the length minus two is negative, so index stays 0 and pat is
				// empty, which matches at position 0 of any value.
				if(pattern.Length-2>=0)index = pattern.Length-2;
				String pat = pattern.Substring(1,index);
				// index equals pat.Length, so the last window start keeps i plus pat.Length within
				// the value. A value shorter than pat makes maxval negative, and the loop never
				// runs.
				int maxval = val.Length-index;
				for(int i = 0; i <= maxval; i++)
				{	
					if(pat.Equals(val.Substring(i,pat.Length)))
					{
						result = true;
						// Pushing i past maxval ends the loop after the first match.
						i = maxval+1;	
					}					
				}
				
			}
			else if(pattern.EndsWith(FILLER))
			{
				 // With only a trailing star, the value must begin with the text before the star.
				 int index = pattern.Length-1;
				 String pat = pattern.Substring(0,index);

				if(val.StartsWith(pat))result = true;
				else if(pattern.EndsWith("."+FILLER) && !result)
				{
					// For a pattern ending in ".*" the dot is dropped as well, so "3.*" also
					// matches the bare value "3", not only values like "3.x".
					rendavanLog.Logger.Log(Level.ALL,"Level Parser second check!!!");
					if(val.StartsWith(pat.Substring(0,pat.Length-1)))result = true;
				}
						
			}
			else if(pattern.StartsWith(FILLER))
			{
				// With only a leading star, the value must end with the text after the star; for
				// example, "*warn" matches "hardwarn".
				int index = pattern.Length-1;
				String pat = pattern.Substring(1,index);
				
				if(val.EndsWith(pat))result = true;
			}
			else
				result = val.Equals(pattern); 
			
			rendavanLog.Logger.Log(Level.ALL,"Comparation Result: "+ result);
			return result;
		}

		/// <summary>
		/// Parses the version of a results. There are '&lt;', '&gt;', '&lt;=', '&gt;='.
		/// </summary>
		public static bool parseVersion(String pattern, String val)
		{
			pattern = pattern.ToLower();
			val = val.ToLower();
			rendavanLog.Logger.Log(Level.ALL,"Pattern Received: '"+ pattern + "', Value Received: '"+val+"'");
			bool result;
			
			// The comparison itself is delegated to a Version built from the value, which receives
			// the raw pattern, operator text included.
			Version v = new Version(val);
			result = v.CompareTo(pattern);
			rendavanLog.Logger.Log(Level.ALL,"Pattern: '"+ pattern + "', Value: '"+val+"' Compare Result: "+result);
			
			return result;			
		}
		
		/// <summary>
		/// Parses the supportedSystems of a results. '*' are possible: the last characters or
		/// a whole substition are valid.
		/// </summary>
		public static bool parseSypportedSystems(String pattern, String val)
		{	
			// all compares should be lower case
			// used ToLower() because the supportedSystems services should
			// have numeric values for comare
			pattern = pattern.ToLower();
			val = val.ToLower();
			bool result=false;
			

			try
			{
				// Only the first star position is used, so with several stars the later ones are
				// compared literally as part of the suffix.
				int pos= pattern.IndexOf('*');
			
				if( validateSystem( pattern) && validateSystem( val ))
				{		
					if ( pos == -1)
					{	
						// Without a star, the pattern acts as a prefix: "1234567" matches
						// "12345678" but not "123".
						result= val.StartsWith(pattern);
						rendavanLog.Logger.Log(Level.ALL,"\nPattern: "+pattern+"\nValue:   "+val+
							"\nNo * result:  "+result);
					}
					else if( pattern.EndsWith("*"))
					{
						result= val.StartsWith(pattern.Substring( 0,pattern.Length-1));
 						rendavanLog.Logger.Log(Level.ALL,"\nPattern: "+pattern+"\nValue:   "+val+
 						"\nEndsWith * result:  "+result);
					}
	 				else
					{
 						Console.WriteLine(pattern+ " = " + pos +"\nSubString: "+pattern.Substring(0,pos)
 							+ "\nValue: "+val);
						// A star in the middle splits the pattern into a required prefix and
						// suffix. "1234*67" matches "1234A67" and "1234567", while "12345*7"
						// rejects "12345" because it does not end in "7". Prefix and suffix may
						// overlap, so "1234*4" matches "1234".
						result= val.StartsWith( pattern.Substring(0,pos) ) && 
									val.EndsWith( pattern.Substring(pos+1, pattern.Length-(pos+1)));
 						rendavanLog.Logger.Log(Level.ALL,"\nPattern: "+pattern+"\nValue:   "+val+
 						"\nContain * result:  "+result);
					}
					
				}
			}
			catch (Exception e)
			{
				// Any exception during matching is logged and printed, and the method then returns
				// false.
				rendavanLog.Logger.Log( Level.ALL,"Exception Catch\n",e); 
				Console.WriteLine(e.StackTrace);				
			}
			
			return result;
			
		}

		/// <summary>
		/// Parses the osLang of the results. '*' is possible - any lang is a match.
		/// We do not have to have the equality flag.
		/// </summary>
		public static bool parseOsLang(String pattern, String val)
		{
			pattern = pattern.ToLower();
			val = val.ToLower();
			bool result = false;
			if(pattern == null || val == null)throw new NullReferenceException("Null values are not valid");
			// A lone "*" accepts any language; anything else needs exact equality after
			// lower-casing.
			if(pattern.Equals("*"))result = true;
			else result = pattern.Equals(val);
			rendavanLog.Logger.Log( Level.ALL,"Parsing OSLang. Pattern: "+pattern +" Value: "+ val + " Result: "+result); 
			return result;
		}
		
		/// <summary>
		/// Returns true for every input, so the guard in parseSypportedSystems never rejects a
		/// pattern or value.
		/// </summary>
		private static bool validateSystem(String val)
		{
			return true;
		}
		
		/// <summary>
		/// Runs the supported-systems matcher over three groups of sample patterns and values (no
		/// star, trailing star, middle star). It prints each group's results to the console, then
		/// waits for a line of input.
		/// </summary>
		public static void Main(String[] args)
		{
			
			string p = "*";
			p = "2.01.111.4";
			string v1 = "2.01.111.3";
			string v2 = "2.01.211.3";
			string v3 = "2.01.111.4";
			string v4 = "2.02.111.2";
			string v5 = "3.02.111.2";
			
			Console.WriteLine("SupportedSystem Parser Test");
			
			p	=	"1234567";
			
			v1	=	"123";
			v2	=	"1234567";
			v3	=	"12345678";
			v4	=	"123A567";
			v5	=	"1234";
			
		
			Console.WriteLine("No *:\n"+ parseSypportedSystems(p,v1)
					+", "+ parseSypportedSystems(p,v2)
					+", "+ parseSypportedSystems(p,v3)
					+", "+ parseSypportedSystems(p,v4)
					+", "+ parseSypportedSystems(p,v5)
					+"\n"+parseSypportedSystems(v1,p)
					+", "+ parseSypportedSystems(v2,p)
					+", "+ parseSypportedSystems(v3,p)
					+", "+ parseSypportedSystems(v4,p)
					+", "+ parseSypportedSystems(v5,p));
			
			p	=	"1234*";
			string p2=	"12345*";
			string p3=	"123456*";
			v1	=	"1234";
			v2	=	"12345";
			v3	=	"123456";
			v4	=	"1234567";
			v5	=	"1234A643";

			Console.WriteLine("EndsWith *:\n"+parseSypportedSystems(p,v1)
					+", "+ parseSypportedSystems(p,v2)
					+", "+ parseSypportedSystems(p,v3)
					+", "+ parseSypportedSystems(p,v4)
					+", "+ parseSypportedSystems(p,v5)
					+"\n"+parseSypportedSystems(p2,v1)
					+", "+ parseSypportedSystems(p2,v2)
					+", "+ parseSypportedSystems(p2,v3)
					+", "+ parseSypportedSystems(p2,v4)
					+", "+ parseSypportedSystems(p2,v5)
					+"\n"+parseSypportedSystems(p3,v1)
					+", "+ parseSypportedSystems(p3,v2)
					+", "+ parseSypportedSystems(p3,v3)
					+", "+ parseSypportedSystems(p3,v4)
					+", "+ parseSypportedSystems(p3,v5));
			
			
			p	=	"1234*67";
			p2	=	"12345*7";
			v1	=	"1234A67";
			v2	=	"12345";
			v3	=	"123456";
			v4	=	"1234567";
			v5	=	"1234AB7";
			string v6x	=	"1234A643";
			Console.WriteLine("Contain *:\n"+parseSypportedSystems(p,v1)
					+", "+ parseSypportedSystems(p,v2)
					+", "+ parseSypportedSystems(p,v3)
					+", "+ parseSypportedSystems(p,v4)
					+", "+ parseSypportedSystems(p,v5)
					+", "+ parseSypportedSystems(p,v6x)
					+"\n"+parseSypportedSystems(p2,v1)
					+", "+ parseSypportedSystems(p2,v2)
					+", "+ parseSypportedSystems(p2,v3)
					+", "+ parseSypportedSystems(p2,v4)
					+", "+ parseSypportedSystems(p2,v5)
					+", "+ parseSypportedSystems(p2,v6x));
			
			parseVersion("2.01.2 ^ 2.643","2.1.5b0");

			Console.ReadLine();
		}
	}
}
