/*
 * Declares a downloader that takes a file bean plus a downloading callback, and a Stop call.
 */
using Telrevex.FileDownloader;

namespace Rendavan.FileDownloader
{
	public interface IGeneralDownloader
	{
		void Download(FileToDownloadBean bean, downloadingDelegate downDelegate);
		void Stop();
	}
}
