using System;
using Telrevex.Util;

namespace Rendavan.Util
{
	/// <summary>
	/// Character classes, numeric comparison, truncation and file checksum checks.
	/// </summary>
	public class StringUtil
	{
		private const int SHA1_LENGTH = 40;
		private const int SHA256_LENGTH = 64;
		private const string ELLIPSIS = "...";

		private StringUtil()
		{
		}

		public static bool IsAlphaNumeric(char c)
		{
			return Char.IsLetterOrDigit(c);
		}

		public static bool IsNumeric(char c)
		{
			return Char.IsDigit(c);
		}

		/// <summary>
		/// True when the string is made of digits only.
		/// </summary>
		public static bool IsNumeric(string s)
		{
			if (s == null || s.Length == 0)
				return false;
			foreach (char c in s)
				if (!Char.IsDigit(c))
					return false;
			return true;
		}

		public static bool IsAlphabetic(char c)
		{
			return Char.IsLetter(c);
		}

		/// <summary>
		/// True when the string is made of letters only.
		/// </summary>
		public static bool IsAlphabetic(string s)
		{
			if (s == null || s.Length == 0)
				return false;
			foreach (char c in s)
				if (!Char.IsLetter(c))
					return false;
			return true;
		}

		/// <summary>
		/// Compares two strings of digits as numbers of any length.
		/// </summary>
		/// <returns>less than 0, 0 or more than 0, as a is smaller, equal or greater than b</returns>
		public static int CompareAsNumeric(string a, string b)
		{
			// Leading zeros are ignored, so "007" equals "7", and "" equals "000". Null input
			// throws.
			a = a.TrimStart('0');
			b = b.TrimStart('0');
			// More significant digits mean a larger number, e.g. "10" against "9" gives 1.
			if (a.Length != b.Length)
				return a.Length < b.Length ? -1 : 1;
			// At equal length, ordinal order of the digits is numeric order.
			return Math.Sign(String.CompareOrdinal(a, b));
		}

		/// <summary>
		/// Cuts the text to maxsize characters, the last ones being "...".
		/// </summary>
		public static string GetSubString(string text, int maxsize)
		{
			if (text == null || text.Length <= maxsize)
				return text;
			// A maxsize of 3 or less leaves no room for the ellipsis, so the text is only cut.
			if (maxsize <= ELLIPSIS.Length)
				return text.Substring(0, maxsize);
			// Example: "abcdefgh" with 6 gives "abc...". Trailing spaces before the ellipsis are
			// dropped, so the result can be shorter than maxsize.
			return text.Substring(0, maxsize - ELLIPSIS.Length).TrimEnd() + ELLIPSIS;
		}

		/// <summary>
		/// Checks a file against its checksum: the hexadecimal SHA-1 (40 digits) or SHA-256 (64 digits).
		/// A file without checksum (null or empty) matches.
		/// </summary>
		public static bool CheckFileCRC(string path, string crc)
		{
			if (crc == null || crc.Trim().Length == 0)
				return true;
			crc = crc.Trim();
			string fileCrc = null;
			// A checksum of any other length leaves fileCrc null, so the check fails.
			if (crc.Length == SHA1_LENGTH)
				fileCrc = CrcGenerator.GetCrc(path);
			else if (crc.Length == SHA256_LENGTH)
				fileCrc = CrcGenerator.GetSHA256Hash(path);
			// The hexadecimal digits are compared case-insensitively.
			return fileCrc != null && String.Compare(fileCrc, crc, true) == 0;
		}
	}
}
