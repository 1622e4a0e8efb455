/*
 * Carries a schedule setting in two forms: string keys such as "WEEKLY" or "MONDAY", and the int
 * and bool fields behind the typed properties. Key setters only store text, and Validate turns the
 * stored keys into field values, falling back to defaults where parsing or range checks fail. Key
 * getters go the other way, rebuilding each key from the current field and overwriting the stored
 * text, so keys that were set should be validated before any key getter is read.
 */
using System;
using Telrevex.Util;
using Rendavan.Util.Log;
namespace Rendavan.Gui.Util
{
	public class SchedulerInfo
	{
		/// <summary>
		/// The int fields hold these enums' ordinal values, e.g. frequency 1 means MONTHLY and, in
		/// weekly mode, runon 1 means MONDAY.
		/// </summary>
		private enum DaysOfWeek { SUNDAY = 0, MONDAY, TUESDAY, WEDNESDAY, THURSDAY, FRIDAY, SATURDAY };
		private enum EnabledEnum { YES = 0, NO };
		public enum UpdateTypeEnum { CRITICAL = 0, RECOMMENDED, ALL };
		private enum FrequencyEnum { WEEKLY = 0, MONTHLY };
		private enum NotifyOptionsEnum { DOWNLOADANDINSTALL = 0, NOTIFY, DOWNLOAD };

		private string enabledkey;
		private string typeofupdateskey;
		private string frequencykey;
		private string runonkey;
		private string runatkey;
		private string notificationkey;
		private bool includeRebootPack = false;

		private bool enabled;
		private int typeofupdates;
		private int frequency;
		private int runon;
		private string runat;
		private int notification;

		private RendavanLogger logger = RendavanLogger.Instance;

		public SchedulerInfo()
		{
		}

		public string EnabledKey
		{
			get
			{
				if ( this.enabled == true )
					enabledkey="YES";
				else
					enabledkey="NO";
				return enabledkey;
			}
			set { enabledkey = value; }
		}
		
		public string TypeOfUpdatesKey
		{
			get
			{

				// Enum.Parse on the number's text turns the field back into a name, e.g. 2 becomes
				// "ALL"; a number with no member, such as 5, comes back as "5".
				typeofupdateskey = Enum.Parse(typeof(SchedulerInfo.UpdateTypeEnum), ""+this.typeofupdates, true).ToString();
				return typeofupdateskey;
			}
			set { typeofupdateskey = value; }
		}
		
		public string FrequencyKey
		{
			get
			{
				frequencykey = Enum.Parse(typeof(SchedulerInfo.FrequencyEnum), ""+this.frequency, true).ToString();
				return frequencykey;
			}
			set { frequencykey = value; }
		}

		public string RunOnKey
		{
			get
			{
				// A weekly runon is a day index, so 1 gives "MONDAY"; a monthly runon is a
				// zero-based day of month, so 0 gives "1".
				if ( this.frequency == (int)SchedulerInfo.FrequencyEnum.WEEKLY )
					runonkey = Enum.Parse( typeof(SchedulerInfo.DaysOfWeek), ""+this.runon, true).ToString();
				else
					runonkey = (runon+1) + "";
				return runonkey;
			}
			set { runonkey = value; }
		}
		
		public string RunAtKey
		{
			get
			{
				runatkey = runat + "";
				return runatkey;
			}
			set { runatkey = value; }
		}

		public string NotifyOptionsKey
		{
			get 
			{
				notificationkey = Enum.Parse(typeof(SchedulerInfo.NotifyOptionsEnum), ""+this.notification, true).ToString();
				// Example: notification 2 with the reboot flag gives "DOWNLOAD -INCLUDEREBOOT",
				// the form Validate splits apart again.
				if ( IncludReboot == true ) notificationkey += " -INCLUDEREBOOT";
				return notificationkey;
			}
			set { notificationkey = value; }
		}
		public bool IncludReboot { get { return includeRebootPack; } set { includeRebootPack = value; } }

		public bool Enabled { get { return enabled; } set { enabled = value; } }
		public int TypeOfUpdates { get { return typeofupdates; } set { typeofupdates = value; } }
		public int Frequency { get { return frequency; } set { frequency = value; } }
		public int RunOn { get { return runon; } set { runon = value; } }
		public string RunAt { get { return runat; } set { runat = value; } }
		public int NotifyOptions { get { return notification; } set { notification = value; } }

