// Stands in for Telrevex.Commonscheduler.SchedulerException of the "Common Scheduler" component
// (see SchedulerParser.cs in this folder).
using System;

namespace Telrevex.Commonscheduler
{
	/// <summary>
	/// Raised when a scheduled task can not be stored.
	/// </summary>
	public class SchedulerException : Exception
	{
		public SchedulerException(string message) : base(message)
		{
		}
	}
}
