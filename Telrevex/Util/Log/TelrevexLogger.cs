using System;
using System.IO;
using System.Text;

namespace Telrevex.Util.Log
{
	/// <summary>
	/// Summary description for TelrevexLogger.
	/// </summary>
	public class TelrevexLogger : IDisposable, Telrevex.Util.Log.ILogger
	{
		#region Constructor

		/// <summary>
		/// Initializes the Logger with the path of the file where the logs are written.
		/// </summary>
		/// <param name="file">File Path of the log file.</param>
		public TelrevexLogger ( string file )
		{
			// A null path raises NullReferenceException, not ArgumentNullException, so callers
			// catching by type must expect that.
			if ( file == null )
				throw new NullReferenceException ( "The log file name is null" );

			this.file = file;
			
			// First I'll check if the file can be opened.
			try
			{				
				// We close again the stream, we want to reopen in the method openFile().
				FileStream tempStream = new FileStream ( file, FileMode.Create );
				// FileMode.Create creates the file or truncates an existing one, so the later
				// FileMode.Open finds it present and empty.
				tempStream.Close();
			}
			catch ( Exception ex )
			{
				logFileError ( "The log file could not be opened", ex );
			}
			
			// FileMode.Open fails when the file does not exist, which the Create step above
			// prevents. Failures here or above only set fileError, so construction never throws on
			// I/O errors and later writes are dropped.
			openFile();
		}

		#endregion

		#region Destructor

		~TelrevexLogger()
		{
			// From the finalizer only the flag is set; writer and fileStream are left alone
			// because they may already have been finalized.
			Dispose(false);
		}

		protected virtual void Dispose( bool isDisposing )
		{
			// Makes repeated Dispose calls harmless.
			if(alreadyDisposed)
				return;
			if(isDisposing)
			{
				try
				{
					if (writer != null)
						writer.Close ();
					if (fileStream != null)
						fileStream.Close ();
				}
				catch (System.Exception e)
				{
					logFileError("Error closing the log file streams", e);
				}
			}			
			alreadyDisposed = true;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the minimum level that is logged.
		/// </summary>
		public Level CurrentLevel
		{
			get
			{
				return currentLevel;
			}
			set
			{
				currentLevel = value;
			}
		}

		#endregion
        
		#region Methods

		/// <summary>
		/// Writes the given log with the specified level.
		/// </summary>
		/// <param name="level">The level of log. This parameter will indicate if the message is actually going to log, depending on the <code>CurrentLevel</code> property.</param>
		/// <param name="msg">The message that will be logged.</param>
		/// <exception cref="NullReferenceException">If the msg is null.</exception>
		public void Log(Level level, string msg) 
		{
			if ( msg == null )
				throw new NullReferenceException ( "The message must not be null" );

			// Levels are compared by their enum order; with the default Info, anything ranked
			// below Info is dropped without being formatted.
			if ( level >= this.currentLevel )
				log ( new LogRecord ( level, msg ) );
		}

	    public void LogHead(string loghead)
	    {
	        // Bypasses level filtering and record formatting. For loghead "Start" the text is
	        // "[Start]", a tab, the local time and "\n", followed by the terminator WriteLine
	        // adds.
	        string msg = "["+loghead +"]\t"+System.DateTime.Now.ToLocalTime().ToString()+"\n";	    
            writeToFile(msg);
	    }
		/// <summary>
		/// Writes the given log with the specified level.
		/// </summary>
		/// <param name="level">The level of log. This parameter will indicate if the message is actually going to be logged, depending on the <code>CurrentLevel</code> property.</param>
		/// <param name="msg">The message that will be logged.</param>
		/// <param name="innerEx">The inner exception that will be logged along with the message.</param>
		/// <exception cref="NullReferenceException">If the msg is null.</exception>
		/// <exception cref="NullReferenceException">If inner is null.</exception>
		public void Log(Level level, string msg, Exception innerEx) 
		{
			if ( msg == null )
				throw new NullReferenceException ( "The message must not be null" );

			// Both null checks run before the level test, so a null argument throws even when the
			// level would be filtered out.
			if ( innerEx == null )
				throw new NullReferenceException ( "inner exception must not be null" );

			if ( level >= this.currentLevel )								
				log ( new LogRecord ( level, msg, innerEx ) );
		}

		/// <summary>
		/// Returns true if the given level is loggeable, false otherwise.
		/// </summary>
		/// <param name="level">The log level.</param>
		/// <returns>If the given level is loggeable.</returns>
		public bool IsLoggeable(Level level) 
		{
			// Same test as the Log overloads, letting callers skip building costly messages.
			return level >= this.currentLevel;			
		}

		/// <summary>
		/// Closes the writer and file streams.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(true);
		}

		/// <summary>
		/// Writes the given log with the specified level.
		/// </summary>
		/// <param name="level">The level of log. This parameter will indicate if the message is actually going to log, depending on the <code>CurrentLevel</code> property.</param>
		/// <param name="msg">The message that will be logged.</param>
		/// <param name="callerLevel">The calling level that will be appended to the log, like the name of the caller function.</param>
		public void Log ( Level level, string msg, int callerLevel )
		{
			if ( msg == null )
				throw new NullReferenceException ( "The message must not be null" );
			
			if ( level >= this.currentLevel )
			{
				LogRecord record = new LogRecord ( level, msg, callerLevel );
				log(record);
			}			
		}

