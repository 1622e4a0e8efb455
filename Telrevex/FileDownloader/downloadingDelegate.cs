namespace Telrevex.FileDownloader {

	/// <summary>
	/// Reports the bytes downloaded so far for the current file.
	/// A value of -999 tells the listener to reset the progress of the current file.
	/// </summary>
	public delegate void downloadingDelegate(long bytes);
}
