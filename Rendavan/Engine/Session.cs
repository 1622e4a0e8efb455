/*
 * Plain holder for one update session: its request, response and deferred-update lists, plus a
 * State value. The tasks set the state and copy their request and deferred lists into it before
 * the processes run.
 */
using System.Collections;

namespace Rendavan.Engine
{
	/// <summary>
	/// Holds the requests, responses and state of an update session.
	/// </summary>
	public class Session
	{
		
		public enum State {CANDIDATE, APPLICABILITY, INSTALLATION, VIEW_README, VIEW_LICENSE, DOWNLOADING};
		
		private IList updateRequest;
		private IList updateResponse;
		private State state;
		private IList deferredUpdates;

		public Session()
		{
		}
		public IList UpdateRequest
		{
			get 
			{
				return updateRequest;
			}
			set
			{
				updateRequest = value;
			}
		}
		
		public IList UpdateResponse
		{
			get 
			{
				return updateResponse;
			}
			
			set
			{
				updateResponse = value;
			}
		}
		
		public State SessionState
		{
			get
			{
				return state;
			}
			set
			{
				state = value;
			}
		}

		public System.Collections.IList DeferredUpdates
		{
			get 
			{
				return deferredUpdates;
			}
			set
			{
				deferredUpdates = value;
			}
		}
}
}
