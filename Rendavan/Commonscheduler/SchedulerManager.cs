/*
 * Turns the scheduler settings held by the environment manager into numeric, range-checked strings
 * and hands them to a SchedulerParser for the "System Update" task, together with the command line
 * of the update executable. Save copies the frequency, run-on day and run-at time into fields and
 * rebuilds the command line. It then runs Validate, which checks the mode, then either the day of
 * the month or the day of the week, then the hour, and passes every field to SetValues. SaveFirst
 * wraps Save: on any failure it switches the ability setting to "NO" and clears the stored Task
 * value. Building the command line can also write corrected search and notify modes back to the
 * environment manager.
 */
using System;
using Microsoft.Win32;
using Rendavan.Environment;
using Rendavan.Util.Log;
using Telrevex.Commonscheduler;

namespace Rendavan.Commonscheduler
{
	/// <summary>
	/// The SchedulerManager validates the scheduler values and sends them to the SchedulerParser class.
	/// </summary>
	public class SchedulerManager
	{
		
		/// <summary>
		/// Mode names are matched by their enum name and stored in mode as a numeric string, e.g.
		/// "MONTHLY" becomes "8".
		/// </summary>
		private enum modeValues
		{
			DISABLETASK = 0,
			WEEKLY = 4,
			MONTHLY = 8,
		}

		/// <summary>
		/// Day names map to 0 for Sunday through 6 for Saturday, and ConvertDayOfWeek stores that
		/// number as a string.
		/// </summary>
		private enum daysOfTheWeek
		{
			SUNDAY = 0,
			MONDAY = 1,
			TUESDAY = 2,
			WEDNESDAY = 3,
			THURSDAY = 4,
			FRIDAY = 5,
			SATURDAY = 6,
		}


		private RendavanLogger tl = RendavanLogger.Instance;
		private EnvironmentManager em = EnvironmentManager.Instance;

		private static SchedulerManager instance = null;

		/// <summary>
		/// Name given to every SchedulerParser created here, both in Save and in the SaveFirst
		/// fallback.
		/// </summary>
		private const string APPLICATION_NAME = "System Update";

		private const string EXECUTABLE="rendavan.exe";

		private const string SEARCH_PARAMETER="/CM -search ";

		private const string ACTION_PARAMETER=" -action ";

		private const string INCLUDE_REBOOT_PACKAGES="-includerebootpackages 1,3,4";

		private const int MIN_HOUR_VALUE=0;

		private const int MAX_HOUR_VALUE=23;

		private const int MIN_MINUTE_VALUE=0;

		private const int MAX_MINUTE_VALUE=60;

		private const int MIN_DAY_VALUE=1;

		/// <summary>
		/// Day-of-month checks accept 1 through 28 inclusive, so 29, 30 and 31 are rejected.
		/// </summary>
		private const int MAX_DAY_VALUE=28;

		private const int MIN_DAY_OF_WEEK_VALUE=0;

		private const int MAX_DAY_OF_WEEK_VALUE=6;



		/// <summary>
		/// Together with taskParameters this is the command the task runs;
		/// SchedulerPathAndParameters fills both, and Save empties task when the ability setting is
		/// "NO".
		/// </summary>
		private string task="";
		private string taskParameters="";

		private string mode="";
		private string dayOfTheMonth="";
		private string dayOfTheWeek="";
		private string hour="";
		private string minute="0";                         
		private string second="0"; 

		/// <summary>
		/// Nothing in this class reassigns this field or the pre, post, show, priority, run-time,
		/// run-as and schedulerPath fields below, so SetValues receives these defaults.
		/// </summary>
		private string numMinutes="1";
		private string wakeFromSuspendHibernate="0";
		
		private string pre="";
		private string preParameters="";
		private string preShow="1";

		private string post="";
		private string postParameters="";
		private string postShow="1";

		private string taskShow="1";

		private string cPUPriority="3";

		private string minDaysBetweenExecution="0";

		private string lastRunTimeHigh="0";
		private string lastRunTimeLow="0";

		private string nextRunTimeHigh="0";
		private string nextRunTimeLow="0";

		private string preRunAsUser="0";
		private string runAsUser="5";
		private string postRunAsUser="0";

        private string schedulerPath = "";
        private string schedulerAbility = "";

		private const string reloadScheduler="reloadsched.exe";
		private const string TASK ="Task";


