/*
 * Queues a downloader followed by an installer and marks the session INSTALLATION at construction.
 * PreTask copies Request and Deferred into the session and, for deferred installs, drops the
 * download step.
 */
using System.Collections;
using Rendavan.Engine.Process;

namespace Rendavan.Engine.Task
{
	/// <summary>
	/// The download and install updates task from the update details document or tree navigation. 
	/// 
	/// </summary>
	public class InstallUpdatesTask : Rendavan.Engine.Task.Task
	{
		private readonly string NAME = "InstallUpdatesTask";
		private bool installDeferred = false;
		
		public InstallUpdatesTask(Telrevex.FileDownloader.downloadingDelegate downDelegate, bool checkCRC)
		{
			ProcessList = new ArrayList();
			this.Session.SessionState = Session.State.INSTALLATION;
			ProcessList.Add(new FileDownloaderProcess(downDelegate, checkCRC));
			ProcessList.Add(new PackageInstallerProcess());
			
		}
		
		public bool InstallDeferred
		{		
			get 
			{
				return this.installDeferred;
			}
			
			set
			{
				this.installDeferred = value;
			}		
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
			// This relies on the downloader sitting at index 0, where the constructor put it, so
			// that only the installer remains.
			if(InstallDeferred)
				this.ProcessList.RemoveAt(0);
		}

		public override void PostTask()
		{
		}
	}
}
