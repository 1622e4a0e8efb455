namespace Telrevex.FileDownloader {

	/// <summary>
	/// The status of a file described by a FileToDownloadBean
	/// </summary>
	public enum DownloadStatus {
		NotDownloaded,
		Downloaded,
		AlreadyDownloaded,
		Failed,

		/// <summary>
		/// These aliases share the values of Downloaded and Failed, so either name compares equal.
		/// </summary>
		DOWNLOADED = Downloaded,
		FAILED = Failed
	}
}