        private SchedulerManager()
        {
            // Building the command line here means invalid search or notify modes in the
            // environment manager are reset as soon as the singleton first exists.
            SchedulerPathAndParameters();
        }

        private void SchedulerPathAndParameters()
        {
            String installDir = EnvironmentManager.InstallDirectory;
            // The install directory and executable name are joined directly, with no separator
            // added.
            task = installDir + EXECUTABLE;

            //The default value, in case something went wrong
            String search = "";
            String action = "";

            // The search mode is trimmed and upper-cased before matching, so " all " gives "A".
            // Any other value resets both the search and notify modes to RECOMMENDED and NOTIFY.
            if (em.SchedulerSearchMode.Trim().ToUpper().Equals("RECOMMENDED"))
                search = "R";

            else if (em.SchedulerSearchMode.Trim().ToUpper().Equals("CRITICAL"))
                search = "C";

            else if (em.SchedulerSearchMode.Trim().ToUpper().Equals("ALL"))
                search = "A";

            else
            {
                action = "LIST";
                search = "R";
                em.SchedulerSearchMode = "RECOMMENDED";
                em.SchedulerNotifyOptions = "NOTIFY";

            }

            // Notify options are matched by prefix and case. DOWNLOADANDINSTALL must be tested
            // before DOWNLOAD, because DOWNLOAD is also its prefix.
            if (em.SchedulerNotifyOptions.StartsWith("NOTIFY"))
                action = "LIST";

            else if (em.SchedulerNotifyOptions.StartsWith("DOWNLOADANDINSTALL"))
            {
                action = "INSTALL";
                if (em.SchedulerNotifyOptions.EndsWith("-INCLUDEREBOOT"))
                    action += " " + INCLUDE_REBOOT_PACKAGES;
            }
            else if (em.SchedulerNotifyOptions.StartsWith("DOWNLOAD"))
                action = "DOWNLOAD";

            else
            {
                action = "LIST";
                search = "R";
                em.SchedulerSearchMode = "RECOMMENDED";
                em.SchedulerNotifyOptions = "NOTIFY";
            }

            // For example, search mode "critical" with notify option
            // "DOWNLOADANDINSTALL-INCLUDEREBOOT" gives "/CM -search C -action INSTALL
            // -includerebootpackages 1,3,4 -scheduler".
            taskParameters = SEARCH_PARAMETER + search + ACTION_PARAMETER + action + " -scheduler";

        }

