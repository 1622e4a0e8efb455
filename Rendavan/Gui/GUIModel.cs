/*
 * Keeps the state that the GUI screens share: the current screen name, message holders, several
 * arrays of Update objects and an installation summary. It also mirrors display and scheduler
 * settings from the EnvironmentManager singleton. The constructor reads those settings once, and
 * most getters return cached values, while SchedulerInfo is built lazily and normalized on first
 * read. Several setters write back to EnvironmentManager, and the SchedulerInfo setter also asks
 * the scheduler manager to save. PromptMTM only reflects the last read of
 * SessionDisplayUserInformation, so read that property first.
 */
using System;

using Rendavan.Util.Log;
using Rendavan.Beans;
using Rendavan.Environment;
using Rendavan.Gui.Util;
using Rendavan.Gui.FlowScreens;

namespace Rendavan.Gui {
	
	public class GUIModel {

		private RendavanLogger logger = RendavanLogger.Instance;

		private SystemProperties sysproperties;
		private Rendavan.Gui.Util.Tools.SchedulerLockOption schedulerlock;
		private SchedulerInfo schedulerinfo;
		private ResultsInfo results;
		private Messages messages;
		private RichMessage richmessage;

		private Update[] picklistupdates;
		private Update[] deferredupdates;
		private Update[] updatestoinstall;
		private Update[] updatestodefer;
		private Update[] historyupdates;
		private Update[] hiddenupdates;

		/// <summary>
		/// Each flag comes in a pair: the plain field holds the configured value read at
		/// construction, and the session field starts as its copy and can be switched off for the
		/// rest of this run.
		/// </summary>
		private bool sessiondisplaylicenseonsettings;
		private bool displaylicenseonsettings;
		private bool sessiondisplaylicenseonpicklist;
		private bool displaylicenseonpicklist;

		private string currentscreen;

		private bool sessiondisplayuserinformation;
		private bool displayuserinformation;

		private bool promptMTM = false;
		private string logicaldisk = String.Empty;
		private int hiddencount = 0;

		public GUIModel(string screen)
		{
			logger.Fine("Creating GUI Model");

			currentscreen = screen;

			displayuserinformation = Tools.ParseTrueFalse(EnvironmentManager.Instance.DisplayInformationScreen);
			sessiondisplayuserinformation = this.displayuserinformation;

			displaylicenseonsettings = Tools.ParseTrueFalse(EnvironmentManager.Instance.DisplayLicenseNoticeSU);
			sessiondisplaylicenseonsettings = displaylicenseonsettings;
			displaylicenseonpicklist = Tools.ParseTrueFalse(EnvironmentManager.Instance.DisplayLicenseNotice);
			sessiondisplaylicenseonpicklist = displaylicenseonpicklist;

			// Read once here; SchedulerLock returns this cached value and never rereads the
			// environment.
			this.schedulerlock = this.RegistrySchedulerLock;

			messages = new Messages();
			richmessage = new RichMessage();
		}

		/// <summary>
		/// Enum.Parse is called case-sensitively, so a lower-case name fails to match; any parse
		/// failure, including an empty or unknown name, falls back to SHOW and is logged at fine
		/// level.
		/// </summary>
		private Tools.SchedulerLockOption RegistrySchedulerLock
		{
			get
			{
				Tools.SchedulerLockOption result;
				string regkeyvalue = EnvironmentManager.Instance.SchedulerLock;
				try
				{
					result = (Tools.SchedulerLockOption)Enum.Parse(typeof(Tools.SchedulerLockOption), regkeyvalue, false);
				}
				catch (Exception e)
				{
					logger.Fine("Error parsing SchedulerLock, will use default (SHOW)", e);
					result = Tools.SchedulerLockOption.SHOW;
				}
				return result;
			}
		}

		public string CurrentScreen
		{
			set { this.currentscreen = value; }
			get { return this.currentscreen;  }
		}

		public Messages Messages  { get { return this.messages; }}
		public RichMessage Richmessage  { get { return this.richmessage; }}

		/// <summary>
		/// Assigning any value, true or false, writes NO to the environment and hides the
		/// information screen for the rest of the session.
		/// </summary>
		public bool DisplayUserInformation
		{
			set 
			{ 
				EnvironmentManager.Instance.DisplayInformationScreen = "NO"; 
				sessiondisplayuserinformation = false;
			}
		}

		public bool SessionDisplayUserInformation
		{
			// A blank or whitespace-only MTM forces the screen to show and sets promptMTM,
			// whatever the session flag says; otherwise the session flag decides and promptMTM is
			// cleared.
			get
			{
				if (EnvironmentManager.Instance.MTM.Trim() == string.Empty)
				{
					this.promptMTM = true;
					return true;
				}
				else
				{
					this.promptMTM = false;
					return sessiondisplayuserinformation;
				}
			}
			set 
			{
				sessiondisplayuserinformation = value;
			}
		}

		public SystemProperties SystemProperties
		{ 
			set { sysproperties = value; }
			get { return sysproperties; }
		}

		public Tools.SchedulerLockOption SchedulerLock
		{
			get {return schedulerlock;}
		}

		public bool SessionDisplayLicenseOnSettings
		{
			get { return sessiondisplaylicenseonsettings; }
			// Any assignment clears the session flag, whatever value is assigned.
			set { sessiondisplaylicenseonsettings = false; }
		}

		public bool DisplayLicenseOnSettings
		{
			// Any assignment clears both the configured and session flags and persists NO, so the
			// constructor reads false in later runs.
			set { displaylicenseonsettings = false;
				sessiondisplaylicenseonsettings = false;
				EnvironmentManager.Instance.DisplayLicenseNoticeSU = "NO"; }
			get { return displaylicenseonsettings; }
		}


