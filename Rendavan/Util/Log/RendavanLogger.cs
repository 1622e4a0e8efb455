using System;
using System.IO;
using Telrevex.Util.Log;

namespace Rendavan.Util.Log
{
	/// <summary>
	/// The application's logger: one TelrevexLogger on the file named by LogName,
	/// at the level named by LogLevel. Both are applied when the next record is written.
	/// </summary>
	public class RendavanLogger
	{
		#region Static

		private static RendavanLogger instance = null;
		/// <summary>
		/// One lock guards both the instance and the open logger, so Close never runs in the middle
		/// of Logger.
		/// </summary>
		private static readonly object sync = new object();

		/// <summary>
		/// Name of the log file, without extension.
		/// </summary>
		public static string LogName = "rendavan";

		/// <summary>
		/// Name of the minimum level written.
		/// </summary>
		public static string LogLevel = "SEVERE";

		public static RendavanLogger Instance
		{
			get
			{
				lock (sync)
				{
					if (instance == null)
						instance = new RendavanLogger();
					return instance;
				}
			}
		}

		#endregion

		#region Fields

		private const int CALLER_LEVEL = 2;
		private TelrevexLogger logger = null;
		private string appliedName = null;
		private string appliedLevel = null;

		#endregion

		#region Properties

		/// <summary>
		/// The logger that writes the records; it is opened on first use.
		/// </summary>
		public ILogger Logger
		{
			get
			{
				lock (sync)
				{
					// A changed LogName closes the current file, and the block below opens the new
					// one. The raw name is compared, so a change only in spaces also reopens the
					// file.
					if (logger != null && LogName != appliedName)
						Close();
					if (logger == null)
					{
						appliedName = LogName;
						// Example: "rendavan" opens rendavan.log in the temp folder. "trace.txt"
						// keeps its own extension.
						string name = (LogName == null || LogName.Trim().Length == 0) ? "rendavan" : LogName.Trim();
						if (Path.GetExtension(name).Length == 0)
							name += ".log";
						logger = new TelrevexLogger(Path.Combine(Path.GetTempPath(), name));
						// This is reset so that a freshly opened logger always gets its level set
						// below.
						appliedLevel = null;
					}
					if (LogLevel != appliedLevel)
					{
						appliedLevel = LogLevel;
						logger.CurrentLevel = ParseLevel(LogLevel);
					}
					return logger;
				}
			}
		}

		#endregion

		#region Methods

		private static Level ParseLevel(string level)
		{
			try
			{
				// Matching is case-insensitive. A null or unknown name falls back to Severe,
				// because both the Trim and the parse failures are caught.
				return (Level)Enum.Parse(typeof(Level), level.Trim(), true);
			}
			catch
			{
				return Level.Severe;
			}
		}

		private void Write(Level level, string msg, Exception ex)
		{
			TelrevexLogger target = (TelrevexLogger)Logger;
			// the record names the caller of Info, Severe, ...: two frames above the logger
			if (ex == null)
				target.Log(level, msg == null ? "" : msg, CALLER_LEVEL);
			else
				target.Log(level, msg == null ? "" : msg, ex, CALLER_LEVEL);
		}

		public void Info(string msg) { Write(Level.Info, msg, null); }
		public void Info(string msg, Exception ex) { Write(Level.Info, msg, ex); }
		public void Severe(string msg) { Write(Level.Severe, msg, null); }
		public void Severe(string msg, Exception ex) { Write(Level.Severe, msg, ex); }
		public void Warning(string msg) { Write(Level.Warning, msg, null); }
		public void Warning(string msg, Exception ex) { Write(Level.Warning, msg, ex); }
		public void Fine(string msg) { Write(Level.Fine, msg, null); }
		public void Fine(string msg, Exception ex) { Write(Level.Fine, msg, ex); }
		public void Finer(string msg) { Write(Level.Finer, msg, null); }
		public void Finer(string msg, Exception ex) { Write(Level.Finer, msg, ex); }
		public void Finest(string msg) { Write(Level.Finest, msg, null); }

		/// <summary>
		/// Closes the log file; the next record opens it again.
		/// </summary>
		public void Close()
		{
			lock (sync)
			{
				if (logger != null)
					logger.Dispose();
				// After this the next Logger call opens the file again.
				logger = null;
			}
		}

		#endregion
	}
}
