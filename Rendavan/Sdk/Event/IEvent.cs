/*
 * Progress record that carries an integer progress value and the names of a process and its group.
 */
using System;

namespace Rendavan.Sdk.Event
{
	public interface IEvent
	{
		int Progress
		{
			get;
			set;
		}
		string ProcessName
		{
			get;
			set;
		}
		string GroupProcessName
		{
			get;
			set;
		}
	}
}
