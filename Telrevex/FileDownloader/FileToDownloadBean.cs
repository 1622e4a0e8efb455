/*
 * Holds what one download needs: the remote ServerPath, the LocalPath to write, the expected Size,
 * a CRC, a Status and a repository location. TempLocalPath derives a second local path under a
 * fixed folder in the common application data directory.
 */
using System;
using System.IO;

namespace Telrevex.FileDownloader {
	
	[Serializable]
	public class FileToDownloadBean {
		private string serverPath;
		private string localPath;
		private string repositoryLocation = String.Empty;
		private DownloadStatus status;
		private string crc;
		/// <summary>
		/// DirectFileDownloader.StartDownload copies this into TotalBytes before the request is
		/// sent.
		/// </summary>
		private long size;

		public FileToDownloadBean() {
			
		}
		public string ServerPath {
			get { return this.serverPath;}
			set { this.serverPath = value;}
		}
		public string LocalPath {
			get { return this.localPath;}
			set { this.localPath = value;}
		}
		/// <summary>
		/// Each read creates any missing folders, so the getter touches the disk. Only the last
		/// parent folder name and the file name are kept: LocalPath "a/b/c.txt" gives
		/// &lt;CommonApplicationData&gt;/RendavanSession/b/c.txt.
		/// </summary>
		public string TempLocalPath {
			get {
				//Verify if the local path is on the client temporary path
				string tempPath = Path.Combine(
					Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "RendavanSession");
				if  (    !System.IO.Directory.Exists(tempPath))
					System.IO.Directory.CreateDirectory(tempPath);
				string prevalue = Path.GetDirectoryName(localPath);
				string aux = Path.GetFileName(prevalue);
				aux = Path.Combine(tempPath, aux);			
				if  (    !System.IO.Directory.Exists(aux))
					System.IO.Directory.CreateDirectory(aux);

				string normValue = Path.GetFileName(localPath);
				string respath = Path.Combine(aux, normValue);
		
				return respath;
			}
		}
		public DownloadStatus Status {
			get { return this.status; }
			set { this.status = value;}
		}
		public string CRC {
			get{ return this.crc;}
			set { this.crc = value;}
		}
		public long Size {
			get { return this.size;}
			set { this.size = value;}
		}

		public string RepositoryLocation
		{
			get { return repositoryLocation; }
			set { repositoryLocation = value; }
		}

		public override string ToString() {
			return "URL: " + ServerPath + " , Local destination: " + this.LocalPath +
				" , Size: " + this.Size + " , CRC: " + CRC + " , Status: " + Status;
		}
	}
}
