using System;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Collections;

namespace Telrevex.Util
{
	/// <summary>
	/// Summary description for StringUtilities.
	/// </summary>
	public class StringUtilities
	{
		#region Constructor

		public StringUtilities ()
		{}

		#endregion

		#region Methods

		/// <summary>
		/// Counts the number of letters in a given string.
		/// </summary>
		/// <param name="src">The string where the number of letters will be counted.</param>
		/// <returns>The number of letters in the given string.</returns>
		public static int GetNumberOfAlphabet ( string src )
		{
			if ( src != null && src != "" )
			{
				src = System.Text.RegularExpressions.Regex.Replace ( src.Trim (), @"\s+", " " );
				
				MatchCollection coll = Regex.Matches ( src, @"\s+" );

				// This is a tricky way to get the number of matches in the string.
				return ( src.Length - coll.Count);
			}
			else return 0;
		}

        /// <summary>
        /// Replaces the src with dst . The string matching is case insensitive.
        /// </summary>
        /// <param name="src">string</param>
        /// <param name="oldValue">src</param>
        /// <param name="newValue">dst</param>
        public static string IncaseSensitiveReplace(string src, string oldValue, string newValue)
        {
            // Escape makes oldValue match literally, but newValue is still a substitution pattern,
            // so "$1" or "$$" in it are expanded.
            Regex re = new Regex(Regex.Escape(oldValue), RegexOptions.IgnoreCase);
            return re.Replace(src, newValue);
        }
		/// <summary>
		/// Compare two strings with specific culture info of "en-US" as a strategy.
		/// You can see it as a normalized method to compare two strings.
		/// </summary>
		/// <param name="str1">string 1</param>
		/// <param name="str2">string 2</param>
		/// <param name="ignoreCase">bool</param>
		/// <returns>true if two strings are equal ignoring case</returns>
		public static bool Compare ( string str1, string str2, bool ignoreCase )
		{
			// en-US with user overrides off keeps the result independent of the machine's culture
			// settings.
			return ( ( String.Compare (
				str1, 
				str2,
				ignoreCase,
				new CultureInfo ( "en-US", false ) ) == 0 ) );
		}

		public static long[] ExtractDataFromRCString(string input)
		{			
			// All whitespace is removed, then each item is parsed as decimal: " 0, 3010 " gives
			// [0, 3010]. An empty or non-numeric item throws, so input should pass
			// ValidateReturnCode first.
			input = Regex.Replace(input, @"\s", "");

			ArrayList ArrResult = new ArrayList();
			foreach (string szData in input.Split(','))
			{
				long dwData = long.Parse(szData);	
				ArrResult.Add(dwData);				
			}			
			return ArrResult.ToArray(typeof(long)) as long[];
		}

		public static long[] ExtractDataFromRCFailureString(string input)
		{
			input = Regex.Replace(input, @"\s", "");
			ArrayList ArrResult = new ArrayList();

			foreach (string szData in input.Split(','))
			{
				// "0x80070005, 0x1" gives [2147942405, 1]. An item without a prefix is still read
				// as hex.
				string szHex = szData.Replace("0x", "");
				long dwData = Convert.ToInt64(szHex,16);
				ArrResult.Add(dwData);				
			}			
			return ArrResult.ToArray(typeof(long)) as long[];
		}

		/// <summary>
		/// Accepts comma-separated decimals, each without a sign or leading zeros, at most 10
		/// characters long and not empty. "0, 3010" passes; "01", "1,,2", ",1" and "-1" fail. Null
		/// input throws.
		/// </summary>
		public static bool ValidateReturnCode(string input)
		{
			bool result = true;
			string szData = "";
			long iValue = 0;

			szData = input;
			szData = szData.Replace("\t"," ");
			szData = szData.Trim();

			// cannot null or zero avaible or not ‘0‘ or  all whitespace
			if (szData == "")
			{
				result = false;
				return result;
			}

			if ( szData.Substring(0,1) == "," || szData.Substring(szData.Length-1,1) == ",")
			{
				result = false;
				return result;
			}

			foreach (string sz in szData.Split(','))
			{
				szData = sz;
				szData = szData.Trim();
				
				if (szData == "")
				{
					result = false;
					break;
				}

				if (szData.Substring(0,1) == "-")
				{
					result = false;
					break;
				}
				
				if (szData.Length > 10) // so big dword
				{
					result = false;
					break;
				}

				// no leading zeroes
				if (szData != "0" && szData.Substring(0,1)=="0")
				{
					result = false;
					break;
				}

				try
				{
					iValue = long.Parse(szData);
				}
				catch (FormatException) 
				{
					result = false;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Each item must be "0x" followed by hex digits, at most 10 characters in all (so up to 8
		/// digits), e.g. "0x80070005". "X" is lowered first, so "0X1" also passes.
		/// </summary>
		public static bool ValidateRCfailure(string input)
		{
			bool result = true;
			string szData = "";
			long iValue = 0;

			szData = input;
			szData = szData.Replace("\t"," ");
			szData = szData.Replace("X","x"); // example 0X000001 or 0x000001
			szData = szData.Trim();

			// cannot null or zero avaible or not ‘0x0000000X000001‘ 
			// or  all whitespace
			if (szData == "")
			{
				result = false;
				return result;
			}

			if ( szData.Substring(0,1) == "," || szData.Substring(szData.Length-1,1) == ",")
			{
				result = false;
				return result;
			}

			foreach (string sz in szData.Split(','))
			{
				szData = sz;
				szData = szData.Trim();
				
				if (szData == "")
				{
					result = false;
					break;
				}
				
				if (szData.Length > 10) // so big dword
				{
					result = false;
					break;
				}
				
				if (szData.IndexOf("0x") == -1) 
				{
					result = false;
					break;
				}

				if (szData.Substring(0,2) != "0x") 
				{
					result = false;
					break;
				}

				if (szData == "0x") 
				{
					result = false;
					break;
				}

				// 0X 0x
				szData = szData.Substring (2, szData.Length -2);

				try
				{
					iValue = Convert.ToInt64(szData,16);
				}
				catch (FormatException) 
				{
					result = false;
					break;
				}
			}
			return result;
		}

		#endregion

		#region Static members
		#endregion
	}
}
