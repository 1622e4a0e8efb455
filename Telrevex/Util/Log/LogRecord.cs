using System;

namespace Telrevex.Util.Log
{
	/// <summary>
	/// Summary description for LogRecord.
	/// </summary>
	internal class LogRecord
	{
        #region Constructors

        /// <summary>
		/// Creates a new LogRecord depending of the given parameters.
		/// </summary>
		/// <param name="level">The level of log.</param>
		/// <param name="msg">The message that will be logged.</param>
		/// <param name="callerLevel">The calling level that will be appended to the log, like the name of the caller function.</param>
		/// <exception cref="ArgumentException">If the callerLevel is less thatn 0.</exception>
		public LogRecord ( Telrevex.Util.Log.Level level, string msg, int callerLevel )
		{
			if ( callerLevel < 0 )
				throw new ArgumentException ( "The caller level must be a positive integer number" );

			this.level = level;
			this.msg = msg;		
			// Offset from the TelrevexLogger.Log frame: given 0, the record names the frame that
			// called the logger, and each extra unit goes one frame further out.
			this.callerLevel = callerLevel + 1;
			setDateAndTime();
			findOriginator();
		}
		
		/// <summary>
		/// Creates a new LogRecord depending of the given parameters.
		/// </summary>
		/// <param name="level">The level of log.</param>
		/// <param name="msg">The message that will be logged.</param>
		/// <param name="ex">The exception that will be logged along with the message.</param>
		/// <param name="callerLevel">The calling level that will be appended to the log, like the name of the caller function.</param>
		/// <exception cref="ArgumentException">If the callerLevel is less thatn 0.</exception>
		public LogRecord ( Telrevex.Util.Log.Level level, string msg, Exception ex, int callerLevel ) : this ( level, msg, callerLevel)
		{                        						
			// Set after the chained constructor, which has already found the originator.
			this.ex = ex;
		}
		
		/// <summary>
		/// Creates a new LogRecord depending of the given parameters.
		/// </summary>
		/// <param name="level">The level of log.</param>
		/// <param name="msg">The message that will be logged.</param>		
		public LogRecord ( Telrevex.Util.Log.Level level, string msg ) : this ( level, msg, 0 )
		{
		}
		
		/// <summary>
		/// Creates a new LogRecord depending of the given parameters.
		/// </summary>
		/// <param name="level">The level of log.</param>
		/// <param name="msg">The message that will be logged.</param>
		/// <param name="ex">The exception that will be logged along with the message.</param>		
		public LogRecord ( Telrevex.Util.Log.Level level, string msg, Exception ex ) : this ( level, msg)
		{
			this.ex = ex;
		}
		#endregion

        #region Properties
        
		/// <summary>
		/// Gets the level of the given log.
		/// </summary>
		public Telrevex.Util.Log.Level RecordLevel
		{
			get
			{
				return level;
			}
		}

		/// <summary>
		/// Gets the Originator of the log.
		/// </summary>
		public string Originator
		{
			get
			{
				return originator;
			}
		}

		/// <summary>
		/// Gets the date when the log was written.
		/// </summary>
		public string Date
		{
			get
			{
				return date;
			}
		}

		/// <summary>
		/// Gets the hour when the log was written.
		/// </summary>
		public string Time
		{
			get
			{
				return time;
			}
		}

		/// <summary>
		/// Gets the message of the log.
		/// </summary>
		public string Message
		{
			get
			{
				return msg;
			}
		}

		/// <summary>
		/// Gets the inner exception of the log.
		/// </summary>
		public Exception RecordException
		{
			get
			{
				return ex;
			}
		}

		/// <summary>
		/// Gets the calling level of this log.
		/// </summary>
		public int CallerLevel
		{
			get
			{
				return callerLevel;
			}
		}

		#endregion

		#region Private methods
		
		/// <summary>
		/// Finds the name of the caller class and method of this log routine.
		/// It looks for the first class name that isn't this class name and
		/// sets the originator string with the name of this caller, plus ".", 
		/// plus the method name.
		/// </summary>
		private void findOriginator ()
		{
			// Taken during construction, so the record must be built while TelrevexLogger.Log is
			// on the stack.
			string stack = Environment.StackTrace;
			// Environment.StackTrace lists the innermost frame first, one frame per line.
			string[] lines = stack.Split ( '\n' );

			if (lines != null)
			{
				for (int index = 0; index < lines.Length; index++)
				{
					// The first TelrevexLogger.Log frame anchors the search; when none is found,
					// originator stays null.
					if (lines[index].IndexOf("Telrevex.Util.Log.TelrevexLogger.Log")>-1)
					{
						// When the offset runs past the end of the trace, the Log frame itself is
						// used.
						string str = (index + callerLevel)<lines.Length ?lines[index + callerLevel] : lines[index];
						int pos = str.IndexOf(")");                        
						originator = (pos > -1 && pos < str.Length) ?  str.Substring(0, pos + 1).Trim() : str.Trim(); 
                        originator = Telrevex.Util.StringUtilities.IncaseSensitiveReplace(originator, "Tmfd", "Tvur");
                        break;
					}
				}
			}
			else
				originator = "Unexpected error finding the originator.\r\n" + Environment.StackTrace;
		}
		
		/// <summary>
		/// Assings the current date and time to date and time variables.
		/// </summary>
		private void setDateAndTime ()
		{
			// Local time, not UTC.
			System.DateTime now = System.DateTime.Now;
			this.date = now.ToString("yyyy-MM-dd");
			this.time = now.ToString("HH:mm:ss");
		}
		#endregion

		#region Attributes

		private Telrevex.Util.Log.Level level;
		private string originator;
		private string time;
		private string date;
		private string msg;
		private Exception ex;
		private int callerLevel = 1;
        #endregion
	}
}
