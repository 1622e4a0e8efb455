/*
 * Implements the logger interface by discarding everything: every LogHead and Log call does
 * nothing, and IsLoggeable reports no level as loggable.
 */
using System;

namespace Telrevex.Util.Log
{
	/// <summary>
	/// Summary description for NullLogger.
	/// </summary>
	public class NullLogger : ILogger
	{	
			
		#region Methods

		public void LogHead(string loghead)
		{}

		public void Log ( Level level, string msg )
		{}

		public void Log ( Level level, string msg, Exception inner )
		{}

		public bool IsLoggeable( Level level )
		{
			return false;
		}
		#endregion
	}
}
