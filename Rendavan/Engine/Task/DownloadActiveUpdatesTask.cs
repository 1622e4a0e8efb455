/*
 * Queues one FileDownloaderProcess with the progress delegate and CRC flag, and marks the session
 * DOWNLOADING at construction. PreTask copies the task's Request and Deferred lists into the
 * session.
 */
using System.Collections;
using Rendavan.Engine.Process;

namespace Rendavan.Engine.Task
{
	/// <summary>
	/// The download active updates task from the active updates dialog. 
	/// 
	/// </summary>
	public class DownloadActiveUpdatesTask : Rendavan.Engine.Task.Task
	{
		private readonly string NAME = "DownloadActiveUpdatesTask";

		public DownloadActiveUpdatesTask(Telrevex.FileDownloader.downloadingDelegate downDelegate, bool checkCRC)
		{
			ProcessList = new ArrayList();
			this.Session.SessionState = Session.State.DOWNLOADING;
			ProcessList.Add(new FileDownloaderProcess(downDelegate, checkCRC));
		}

		public override string Name
		{
			get
			{
				return NAME;
			}
		}


		public override void PreTask()
		{
			this.Session.UpdateRequest = this.Request;
			this.Session.DeferredUpdates = this.Deferred;
		}

		public override void PostTask()
		{
		}
	}
}
