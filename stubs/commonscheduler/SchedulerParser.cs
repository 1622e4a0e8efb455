// Stands in for the "Common Scheduler" component (Telrevex.Commonscheduler.SchedulerParser), an outside
// scheduling service whose parser stores each application's task in the registry, where the scheduler
// service reads it. This stand-in keeps the same values under
// HKEY_LOCAL_MACHINE\SOFTWARE\Evritra\Common Scheduler\<application> (or under the key given as path),
// one REG_SZ value per task field, so that a later read finds the stored task.
using System;
using Microsoft.Win32;

using Telrevex.Util.Log;

namespace Telrevex.Commonscheduler
{
	/// <summary>
	/// Stores the scheduled task of an application for the Common Scheduler.
	/// </summary>
	public class SchedulerParser
	{
		/// <summary>
		/// Key under HKEY_LOCAL_MACHINE holding one subkey per scheduled application
		/// </summary>
		public const string SCHEDULER_KEY = @"SOFTWARE\Evritra\Common Scheduler";

		private static ILogger logger = new NullLogger();
		public static ILogger Logger
		{
			get { return logger; }
			set { logger = value; }
		}

		private string application;
		private string keyPath;

		/// <summary>
		/// Creates a parser for the task of the given application
		/// </summary>
		public SchedulerParser(string application)
		{
			if (application == null || application.Trim() == "")
				throw new SchedulerException("The application name is empty");
			this.application = application;
			this.keyPath = SCHEDULER_KEY + "\\" + application;
		}

		/// <summary>
		/// Writes one value of the task of the application
		/// </summary>
		public void RegistryWrite(string name, string value)
		{
			try
			{
				RegistryKey key = Registry.LocalMachine.CreateSubKey(keyPath);
				key.SetValue(name, value == null ? "" : value);
				key.Close();
				logger.Log(Level.INFO, "Common Scheduler: " + application + " " + name + "=" + value);
			}
			catch (Exception e)
			{
				logger.Log(Level.SEVERE, "Common Scheduler: could not write " + name + " of " + application, e);
				throw new SchedulerException("Could not write the scheduler value " + name + ": " + e.Message);
			}
		}

		/// <summary>
		/// Stores every value of the task of the application
		/// </summary>
		public void SetValues(string mode, string dayOfMonth, string dayOfWeek, string hour, string minute, string second,
			string numMinutes, string wake, string pre, string preParams, string preShow, string post, string postParams,
			string postShow, string task, string taskParams, string taskShow, string cpuPriority, string minDays,
			string lastRunHi, string lastRunLo, string nextRunHi, string nextRunLo, string preRunAsUser, string runAsUser,
			string postRunAsUser, string ability, string path)
		{
			if (path != null && path.Trim() != "")
				keyPath = path.Trim().TrimEnd('\\') + "\\" + application;

			string[] names = {"Mode", "DayOfMonth", "DayOfWeek", "Hour", "Minute", "Second", "NumMinutes", "WakeFromSuspendHibernate",
				"Pre", "PreParameters", "PreShow", "Post", "PostParameters", "PostShow", "Task", "TaskParameters", "TaskShow",
				"CPUPriority", "MinDaysBetweenExecution", "LastRunTimeHigh", "LastRunTimeLow", "NextRunTimeHigh", "NextRunTimeLow",
				"PreRunAsUser", "RunAsUser", "PostRunAsUser", "SchedulerAbility"};
			string[] values = {mode, dayOfMonth, dayOfWeek, hour, minute, second, numMinutes, wake,
				pre, preParams, preShow, post, postParams, postShow, task, taskParams, taskShow,
				cpuPriority, minDays, lastRunHi, lastRunLo, nextRunHi, nextRunLo,
				preRunAsUser, runAsUser, postRunAsUser, ability};

			for (int i = 0; i < names.Length; i++)
				RegistryWrite(names[i], values[i]);
		}
	}
}