		/// <summary>
		/// Created on first access and reused afterwards, so later calls see the fields left by
		/// earlier Save calls.
		/// </summary>
		public static SchedulerManager Instance
		{
			get
			{
				if (instance == null)
					instance = new SchedulerManager();

				return instance;
			}
		}

		
		/// <summary>
		/// When the ability setting is "NO" in any case, mode becomes "0" whatever the frequency.
		/// Otherwise only WEEKLY and MONTHLY, in any case, are accepted and replaced by "4" or "8";
		/// anything else throws FormatException.
		/// </summary>
		private void ValidateMode()
		{
			int modeToAssign=0;

			if(em.SchedulerAbility.ToUpper(new System.Globalization.CultureInfo("en-US", false)).Equals("NO"))
			{
				modeToAssign=(int)modeValues.DISABLETASK;
				mode=modeToAssign.ToString();
			}
			else
			if (mode.ToUpper(new System.Globalization.CultureInfo("en-US", false)).Equals(modeValues.WEEKLY.ToString()))
			{
				modeToAssign=(int)modeValues.WEEKLY;
				mode=modeToAssign.ToString();
			}
			else if (mode.ToUpper(new System.Globalization.CultureInfo("en-US", false)).Equals(modeValues.MONTHLY.ToString()))
			{
				modeToAssign=(int)modeValues.MONTHLY;
				mode=modeToAssign.ToString();
			}				
			else
			{	
				tl.Severe("Scheduler Invalid Value! - ValidateMode");
				throw new FormatException("Scheduler Invalid Value! - "+mode+" is not a valid value");

			}
		}

		
		/// <summary>
		/// Replaces a day name with its number, e.g. "friday" becomes "5"; a value that matches no
		/// day name throws FormatException.
		/// </summary>
		private void ConvertDayOfWeek()
		{
			int intDayOfWeek=0;

			if (dayOfTheWeek.ToUpper(new System.Globalization.CultureInfo("en-US", false)).Equals(daysOfTheWeek.SUNDAY.ToString()))
			{
				intDayOfWeek=(int)daysOfTheWeek.SUNDAY;
				dayOfTheWeek=intDayOfWeek.ToString();
			}	
			else if (dayOfTheWeek.ToUpper(new System.Globalization.CultureInfo("en-US", false)).Equals(daysOfTheWeek.MONDAY.ToString()))
			{
				intDayOfWeek=(int)daysOfTheWeek.MONDAY;
				dayOfTheWeek=intDayOfWeek.ToString();
			}	
			else if (dayOfTheWeek.ToUpper(new System.Globalization.CultureInfo("en-US", false)).Equals(daysOfTheWeek.TUESDAY.ToString()))
			{
				intDayOfWeek=(int)daysOfTheWeek.TUESDAY;
				dayOfTheWeek=intDayOfWeek.ToString();
			}
			else if (dayOfTheWeek.ToUpper(new System.Globalization.CultureInfo("en-US", false)).Equals(daysOfTheWeek.WEDNESDAY.ToString()))
			{
				intDayOfWeek=(int)daysOfTheWeek.WEDNESDAY;
				dayOfTheWeek=intDayOfWeek.ToString();
			}	
			else if (dayOfTheWeek.ToUpper(new System.Globalization.CultureInfo("en-US", false)).Equals(daysOfTheWeek.THURSDAY.ToString()))
			{
				intDayOfWeek=(int)daysOfTheWeek.THURSDAY;
				dayOfTheWeek=intDayOfWeek.ToString();
			}	
			else if (dayOfTheWeek.ToUpper(new System.Globalization.CultureInfo("en-US", false)).Equals(daysOfTheWeek.FRIDAY.ToString()))
			{
				intDayOfWeek=(int)daysOfTheWeek.FRIDAY;
				dayOfTheWeek=intDayOfWeek.ToString();
			}	
			else if (dayOfTheWeek.ToUpper(new System.Globalization.CultureInfo("en-US", false)).Equals(daysOfTheWeek.SATURDAY.ToString()))
			{
				intDayOfWeek=(int)daysOfTheWeek.SATURDAY;
				dayOfTheWeek=intDayOfWeek.ToString();
			}	
			else
			{
				tl.Severe("Scheduler Invalid Value! - ConvertDayOfWeek");
                throw new FormatException("Scheduler Invalid Value! - " + dayOfTheWeek + " is not a valid value");

			}

		}		
		
