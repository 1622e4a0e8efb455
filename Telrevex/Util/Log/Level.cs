using System;

namespace Telrevex.Util.Log
{
	/// <summary>
	/// Levels of log, ordered from the most verbose to the most severe.
	/// The aliases share the value of their level.
	/// </summary>
	[Serializable]
	public enum Level
	{
		/// <summary>
		/// Values grow with severity, so a level compares numerically against a threshold.
		/// </summary>
		ALL = 0,
		Finest = 1,
		FINEST = Finest,
		TRACE = 2,
		Finer = 3,
		Fine = 4,
		Debug = 5,
		DEBUG = Debug,
		Info = 6,
		INFO = Info,
		INFORM = Info,
		INFORMATION = Info,
		IMPORTANT = 7,
		Warning = 8,
		WARNING = Warning,
		WARN = Warning,
		Severe = 9,
		SEVERE = Severe,
		ERROR = 10,
		CRITICAL = 11,
		FATAL = 12,
		SYSTEMERROR = 13
	}
}
