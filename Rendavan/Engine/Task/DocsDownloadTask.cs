/*
 * Runs a single FileDownloaderProcess with the given CRC flag. The write-only Readme property
 * selects the VIEW_README or VIEW_LICENSE session state, and nothing is done before or after the
 * run.
 */
using System.Collections;
using Rendavan.Engine.Process;

namespace Rendavan.Engine.Task
{
	/// <summary>
	/// The download and install readme/license files task from the update details document. 
	/// 
	/// </summary>
	public class DocsDownloadTask : Rendavan.Engine.Task.Task
	{
		private const string NAME = "DocsDownloadTask";

		public DocsDownloadTask(bool checkCRC)
		{
			ProcessList = new ArrayList();
			ProcessList.Add(new FileDownloaderProcess(checkCRC));
		}

		public bool Readme
		{
			set
			{
				if (value)
					this.Session.SessionState = Session.State.VIEW_README;
				else
					this.Session.SessionState = Session.State.VIEW_LICENSE;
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
		}

		public override void PostTask()
		{
		}

	}
}
