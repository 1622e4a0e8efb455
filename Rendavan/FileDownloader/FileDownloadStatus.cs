/*
 * Outcomes reported for a single file download: started, finished, already present, not found,
 * failed, cancelled or needing a retry.
 */
namespace Rendavan.FileDownloader
{
	public enum FileDownloadStatus
	{
		BeginDownloaded,
		DownLoadFinished,
		AlreadyDownloaded,
		NotFoundAlready,
		Failed,
		Cancel,
		NeedRetryAgain,
	}
}
