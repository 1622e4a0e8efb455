using System;

namespace Telrevex.Util.Log
{
	/// <summary>
	/// Writes log records of a level.
	/// </summary>
	public interface ILogger
	{
		void LogHead(string loghead);

		void Log ( Level level, string msg );

		void Log ( Level level, string msg, Exception inner );

		/// <summary>
		/// Lets callers skip building a message the logger would drop.
		/// </summary>
		bool IsLoggeable( Level level );
	}
}
