/*
 * Queues only a PackageInstallerProcess and marks the session INSTALLATION. PreTask copies the
 * task's Request and Deferred lists into the session.
 */
using System.Collections;
using Rendavan.Engine.Process;

namespace Rendavan.Engine.Task
{
	/// <summary>
	/// The download and install active updates task from the active updates dialog. 
	/// 
	/// </summary>
	public class InstallActiveUpdatesTask : Rendavan.Engine.Task.Task
	{
		private readonly string NAME = "InstallActiveUpdatesTask";

		public InstallActiveUpdatesTask()
		{
			ProcessList = new ArrayList();
			this.Session.SessionState = Session.State.INSTALLATION;
			ProcessList.Add(new PackageInstallerProcess());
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
