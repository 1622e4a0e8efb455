using System;
using System.IO;
using System.Security.Cryptography;

namespace Telrevex.Util
{
	/// <summary>
	/// Checksums of files, as hexadecimal text without separators.
	/// </summary>
	public class CrcGenerator
	{
		private CrcGenerator()
		{
		}

		/// <summary>
		/// SHA-1 of the file, or null when it can not be read.
		/// </summary>
		public static string GetCrc(string filePath)
		{
			return Telrevex.XmlPackageProcessor.Util.FileManager.GetSHA1(filePath);
		}

		/// <summary>
		/// SHA-256 of the file, or null when it can not be read.
		/// </summary>
		public static string GetSHA256Hash(string filePath)
		{
			return Hash(new SHA256Managed(), filePath);
		}

		private static string Hash(HashAlgorithm algorithm, string filePath)
		{
			string result = null;
			try
			{
				using (FileStream file = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
					result = BitConverter.ToString(algorithm.ComputeHash(file)).Replace("-", "");
			}
			catch (Exception)
			{
			}
			finally
			{
				// Clear releases the algorithm, so every call needs a new instance.
				algorithm.Clear();
			}
			return result;
		}
	}
}
