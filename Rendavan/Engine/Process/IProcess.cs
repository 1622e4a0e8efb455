/*
 * Contract for a runnable, pausable and cancellable engine step that reports progress through an
 * IEvent and belongs to a Session.
 */
using Rendavan.Sdk.Event;

namespace Rendavan.Engine.Process
{
	public interface IProcess
	{
		IEvent progress
		{
			get;
		}
		string processName
		{
			get;
		}
		Session session
		{
			get;
			set;
		}
		string GroupProcessName
		{
			get;
		}
		void PreProcess();
		void PostProcess();
		void Start();
		void Cancel();
		bool Pause(bool bPause);
	}
}
