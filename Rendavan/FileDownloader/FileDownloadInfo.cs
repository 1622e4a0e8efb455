using System;
using System.IO;

using Telrevex.FileDownloader;
using Rendavan.Util;

namespace Rendavan.FileDownloader
{
	/// <summary>
	/// Keeps the state of one file download so that it can be resumed:
	/// the bytes are written to TempFilePath and the count of bytes already
	/// copied is saved in InfoFilePath when the download stops before the end.
	/// </summary>
	public class FileDownloadInfo
	{
		private const string TEMP_EXTENSION = ".tmp";
		private const string INFO_EXTENSION = ".log";

		/// <summary>
		/// The bean must not be null: the two paths and Begin read its LocalPath.
		/// </summary>
		private FileToDownloadBean bean = null;
		private FileDownloadStatus dlStatus = FileDownloadStatus.BeginDownloaded;
		private long downloadSize = 0;

		public FileDownloadInfo(FileToDownloadBean bean)
		{
			this.bean = bean;
		}

		public FileToDownloadBean Bean
		{
			get { return bean; }
		}

		public FileDownloadStatus DlStatus
		{
			get { return dlStatus; }
			set { dlStatus = value; }
		}

		/// <summary>
		/// Bytes of the file already written to TempFilePath
		/// </summary>
		public long DownloadSize
		{
			get { return downloadSize; }
			set { downloadSize = value; }
		}

		public string TempFilePath
		{
			get { return bean.LocalPath + TEMP_EXTENSION; }
		}

		public string InfoFilePath
		{
			get { return bean.LocalPath + INFO_EXTENSION; }
		}

		/// <summary>
		/// Prepares the download: creates the local folder and loads the
		/// bytes already downloaded by a previous, stopped download.
		/// </summary>
		public void Begin()
		{
			string folder = Path.GetDirectoryName(bean.LocalPath);
			if (folder != null && folder.Length > 0 && !Directory.Exists(folder))
				Directory.CreateDirectory(folder);

			// Starts from zero so that a missing info or temporary file, or any read error below,
			// leads to a fresh download.
			downloadSize = 0;
			if (File.Exists(InfoFilePath) && File.Exists(TempFilePath))
			{
				try
				{
					StreamReader reader = new StreamReader(InfoFilePath);
					// The info file holds one line with the count, as End writes it; an empty file
					// or a non-number throws and is caught below.
					long size = long.Parse(reader.ReadLine().Trim());
					reader.Close();
					//The saved count is only valid if the temporary file holds those bytes
					if (size > 0 && size <= new FileInfo(TempFilePath).Length)
						downloadSize = size;
				}
				catch (Exception)
				{
					downloadSize = 0;
				}
			}
			// There is nothing to resume from, so the old pair is removed and the download writes
			// a new temporary file.
			if (downloadSize == 0)
				DeleteLogAndTempFiles();

			dlStatus = FileDownloadStatus.BeginDownloaded;
		}

		/// <summary>
		/// Ends the download: a finished file is moved to the bean's LocalPath and
		/// checked against the bean's CRC; a cancelled or failed one keeps its
		/// temporary file and the count of bytes to resume from.
		/// </summary>
		public void End()
		{
			switch (dlStatus)
			{
				case FileDownloadStatus.DownLoadFinished:
					if (File.Exists(TempFilePath))
					{
						// File.Move throws when the target exists, so the old file goes first.
						if (File.Exists(bean.LocalPath))
							File.Delete(bean.LocalPath);
						File.Move(TempFilePath, bean.LocalPath);
					}
					if (File.Exists(InfoFilePath))
						File.Delete(InfoFilePath);

					// The check runs on LocalPath whether or not a temporary file was just moved
					// there.
					if (!StringUtil.CheckFileCRC(bean.LocalPath, bean.CRC))
					{
						File.Delete(bean.LocalPath);
						dlStatus = FileDownloadStatus.Failed;
						bean.Status = DownloadStatus.Failed;
					}
					else
						bean.Status = DownloadStatus.Downloaded;
					break;
				case FileDownloadStatus.Cancel:
				case FileDownloadStatus.Failed:
					if (File.Exists(TempFilePath))
					{
						// Overwrites the previous count, and only when the temporary file exists,
						// so Begin always finds both files together.
						StreamWriter writer = new StreamWriter(InfoFilePath, false);
						writer.WriteLine(downloadSize.ToString());
						writer.Close();
					}
					break;
				default:
					break;
			}
		}

		public void DeleteLogAndTempFiles()
		{
			if (File.Exists(InfoFilePath))
				File.Delete(InfoFilePath);
			if (File.Exists(TempFilePath))
				File.Delete(TempFilePath);
		}
	}
}
