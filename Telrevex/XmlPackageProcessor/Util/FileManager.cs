/*
 * Reads the size and SHA-1 digest of a file given by full path, and checks whether a file exists.
 * Failures in size and digest reading are caught and turned into default results rather than
 * thrown.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Telrevex.XmlPackageProcessor.Util
{
	/// <summary>
	/// Responsible for get the Size or CRC from a file passed as 
	/// a absolute URL like "C:\temp\Test.txt"
	/// </summary>
	internal class FileManager
	{	
		public static long GetSize(String filePath)
		{
			FileInfo file;			
			long size;			
			try
			{
				file = new FileInfo(filePath);
				size = file.Length;
			}
			catch(Exception)
			{
				// Any failure, such as a missing file or a malformed path, reports a size of 0
				// instead of throwing.
				size = 0;
			}
			return size;
		}
		public static string GetSHA1(String filePath)
		{
			string result = null;
			FileStream oFile;
			byte[] crc;
			SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
			
			try
			{
				oFile = new FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
				crc = sha1.ComputeHash(oFile);
				oFile.Close();
				// BitConverter produces uppercase byte pairs joined by dashes, such as
				// "0A-1B-...". Removing the dashes leaves a 40-character hex string; on failure
				// the method returns null.
				result = BitConverter.ToString(crc);
				result = result.Replace("-", "");
			}
			catch(Exception)
			{
			}
			return result;
		}

		public static bool FileExists(string filePath)
		{
			FileInfo file = new FileInfo(filePath);
			// FileInfo.Exists returns false when the path names a directory.
			return file.Exists;
		}
	}
}