		/// <summary>
		/// Returns true only if val parses as an integer within min..max inclusive. Parse failures,
		/// including null or empty input, return false instead of throwing.
		/// </summary>
		private bool ValidateRange(string val, int min, int max)
		{
			int v=0;

			try
			{
				v= int.Parse(val);

				if (v < min || v > max)
					return false;

			}
			catch(Exception)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Returns true when val parses as an integer, which Validate takes to mean the run-on
		/// value is a day of the month rather than a day name.
		/// </summary>
		private bool DetermineWeekOrMonth(string val)
		{
			int v=0;

			try
			{
				v= int.Parse(val);
			}
			catch(Exception)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Needs Save to have loaded the mode, day fields and hour first. Run-on "15" keeps day of
		/// month 15 and sets day of week to "0", while run-on "Monday" sets day of month to "0" and
		/// day of week to "1".
		/// </summary>
		private void Validate()
		{
						
			ValidateMode();

			if (DetermineWeekOrMonth(dayOfTheMonth))  //RunOn if is DayOfTheMonth
			{							
				if (!ValidateRange(dayOfTheMonth,MIN_DAY_VALUE, MAX_DAY_VALUE))
				{
					tl.Severe("Scheduler Invalid Value!");
					throw new FormatException("Scheduler Invalid Value! - " + dayOfTheMonth + " is not in the range of " + MIN_DAY_VALUE + " and " + MAX_DAY_VALUE);
				}

				dayOfTheWeek="0";	

			}
			else
			{   // RunOn is DayOfTheWeek			
				
				dayOfTheMonth="0";
				
				ConvertDayOfWeek();
				
				if (!ValidateRange(dayOfTheWeek, MIN_DAY_OF_WEEK_VALUE,MAX_DAY_OF_WEEK_VALUE))
				{
					tl.Severe("Scheduler Invalid Value!");
                    throw new FormatException("Scheduler Invalid Value! - " + dayOfTheWeek + " is not in the range of " + MIN_DAY_OF_WEEK_VALUE + " and " + MAX_DAY_OF_WEEK_VALUE);
				}
			}

			// Of the time parts only the hour is range-checked; minute and second go to SetValues
			// as they were split.
			if (!ValidateRange(hour, MIN_HOUR_VALUE, MAX_HOUR_VALUE))
			{
				tl.Severe("Scheduler Invalid Value!");
                throw new FormatException("Scheduler Invalid Value! - " + hour + " is not in the range of " + MIN_HOUR_VALUE + " and " + MAX_HOUR_VALUE);
			}
		}

        /// <summary>
        /// With SchedulerLock "HIDE" nothing is saved. Any exception from Save is caught here, and
        /// the scheduler is turned off instead of the error reaching the caller.
        /// </summary>
        public void SaveFirst()
        {
            // this is the silent mode. Just ignore all this stuff.
            if (em.SchedulerLock.Equals("HIDE"))
            {
                return;
            }

            try
            {
                Save();
            }
            catch(Exception)
            {
                // we will set to NO because there are bad values in the registry.
                em.SchedulerAbility = "NO";  // we will overwrite ability to "NO"
                tl.Info("The scheduler values in RENDAVAN's registry keys are invalid. The scheduler will be disabled");

                try
                {
                    Telrevex.Commonscheduler.SchedulerParser parser = new Telrevex.Commonscheduler.SchedulerParser(APPLICATION_NAME);
                    // Writing an empty Task value clears the command stored for this application;
                    // if this write fails, the failure is only logged.
                    parser.RegistryWrite(TASK, "");
                }
                catch (Exception)
                {
                    tl.Severe("WARNING - The scheduler was disabled but Common Scheduler still has the old values.");
                }
            }
        }

		
		/// <summary>
		/// Each call reloads the fields from the environment manager and overwrites the previous
		/// values. Any failure inside the try block is rethrown as SchedulerException, without the
		/// original exception.
		/// </summary>
		public void Save()
		{
            tl.Info("Scheduler Manager Starts...");

			tl.Info("Obtaining information from the Enviroment Manager...");

			mode=em.SchedulerFrecuency;
			dayOfTheMonth=em.SchedulerRunOn;
			dayOfTheWeek=em.SchedulerRunOn;
			
			// An HH:MM:SS layout is expected: "07:45:30" gives hour "07", minute "45" and second
			// "30". A shorter value that contains a colon makes Substring throw here, before the
			// try block. Without a colon the whole value becomes the hour, and minute and second
			// become "00".
			if(em.SchedulerRunAt.IndexOf(":")!=-1)
			{
				hour=em.SchedulerRunAt.Substring(0,2);
				minute=em.SchedulerRunAt.Substring(3,2);
				second=em.SchedulerRunAt.Substring(6,2);
			}
			else 
			{
				hour=em.SchedulerRunAt;
				minute="00";
				second="00";
			}

			schedulerAbility = em.SchedulerAbility;

			try
			{
                // This is an exact, case-sensitive match, so only "NO" empties the task;
                // ValidateMode compares the same setting after upper-casing it.
                if(schedulerAbility.Equals("NO"))
				    task="";
                else
                    SchedulerPathAndParameters();
			

				// Logger
				SchedulerParser.Logger=RendavanLogger.Instance.Logger;

                tl.Info("Validating Starts...");
				Validate();
                tl.Info("Validating Ends...");

				SchedulerParser sp = new SchedulerParser(APPLICATION_NAME);

                tl.Info("Sending Values to the SchedulerParser...");

                // The argument order must follow SetValues' parameter list, and every value is
                // passed as a string.
                sp.SetValues(mode, dayOfTheMonth, dayOfTheWeek, hour, minute, second, numMinutes, wakeFromSuspendHibernate, pre, preParameters, preShow, post,
                         postParameters, postShow, task, taskParameters, taskShow, cPUPriority, minDaysBetweenExecution, lastRunTimeHigh, lastRunTimeLow,
                         nextRunTimeHigh, nextRunTimeLow, preRunAsUser, runAsUser, postRunAsUser, schedulerAbility, schedulerPath);

                tl.Info("All values sent to SchedulerParser...");

                tl.Info("Scheduler Manager ends...");
			}
			catch(Exception)
			{
				throw new SchedulerException("Error saving Scheduler values!");
			}
		}
	}
}
