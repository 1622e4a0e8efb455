/*
 * Collects update requests over several runs of the same instance and publishes them together.
 * Each PreProcess call advances nIndex, and Start appends the current request to
 * aryUpdateResponse. Until nIndex equals the count given to the constructor, Start marks the
 * session CANDIDATE; on the matching run, MergeSessions sets the whole list as the response.
 */
using System.Collections;

using Rendavan.Util.Log;
using Rendavan.Beans;
using Rendavan.Sdk.Event;

using Rendavan.GenericPackageInstaller;

namespace Rendavan.Engine.Process
{
	/// <summary>
	/// Summary description for SessionStorageProcess.
	/// </summary>
	public class SessionStorageProcess : AbstractProcess
	{
        private const string PROCESS_NAME = "SessionStorageProcess";
		private ArrayList aryUpdateResponse = null;
  		private string GROUPPROCESSNAME = "HelpCenterGroup";

		/// <summary>
		/// Number of runs to collect before merging. For example, 3 means the requests from runs
		/// one and two are held and the third run merges all three.
		/// </summary>
		private int nSession = -1;
		private int nIndex = 0;

        public SessionStorageProcess(int nSes)
        {
            this.nSession = nSes;
            this.aryUpdateResponse = new ArrayList();
        }

        public override IEvent progress
		{
			get 
			{
				CommonProcessEvent evt = new CommonProcessEvent();
				evt.ProcessName = this.processName;
				evt.GroupProcessName =  this.GROUPPROCESSNAME;
				return evt;
			}
		}

		public override void PreProcess()
		{
				nIndex = nIndex + 1;
		}

		public override void PostProcess()
		{

		}

		public override void Start()
		{
			
			aryUpdateResponse.AddRange(this.session.UpdateRequest);
			if(this.nIndex != this.nSession)
			{		
				session.SessionState = Session.State.CANDIDATE;
			}
			else
			{		
				MergeSessions();
			}

		}

		public override void Cancel()
		{
		}

		public override string processName
		{
			get
			{
				return PROCESS_NAME;
			}
		}

		public override string GroupProcessName
		{
			get
			{
				return GROUPPROCESSNAME;
			}
		}


		/// <summary>
		/// Merge the session from the different session collectors
		/// </summary>
		public bool MergeSessions()
		{
			this.session.UpdateResponse = aryUpdateResponse;
			return true;
}
	}
}
