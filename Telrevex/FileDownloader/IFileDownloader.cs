/*
 * Contract for downloading one file. Settings go in through write-only properties and AddHeader,
 * StartDownload runs the download, and the results come back through the byte counters,
 * ResponseStatus and the registered downloadingDelegate.
 */
using System;
using Telrevex.ConnectionSettings;
using Telrevex.Util.Log;

namespace Telrevex.FileDownloader {

	/// <summary>
	/// Downloads one file (FileToDownloadBean) through the connection
	/// described by a ConnectionSettingsBean.
	/// </summary>
	public interface IFileDownloader {

		ConnectionSettingsBean connectionSettingsBean { set; }
		FileToDownloadBean fileToDownloadBean { set; }
		bool AllowRedirect { set; }
		string[] Certificates { set; }
		/// <summary>
		/// These settings are write-only, so the interface gives no way to read them back.
		/// </summary>
		int BlockSize { set; }
		ILogger Logger { set; }
		bool WriteResponseErrorStream { set; }
		string Method { set; }
		string Request { set; }
		int MaxRedirects { set; }

		long TotalBytes { get; }
		long DownloadedBytes { get; }
		int ResponseStatus { get; }

		void AddHeader(string header, string val);
		string GetHeader(string header);
		void StartDownload();
		void CancelDownload();
		void SetDownloadDelegate(downloadingDelegate downDelegate);
	}
}
