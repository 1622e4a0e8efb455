/*
 * Holds one package's metadata as plain settable properties. RepositoryFolderSearch fills only
 * Size, FileName and Url, so the other fields stay null unless set elsewhere.
 */
using System;
using System.Text;

namespace Telrevex.Helpcenter.Quest
{
	/// <summary>
	/// Represents a package descriptor
	/// </summary>
	public class Descriptor
	{
		/// <summary>
		/// The only field with a non-default starting value, so every new Descriptor reports
		/// DisplayLicense as "Display".
		/// </summary>
		private string displayLicense = "Display";
		/// <summary>
		/// Contructor of Descriptor class
		/// </summary>
		public Descriptor()
		{ 		
		}

		#region Properties
		private string fileName;
		private string fileDescription;
		private string version;
		private string releaseDate;
		private int size;
		private string url;
		private string mode;
		private string sha256;

		public string FileDescription
		{
			get{return fileDescription;}
			set{fileDescription = value;}
		}

		public string FileName
		{
			get{return fileName;}
			set{fileName = value;}
		}

		public string Mode
		{
			get{return mode;}
			set{mode = value;}
		}

		public string ReleaseDate
		{
			get{return releaseDate;}
			set{releaseDate = value;}
		}

		public int Size
		{
			get{return size;}
			set{size = value;}
		}

		public string Url
		{
			get{return url;}
			set{url = value;}
		}

		public string Version
		{
			get{return version;}
			set{version = value;}
		}

		public string DisplayLicense
		{
			get{return displayLicense;}
			set{displayLicense = value;}
		}
        
		public string SHA256
		{
			get { return sha256; }
			set { sha256 = value; }
		}

		#endregion
		#region ToString
		/// <summary>
		/// Each entry begins with a newline and null values print as empty text after their label;
		/// DisplayLicense and SHA256 are left out.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();	
			sb.Append("\nFileName: " + FileName);
			sb.Append("\nFileDescription: " + FileDescription);
			sb.Append("\nMode: " + Mode );
			sb.Append("\nReleaseDate: " + ReleaseDate);
			sb.Append("\nSize: " + Size);
			sb.Append("\nUrl: " + Url);
			sb.Append("\nVersion: " + Version);

			return sb.ToString();	
		}
		#endregion
	}
}