		/// <summary>
		/// Writes the given log with the specified level.
		/// </summary>
		/// <param name="level">The level of log. This parameter will indicate if the message is actually going to be logged, depending on the <code>CurrentLevel</code> property.</param>
		/// <param name="msg">The message that will be logged.</param>
		/// <param name="innerEx">The inner exception that will be logged along with the message.</param>
		/// <param name="callerLevel">The calling level that will be appended to the log, like the name of the caller function.</param>
		/// <exception cref="NullReferenceException">If the msg is null.</exception>
		/// <exception cref="NullReferenceException">If inner is null.</exception>
		public void Log ( Level level, string msg, Exception innerEx, int callerLevel )
		{
			if ( msg == null )
				throw new NullReferenceException ( "The message must not be null" );

			if ( innerEx == null )
				throw new NullReferenceException ( "inner exception must not be null" );

			if ( level >= this.currentLevel )
			{
				LogRecord record = new LogRecord ( level, msg, innerEx, callerLevel );
				log(record);
			}			
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Returns a string representing the given log record
		/// with all the fields set.
		/// </summary>
		/// <param name="record">The record to extract the data from.</param>
		/// <returns>A string with the formated data from the given log record.</returns>
		private string toStringRecord ( LogRecord record )
		{
			StringBuilder builder = new StringBuilder ();

			// Layout: level, tab, date " , " time; then tab-indented originator and message lines,
			// each ending in "\r\n".
			builder.Append ( record.RecordLevel.ToString() + "\t" + record.Date + " , " + record.Time + "\r\n" );
			builder.Append ( "\t" + record.Originator + "\r\n" );
			builder.Append ( "\tMessage: " + record.Message + "\r\n");

			// The exception block is added only when the record carries an exception.
			if ( record.RecordException != null )
			{
				builder.Append ( "\tException:\r\n" );
				builder.Append ( "\t\tMessage: " + record.RecordException.Message + "\r\n" );
				builder.Append ( "\t\tType: " + record.RecordException.GetType().ToString() + "\r\n" );
				builder.Append ( "\t\t" + record.RecordException.StackTrace + "\r\n" );
			}

            // The whole formatted text, exception details included, goes through a
            // case-insensitive replacement of oldLogString by newLogString.
            return StringUtilities.IncaseSensitiveReplace( builder.ToString(), oldLogString,newLogString);
			
		}

		/// <summary>
		/// Writes the given record to log file.
		/// </summary>
		/// <param name="record">The record to be written.</param>
		private void writeToFile ( string record )
		{
			// If an error ocurred opening or writing to the log file, we can
			// not write to it anymore since that could lead us to a stack overflow.
			if ( !fileError )
			{
				try
				{
					if (writer != null)
					{
						writer.WriteLine(record);
						// Flushing after each record keeps the file current if the process ends
						// abruptly.
						writer.Flush();
					}
				}
				catch ( System.Exception e )
				{
					// Once fileError is set, every later write is skipped for the life of this
					// instance.
					logFileError ( "There was an error writing to the log file", e );
				}
			}
		}

		/// <summary>
		/// Builds a record from the given message and inner exception and
		/// sets the fileError variable to true.
		/// </summary>
		/// <param name="msg">The error that describes the log error.</param>
		/// <param name="ex">The exception that caused it.</param>
		private void logFileError ( string msg, Exception ex )
		{
			// Never throws; its only lasting effect is setting fileError.
			LogRecord record = new LogRecord ( Telrevex.Util.Log.Level.Severe, msg, ex );
			fileError = true;
		}

		/// <summary>
		/// Writes the given log to outPutStream.
		/// </summary>
		/// <param name="record">The record that will be written.</param>
		private void log ( LogRecord record )
		{            
			// Formatting happens outside the lock, so only the file write is serialised.
			string toWriteString = toStringRecord ( record );
            
			// strLock is static, so writes from all TelrevexLogger instances share one lock.
			lock(strLock)
            {
                writeToFile(toWriteString);
            }
		}

		/// <summary>
		/// Tries to open the file and asigns it to outputStream variables.
		/// </summary>
		private void openFile( )
		{
			try
			{
				
				// FileShare.Read lets other processes read the log while this instance writes;
				// Encoding.Default is the system's default code page.
				fileStream = System.IO.File.Open(  file, FileMode.Open, FileAccess.Write, FileShare.Read );
                writer = new System.IO.StreamWriter(fileStream, System.Text.Encoding.Default);
			}
			catch (Exception e)
			{
				logFileError ( "The log file could not be opened", e );
			}
		}

		#endregion

		#region Attributes

		private string file;
		private System.IO.FileStream fileStream = null;
		System.IO.StreamWriter writer = null;	

		private bool fileError = false;
		
		/// <summary>
		/// Threshold used until CurrentLevel is set.
		/// </summary>
		private Level currentLevel = Level.Info;

	    readonly string oldLogString = "Tmfd";
	    readonly string newLogString = "Tvur";

        private static string strLock = "";
		#endregion 

		private bool alreadyDisposed = false;
	
	}

}