		public void Validate()
		{
			try
			{
				// Names match ignoring case, so "yes" enables the schedule; null or any other text
				// disables it.
				switch( ((SchedulerInfo.EnabledEnum)Enum.Parse( typeof(SchedulerInfo.EnabledEnum), enabledkey, true )) )
				{
					case SchedulerInfo.EnabledEnum.YES: enabled=true; break;
					case SchedulerInfo.EnabledEnum.NO: enabled=false; break;
				}
			}
			catch ( Exception )
			{
				logger.Fine("Error parsing " + enabledkey + " as <EnabledEnum>, will use default (false).");
				enabled = false;
			}
			try 
			{ 
				// On a failure here or in the frequency step, only a message is logged and the
				// field keeps its earlier value, which is 0 on a fresh instance.
				typeofupdates=(int)Enum.Parse(typeof(SchedulerInfo.UpdateTypeEnum), typeofupdateskey, true); 
			}
			catch (Exception)
			{
				logger.Fine("Error parsing " + typeofupdateskey + " as <UpdateTypeEnum>, will use default (Critical).");
			}
			
			try { frequency=(int)Enum.Parse(typeof(SchedulerInfo.FrequencyEnum), frequencykey, true); }
			catch (Exception)
			{
				logger.Fine("Error parsing " + frequencykey + " as <FrequencyEnum>, will use default (Weekly).");
			}
			
			// The frequency just parsed decides how runonkey is read, so this step must follow the
			// frequency step.
			if ( frequency == (int)SchedulerInfo.FrequencyEnum.WEEKLY )
			{
				// Day names match case-sensitively here, so "Monday" fails and falls back to
				// MONDAY; numeric text such as "3" parses as WEDNESDAY.
				try { runon=(int)Enum.Parse(typeof(SchedulerInfo.DaysOfWeek), runonkey, false); }
				catch (Exception)
				{
					logger.Fine("Error parsing " + runonkey + " as <DaysOfWeek>, will use default (Monday).");
					runon=(int)SchedulerInfo.DaysOfWeek.MONDAY;
				}
			}
			else
			{
				try 
				{ 
					// Monthly keys are one-based days 1 to 28 stored zero-based: "15" becomes 14,
					// while "30" gives 29, which is out of range and resets to 0.
					runon=Int32.Parse(runonkey)-1; 
					if ( runon < 0 || runon > 27 ) 
					{
						logger.Fine("Error in range of <RunOn>, will use default (1).");
						runon=0;
					}
				}
				catch (Exception) 
				{
					logger.Fine("Error parsing " + runonkey + " as <int>, will use default (1).");
					runon=0;
				}
			}

			try
			{
				int hours=0;
				int minutes=0;
				// Accepts "H:MM" or a bare hour: "7:30" is kept as is and "7" becomes "7:00",
				// while "25" or "7:75" fail the range check and become "0:00", as does a null key.
				if ( runatkey.IndexOf(":") != -1 )
				{
					hours=Int32.Parse(runatkey.Substring(0, runatkey.IndexOf(":")));
					minutes = Int32.Parse(runatkey.Substring(runatkey.IndexOf(":")+1));
				}
				else 
					hours=Int32.Parse(runatkey); 

				if ( hours < 0 || hours > 23 || minutes < 0 || minutes > 59 ) 
				{
					logger.Fine("Error in range of <RunAt>, will use default (12:00 PM).");
					runat="0:00";
				}
				else
					runat = (runatkey.IndexOf(":")==-1) ? (runatkey + ":00") : runatkey;				
			}
			catch (Exception)
			{
				logger.Fine("Error parsing " + runatkey + " as <int>, will use default (12:00 PM).");
				runat="0:00";
			}

			try 
			{
				string searchstring = null;
				// A key such as "DOWNLOAD -INCLUDEREBOOT" sets the reboot flag and keeps the text
				// before the first space for parsing; nothing here clears a flag set earlier.
				if ( notificationkey.EndsWith( "-INCLUDEREBOOT" ) )
				{
					IncludReboot = true;
					searchstring = notificationkey.Substring( 0, notificationkey.IndexOf( " " ) );
				}
				else
					searchstring = notificationkey;

				NotifyOptionsEnum myoption = (NotifyOptionsEnum) Enum.Parse(typeof(SchedulerInfo.NotifyOptionsEnum), searchstring, true);
				notification = (int) myoption;
			}
			catch (Exception)
			{ 
				logger.Fine("Error parsing " + notificationkey + " as <int>, will use default (Notify).");
				notification=(int)SchedulerInfo.NotifyOptionsEnum.NOTIFY; 
			}
		}
		
		public override string ToString()
		{
			// Reads the fields directly rather than through the key getters, so the stored key
			// text is shown without being regenerated.
			return "SchedulerInfo contents: \n"
				+ enabled + " = " + enabledkey + "\n" 
				+ typeofupdates + " = " + typeofupdateskey + "\n"  
				+ frequency + " = " + frequencykey + "\n"  
				+ runon + " = " + runonkey + "\n"  
				+ runat + " = " + runatkey + "\n"  
				+ notification + " = " + notificationkey;
		}
	}
}
