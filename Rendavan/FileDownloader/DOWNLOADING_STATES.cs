/*
 * Tracks whether a downloader is idle or downloading; IDLE is the default value.
 */
namespace Rendavan.FileDownloader
{
	public enum DOWNLOADING_STATES
	{
		IDLE, DOWNLOADING,
	}
}