		public SchedulerInfo SchedulerInfo 
		{
			get 
			{
				if (schedulerinfo == null)
				{
					EnvironmentManager environment = EnvironmentManager.Instance;
					schedulerinfo = new SchedulerInfo();
					schedulerinfo.EnabledKey = environment.SchedulerAbility;
					// Search mode must be RECOMMENDED or CRITICAL and the notify option one of the
					// three listed, otherwise both reset to RECOMMENDED and NOTIFY. RECOMMENDED
					// also forces NOTIFY, so RECOMMENDED with DOWNLOADANDINSTALL becomes NOTIFY,
					// while CRITICAL with DOWNLOADANDINSTALL is kept. Corrections go to the
					// environment before being copied into the bean.
					if (((environment.SchedulerSearchMode != "RECOMMENDED") && (environment.SchedulerSearchMode != "CRITICAL")) || 
						((environment.SchedulerNotifyOptions != "DOWNLOADANDINSTALL -INCLUDEREBOOT")
						 && (environment.SchedulerNotifyOptions != "DOWNLOADANDINSTALL")
						 && (environment.SchedulerNotifyOptions != "NOTIFY")) )
					{
						environment.SchedulerSearchMode = "RECOMMENDED";
						environment.SchedulerNotifyOptions = "NOTIFY";
					}
					else if ((environment.SchedulerSearchMode == "RECOMMENDED") && (environment.SchedulerNotifyOptions != "NOTIFY"))
						environment.SchedulerNotifyOptions = "NOTIFY";

					schedulerinfo.TypeOfUpdatesKey = environment.SchedulerSearchMode;
					schedulerinfo.FrequencyKey = environment.SchedulerFrecuency;
					schedulerinfo.RunOnKey = environment.SchedulerRunOn;
					schedulerinfo.RunAtKey = environment.SchedulerRunAt;
					schedulerinfo.NotifyOptionsKey = environment.SchedulerNotifyOptions;
					schedulerinfo.Validate();

				}
				return schedulerinfo; 
			}
			set 
			{ 
				// The cache is replaced and every key is copied to the environment before Save, so
				// a failed save, which is only logged as severe, still leaves the new values in
				// memory and in the environment.
				schedulerinfo = value; 
				EnvironmentManager environment = EnvironmentManager.Instance;
				environment.SchedulerAbility = value.EnabledKey;
				environment.SchedulerSearchMode = value.TypeOfUpdatesKey;
				environment.SchedulerFrecuency = value.FrequencyKey;
				environment.SchedulerRunOn = value.RunOnKey;
				environment.SchedulerRunAt = value.RunAtKey;
				environment.SchedulerNotifyOptions = value.NotifyOptionsKey;
				try
				{
					Rendavan.Commonscheduler.SchedulerManager.Instance.Save();
				}
				catch (Telrevex.Commonscheduler.SchedulerException se)
				{
					logger.Severe("Scheduler was unable to save the schedule settings properly.", se);
				}
			}
		}

		public bool SessionDisplayLicenseOnPickList
		{
			get { return sessiondisplaylicenseonpicklist; }
			set {sessiondisplaylicenseonpicklist = false; }
		}

		public bool DisplayLicenseOnPickList
		{
			set { 
				// Unlike the settings counterpart, the configured flag is left alone, so the
				// getter keeps returning the value read at construction for this run.
				EnvironmentManager.Instance.DisplayLicenseNotice = "NO"; 
				sessiondisplaylicenseonpicklist = false;
			}
			get { return displaylicenseonpicklist; }
		}

		public Update[] PickListUpdates	
		{
			set { this.picklistupdates = value; }
			get { return this.picklistupdates; }
		}

		public string LogicalDisk
		{
			get
			{
				// An empty string marks the value as not yet computed; the first read takes the
				// first two characters of the install directory, so "C:\Apps" gives "C:", and
				// caches them.
				if (logicaldisk.Equals(string.Empty))
					logicaldisk = EnvironmentManager.InstallDirectory.Substring(0,2);
				return logicaldisk;

			}
		}

		public Update[] DeferredUpdates
		{
			set { this.deferredupdates = value; }
			get 
			{ 
				// Every read makes sure each update has a detector, creating one when missing, and
				// reloads its severity override, so callers see current overrides.
				foreach (Update u in deferredupdates)
				{
					if (u.Detector == null)
						u.Detector = new UpdateDetector(u);
					u.Detector.LoadSeverityOverride();
				}
				return this.deferredupdates; 
			}
		}

		public Update[] HistoryUpdates
		{
			set { this.historyupdates = value; }
			get { return historyupdates; }
		}

		public Update[] HiddenUpdates
		{
			set { hiddenupdates = value; }
			get 
			{
				// Same per-update detector setup as DeferredUpdates, repeated on every read.
				foreach (Update u in hiddenupdates)
				{
					if (u.Detector == null)
						u.Detector = new UpdateDetector(u);
					u.Detector.LoadSeverityOverride();
				}
				return hiddenupdates; 
			}
		}

		public Update[] UpdatesToInstall
		{
			set { updatestoinstall = value; }
			get { return updatestoinstall; }
		}

		public Update[] UpdatesToDefer
		{
			set { updatestodefer = value; }
			get { return updatestodefer; }
		}


		public ResultsInfo InstallationSummary
		{
			set { results = value; }
			get { return results; }
		}

		public int HiddenUpdatesCount
		{
			// Stored as given; it is not derived from the length of HiddenUpdates.
			set { hiddencount = value; }
			get { return hiddencount; }
		}

		public bool PromptMTM
		{
			// Set only as a side effect of the SessionDisplayUserInformation getter; it stays
			// false until that getter has run.
			get {return this.promptMTM; }
		}


	}
}
