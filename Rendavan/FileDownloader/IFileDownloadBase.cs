/*
 * Downloader contract: start a file download that reports through a delegate, or cancel it.
 */
namespace Rendavan.FileDownloader
{
	public interface IFileDownloadBase
	{
		void Cancel();
		void StartDownload(FileDownloadInfo fileInfo, Telrevex.FileDownloader.downloadingDelegate downDelegate);
	}
}
