/*
 * Cancels a download process over and over: the constructor sleeps 970 ms and calls Cancel in an
 * endless loop, leaving only when an exception escapes, which it logs.
 */
using System;
using Rendavan.Util.Log;
using Telrevex.Util.Log;

namespace Rendavan.Engine.Process
{
	/// <summary>
	/// Description of ProgressClass.
	/// </summary>
	internal class ProgressClass
	{
		private static RendavanLogger logger = RendavanLogger.Instance;
		public ProgressClass(IndexRepositoryDownloaderProcess downloader){
			try{
				while(true){
					System.Threading.Thread.Sleep(970);
					downloader.Cancel();
				}
			}catch(Exception ex){
				logger.Logger.Log(Level.INFO, "Progress: "+ex);
			}
		}
	}
}
