/*
 * Runs an update search, download or install from command-line switches and reports the outcome in
 * a tray balloon. StartCommanLineParameters drives the whole flow. ValidateArguments turns the
 * switches into fields. SearchForUpdates and FilterUpdates then fill and narrow the static updates
 * array. Depending on -action, the list is kept for a pick-list GUI, downloaded, or installed. The
 * reboot flags set during install steer LaunchBallon, ShowUpdates and the final reboot, and
 * tray-icon events either hand off to a GUI thread or end the process through ExitApplication.
 * ValidateArguments must run before filtering, because the filters and switch statements compare
 * against the uppercased searchMode and notifyMethod.
 */
using System.Runtime.InteropServices;
using System;
using System.Collections;
using System.Drawing;
using System.Timers;
using System.Windows.Forms;
using Telrevex.Notification;
using Telrevex.Util;
using Telrevex.XmlPackageProcessor;
using Telrevex.ConnectionSettings;
using Rendavan.Beans;
using Rendavan.Coreq;
using Rendavan.Engine.Process;
using Rendavan.Environment;
using Rendavan.Gui;
using Rendavan.Nls;
using Rendavan.Sdk;
using Rendavan.Sdk.Exceptions;
using RegistryUtilities = Telrevex.Util.RegistryUtilities;


namespace Rendavan.CommandLine
{
	/// <summary>
	/// Runs the search, download or install of updates from command line arguments
	/// </summary>
	public class CommandLineParameters
	{
		/// <summary>
		/// Switch names are matched case-insensitively against each trimmed argument; -search,
		/// -action, -repository and -includerebootpackages also consume the next argument as their
		/// value.
		/// </summary>
		private const string SEARCH = "-search";
		/// <summary>
		/// Values accepted after -search: C keeps only Critical updates, R drops Optional ones, and
		/// A applies no severity restriction.
		/// </summary>
		private const string CRITICAL = "C";
		private const string RECOMMENDED = "R";
		private const string ALL = "A";
		private const string ACTION = "-action";
		/// <summary>
		/// Values accepted after -action; the switch statements below compare against these exact
		/// uppercase strings.
		/// </summary>
		private const string LIST = "LIST";
		private const string DOWNLOAD = "DOWNLOAD";
		private const string INSTALL = "INSTALL";
		private const string REPOSITORY = "-repository";
		private const string SCHEDULER = "-scheduler";
		private const string NOREBOOT = "-noreboot";
		private const string NOICON = "-noicon";
		private const string INCLUDEREBOOTPACKAGES = "-includerebootpackages";
		/// <summary>
		/// Compared case-insensitively with Package.Severity.Type.ToString() in
		/// FilterUpdatebySeverity.
		/// </summary>
		private const string SEVERITY1 = "Critical";
		private const string SEVERITY3 = "Optional";
		private const string SEVERITY9 = "Extra";

		/// <summary>
		/// Static, so the SDK singleton and the update list are shared by every instance and by the
		/// static Main.
		/// </summary>
		static Rendavan.Sdk.SuSdk sdk = null;
		/// <summary>
		/// Replaced at each stage: first the search result, then the filtered and ordered list,
		/// then the list returned by InstallUpdates.
		/// </summary>
		static Rendavan.Beans.Update[] updates = null;

		private Util.Log.RendavanLogger rendavanLogger = Util.Log.RendavanLogger.Instance;
		/// <summary>
		/// Holds C, R or A, uppercased at the end of ValidateArguments.
		/// </summary>
		private string searchMode = null;
		/// <summary>
		/// Holds LIST, DOWNLOAD or INSTALL, uppercased at the end of ValidateArguments.
		/// </summary>
		private string notifyMethod = null;

		/// <summary>
		/// Raw value given after -includerebootpackages, for example "1,3".
		/// </summary>
		private string rebootType = "";
		/// <summary>
		/// Forced back to false at the end of ValidateArguments unless -includerebootpackages was
		/// also given.
		/// </summary>
		private bool noreboot = false;
		private bool noicon = false;
		private bool includerebootpackages = false; 
		
		/// <summary>
		/// Set when a RebootForced or Shutdown package is found; first among the candidates before
		/// install, then among successful installs afterwards.
		/// </summary>
		private bool rebootForced = false;
		/// <summary>
		/// Set after install when any RebootRequired package did not end as INSTALL_FAILED; cleared
		/// if the user declines the reboot prompt.
		/// </summary>
		private bool rebootReqAfter = false;
		/// <summary>
		/// Set only when the user accepts the reboot-after-install prompt in ShowUpdates;
		/// StartCommanLineParameters then calls RebootSystem.
		/// </summary>
		private bool rebootNow = false;
		/// <summary>
		/// Created only on the INSTALL path with rebootForced, where it repeats the balloon until
		/// ShowUpdates stops it.
		/// </summary>
		System.Timers.Timer aTimer=null;
		/// <summary>
		/// Reboot type names allowed by -includerebootpackages; they are matched against
		/// EnumText.Name of the package reboot type.
		/// </summary>
		ArrayList arrRebootType = new ArrayList();


		/// <summary>
		/// Set by -scheduler; it skips the license notice before download or install and enables
		/// the Run registry entry before a forced reboot.
		/// </summary>
		private bool showSchedulerLic = false;	

		private string repositoryLocation = null;
		/// <summary>
		/// Backing field for Parent, created lazily on first license prompt.
		/// </summary>
		static private IWin32Window parent = null;


		private NotificationIcon notifyIcon = null;
		private ContextMenu contextMenu = null;
		private	MenuItem menuItemExit = null;
		private	MenuItem menuItemLaunch = null;

		/// <summary>
		/// Static re-entry guard for NotifyIcon_Click while ShowUpdates has a modal question open.
		/// </summary>
		static private bool iconClicked = false;
		/// <summary>
		/// Static; when true, ExitApplication and the finally block of StartCommanLineParameters
		/// delete the temporary session folder.
		/// </summary>
		static private bool bDeleteSession = true;
		/// <summary>
		/// Local folder pointing to the Rendavan Local repository
		/// </summary>
		string SessionFolder = Rendavan.Environment.EnvironmentManager.InstallDirectory + "session\\";

		/// <summary>
		///  Filter methods used in FilterUpdates()
		/// </summary>
		public ArrayList FilterUpdateFuncs;
		/// <summary>
		/// delegate function for filtering method
		/// </summary>
		/// <param name="up"></param>
		/// <returns></returns>
		public delegate bool FilterUpdate (Rendavan.Beans.Update up);

		public CommandLineParameters()
		{
			// Filters run in list order, severity first and then status; SetFilterMethods appends
			// further ones after these two.
			FilterUpdateFuncs = new ArrayList();
			FilterUpdateFuncs.Add(new FilterUpdate(FilterUpdatebySeverity));
			FilterUpdateFuncs.Add(new FilterUpdate(FilterUpdatebyStatus));
		}

		/// <summary>
		/// Kill the specified process
		/// </summary>
		/// <param name="process">
		/// The full process file name
		/// </param>
		/// <returns>
		/// 1: Success  0: Failed
		/// </returns>
		[DllImport("tvsutil.dll", CharSet=CharSet.Unicode, SetLastError=true)]
		private static extern int KillProcess(string process);

		/// <summary>
		/// Wrap for the Search UpdateS
		/// </summary>
		private void SearchForUpdates()
		{
			// Called after ValidateArguments, so both logged values are already uppercase.
			rendavanLogger.Info("Searching for Updates: "+searchMode);
			rendavanLogger.Info("Notify method: "+notifyMethod);

			// The SDK singleton is kept in the static sdk field so later steps can install through
			// it and shut it down.
			sdk = Rendavan.Sdk.SuSdk.Instance;
			Rendavan.Beans.SystemProperties sp = sdk.GetSystemProperties();
			rendavanLogger.Info("The System Properties are:\n" + sp.Mtm + "\n" + sp.Os + "\n" + sp.OsLanguage);
			// The unfiltered result goes into the static updates field, which FilterUpdates reads
			// next.
			updates = sdk.GetApplicableUpdates(null, null );
		}

		bool FilterUpdatebySeverity (Update u)
		{
			try
			{
				// Packages with no reboot element count as reboot type "default", which later
				// satisfies the reboot check for INSTALL.
				string rtype = u.Package.Reboot == null ? "default" : EnumText.Name(u.Package.Reboot.Type);
			
				// Updates from a LOCAL or PRELOAD repository skip the license requirement when
				// IgnoreLocalLicense is "YES" (case-insensitive); otherwise the update's own
				// LicenseAvailable decides.
				bool fromLocalData = (u.RepositoryType == RepositoryTypes.LOCAL || u.RepositoryType == RepositoryTypes.PRELOAD) && StringUtilities.Compare(Rendavan.Environment.EnvironmentManager.Instance.IgnoreLocalLicense,"YES",true);
				bool licenseAvailable = fromLocalData || !fromLocalData && u.LicenseAvailable;
				bool critical = StringUtilities.Compare( u.Package.Severity.Type.ToString(), SEVERITY1, true );
				bool optional = StringUtilities.Compare( u.Package.Severity.Type.ToString(), SEVERITY3, true );
				bool isExtra = StringUtilities.Compare(u.Package.Severity.Type.ToString(), SEVERITY9, true);
				bool isSuportCenter = StringUtilities.Compare("SUPPORTCENTER", u.RepositoryType.ToString().Trim(), true);
				// Default reboot packages always pass; others pass only when
				// -includerebootpackages listed their type, e.g. value "3" lets RebootRequired
				// packages through.
				bool isDefault = StringUtilities.Compare(rtype, "Default", true) || includerebootpackages && arrRebootType.Contains(rtype);

				// Extra-severity updates are kept only for the LIST action and are rejected for
				// download and install before the search mode is considered.
				if (isExtra )
				{
					if (notifyMethod == LIST) return true;
					return false;
				}

				// Search mode A matches neither case and so falls through with no severity
				// restriction.
				switch (searchMode)
				{
					case CRITICAL:
						if (!critical )
						{
							rendavanLogger.Warning("Update is filter out since it it not a critical update, update id:"+u.Id);
							return false;
						}
						break;

					case RECOMMENDED:
						if (optional )
						{
							rendavanLogger.Warning("Update is filter out since it it a optional update, update id:"+u.Id);
							return false;
						}
						break;

						// "A" (all updates) should go through here.
				}
				
				// LIST keeps every update that survived the severity check; DOWNLOAD then needs
				// only the license test, while INSTALL needs both license and reboot tests. Any
				// other action returns false.
				if (notifyMethod == LIST) return true; //if list don't need to pass critrea
				if (notifyMethod == DOWNLOAD)  
				{
					if (licenseAvailable) return true;
					rendavanLogger.Warning("Update is filter out since it doesn't meet license criteria, update id:"+u.Id);
				}
				else if (notifyMethod == INSTALL)
				{
					if (licenseAvailable)
					{
						if (isDefault) return true;
					}
					// Both warnings are logged when both the license and reboot tests fail.
					if (!licenseAvailable) rendavanLogger.Warning("Update is filter out since it doesn't meet license criteria, update id:"+u.Id);
					if (!isDefault) rendavanLogger.Warning("Update is filter out since it doesn't meet reboot criteria, update id:"+u.Id);
				}
				return false;
			} 
			catch (Exception e)
			{
				rendavanLogger.Severe("Error on filtering updates process", e);
				// After logging, the exception goes on to FilterUpdates, which logs it again and
				// rethrows to the catch-all in StartCommanLineParameters.
				throw e;
			}

		}

		bool FilterUpdatebyStatus (Update u)
		{
			// LIST keeps only PICK_LIST or DEFERRED updates; DOWNLOAD and INSTALL drop DECLINED
			// and NOT_SUPPORTED ones; any other status passes.
			switch(notifyMethod)
			{
				case LIST:
					if ((u.Status == UpdateStatus.PICK_LIST) || (u.Status == UpdateStatus.DEFERRED))
						return true;
					return false;

				case DOWNLOAD:
				case INSTALL:
					if ((u.Status == UpdateStatus.DECLINED) || (u.Status == UpdateStatus.NOT_SUPPORTED))
						return false;
					break;
			}
			return true;
		}
		/// <summary>
		/// Filter the updates by compatibility of system and critria of setting
		/// </summary>
		private void FilterUpdates()
		{
			IList filteredUpdates = new ArrayList();
			try
			{
				foreach (Update up in updates)
				{
					bool result = true;
					// Filters are ANDed with a stop at the first rejection, so later filters never
					// see an update an earlier one rejected; with no filters every update is kept.
					for (int i=0; i<FilterUpdateFuncs.Count; i++)
					{
						result = result && ((FilterUpdate)FilterUpdateFuncs[i])(up);
						if (!result) break;
					}
					if (result)
						filteredUpdates.Add(up);
				}
				// Prunes deferred updates that no remaining update needs as a coreq. It also
				// replaces the list with an ArrayList, which the cast on the next line relies on.
				RemoveUnneededUpdate(ref filteredUpdates);
				// The ordered result from OrderOfInstallProcessor replaces the static updates
				// array used by every later step.
				updates = new OrderOfInstallProcessor().ProcessUpdates( ArrayListToUpdate((ArrayList)filteredUpdates) );
			} 
			catch (Exception e)
			{
				rendavanLogger.Severe("Error on filtering updates process", e);
				throw e;
			}
		}
		/// <summary>
		/// Works in two passes. The first collects the Ids of coreq updates referenced by
		/// non-deferred updates. The second keeps every non-deferred update plus only those
		/// deferred updates whose Id was collected, in the original order. Example: A (not
		/// deferred, coreq B), B deferred and C deferred gives A and B, and C is dropped.
		/// </summary>
		private void RemoveUnneededUpdate(ref IList updateList)
		{
			ArrayList pickupList = new ArrayList();
			ArrayList needPickupDeferredList = new ArrayList();//collect coreq deferred updates
			
			//get all need pickup updates in coreq with deferred update
			for (int i = 0; i < updateList.Count; i++)
			{
				Update up = (Update)updateList[i];
				if (up.Status != UpdateStatus.DEFERRED)
				{
					// collect package that have coreq (but not deffered) need this package
					if (up.Detector.CoreqUpdates != null)
					{
						foreach(Update coreqUpdate in up.Detector.CoreqUpdates)
							if(!needPickupDeferredList.Contains(coreqUpdate.Id))
								needPickupDeferredList.Add(coreqUpdate.Id);
					}
				}
			}
			// collection pickup updates
			for (int i = 0; i < updateList.Count; i++)
			{
				Update up = (Update)updateList[i];
				if (up.Status != UpdateStatus.DEFERRED) 
					pickupList.Add(up);
				else
				// only add the deferred packge required in perveious step
				{
					if (needPickupDeferredList.Contains(up.Id))
						pickupList.Add(up);
				}
			}
			updateList = pickupList;
		}
		/// <summary>
		/// Converts an ArrayList to a Rendavan.Beans.Update[]
		/// </summary>
		/// <param name="alist"></param>
		/// <returns></returns>
		private Rendavan.Beans.Update[] ArrayListToUpdate(ArrayList alist)
		{
			// A null list yields an empty array rather than null, so callers can read Length
			// safely.
			if (alist != null)
				return (Rendavan.Beans.Update[]) alist.ToArray(typeof(Rendavan.Beans.Update));
			return (Rendavan.Beans.Update[]) new ArrayList().ToArray(typeof(Rendavan.Beans.Update));
		}
		
		/// <summary>
		/// Elapsed handler of aTimer; it repeats the balloon every NotifyInterval while a
		/// forced-reboot install waits for the user's answer.
		/// </summary>
		private void BalloonInstall(object source, ElapsedEventArgs e)
		{
			string balloonText = NlsResources.Instance.TranslatedStrings["CMD_LINE_LIST"];
			string noticeText = Rendavan.Gui.Util.ResourceManager.ProductName;

			notifyIcon.ShowBalloon(noticeText, balloonText, NotificationIcon.NotifyInfoFlags.Info, 10000);
		}
		/// <summary>
		/// Install all the updates on the updates object
		/// </summary>
		private void DownloadUpdates()
		{
			try
			{	
				// The pick-list license notice appears only when there is something to download,
				// DisplayLicenseNotice is "yes", and -scheduler was not given. Declining ends the
				// process inside ExitApplication.
				if ((updates.Length > 0) && StringUtilities.Compare(Rendavan.Environment.EnvironmentManager.Instance.DisplayLicenseNotice, "yes", true) && !showSchedulerLic)
				{
					rendavanLogger.Info("Display pick list license notice? " + Rendavan.Environment.EnvironmentManager.Instance.DisplayLicenseNotice);
					if (!ShowLicense(true))
					{
						if (sdk != null)
							sdk.ShutDownApplication();
						rendavanLogger.Close();
						ExitApplication();
					}
				}
				// Passes the list as the second argument, whereas DownloadAndInstallUpdates passes
				// it as the first; the returned array replaces updates.
				updates = sdk.InstallUpdates(null, updates, null);
				
			}
			catch (Exception e)
			{
				rendavanLogger.Severe("Error on download updates process", e);
				throw;
			}
		}

		/// <summary>
		/// Wrap for the install Update
		/// </summary>
		private void DownloadAndInstallUpdates()
		{
			try
			{	
				if ((updates.Length > 0) && StringUtilities.Compare(Rendavan.Environment.EnvironmentManager.Instance.DisplayLicenseNotice, "yes", true) && !showSchedulerLic)
				{
					rendavanLogger.Info("Display pick list license notice? " + Rendavan.Environment.EnvironmentManager.Instance.DisplayLicenseNotice);
					if (!ShowLicense(true))
					{
						if (sdk != null)
							sdk.ShutDownApplication();
						rendavanLogger.Close();
						ExitApplication();
					}
				}
				// The returned array, with each update's install status, is what the reboot checks
				// in StartCommanLineParameters inspect.
				updates = sdk.InstallUpdates(updates,null, null);
			}
			catch (Exception e)
			{
				rendavanLogger.Severe("Error on download updates process", e);
				throw;
			}
		}

		/// <summary>
		/// Performs command line parameters validation
		/// </summary>
		/// <param name="args">Command line args</param>
		/// <returns>True if command line arguments are valid, or False if not</returns>
		private bool ValidateArguments(string[] args)
		{
			rendavanLogger.Info ("Validating arguments: " + args);
			if (args == null)
				return false;

			// Four is the shortest valid command, for example "-search A -action LIST".
			if (args.Length < 4)
				return false;

			for (int i = 0; i < args.Length; i++)
			{
				// The index check requires a value after the switch. A trailing "-search"
				// therefore falls through every branch to the final return false.
				if (StringUtilities.Compare(args[i].Trim(), SEARCH, true) && i < (args.Length - 1))
				{
					if (((StringUtilities.Compare(args[i + 1].Trim(), CRITICAL, true)) || (StringUtilities.Compare(args[i + 1].Trim(), RECOMMENDED, true))) || (StringUtilities.Compare(args[i + 1].Trim(), ALL, true)))
					{
						searchMode = args[i + 1].Trim();
						// Skips the value just consumed so it is not parsed as a switch.
						i++;
					}
					else
						return false;
				}
				else 
				{
					if (StringUtilities.Compare(args[i].Trim(), ACTION, true) && i < (args.Length - 1))
					{
						if ((StringUtilities.Compare(args[i + 1].Trim(), LIST, true)) || (StringUtilities.Compare(args[i + 1].Trim(), DOWNLOAD, true)) || (StringUtilities.Compare(args[i + 1].Trim(), INSTALL, true)))
						{
							notifyMethod = args[i + 1].Trim();
							i++;
						}
						else
							return false;
					}
					else
					{
						if (StringUtilities.Compare(args[i].Trim(), REPOSITORY, true) && i < (args.Length - 1))
						{
							// The repository value is stored untrimmed, exactly as given.
							repositoryLocation = args[i + 1];
							i++;
						}
						else if (StringUtilities.Compare(args[i].Trim(), NOICON, true))
						{
							noicon = true;
						}
						else if ((StringUtilities.Compare(INCLUDEREBOOTPACKAGES, args[i].Trim(), true))	&& i< (args.Length - 1))
						{
							// The value is accepted if it contains digit 1, 3 or 4 anywhere.
							// Example: "13" yields RebootForced and RebootRequired, while "2"
							// makes the whole command invalid.
							if( (args[i + 1].IndexOf("1") >= 0) || (args[i + 1].IndexOf("3") >= 0) || (args[i + 1].IndexOf("4") >= 0) )
							{
								includerebootpackages = true;
								rebootType = args[i + 1];
								arrRebootType.Clear();
								if (rebootType.IndexOf("1") >= 0)
									arrRebootType.Add("RebootForced");
								if (rebootType.IndexOf("3") >= 0)
									arrRebootType.Add("RebootRequired");
								if (rebootType.IndexOf("4") >= 0)
									arrRebootType.Add("Shutdown");
								i++;
							}
							else
								return false;
						}
						else if (StringUtilities.Compare(NOREBOOT, args[i].Trim(), true))
						{
							noreboot = true;
						}
						else if (StringUtilities.Compare(args[i].Trim(), SCHEDULER, true))
						{
							showSchedulerLic = true;
						}
						else
							return false;
					}
				}
			}
			// A lone -noreboot has no effect; it only counts together with -includerebootpackages.
			noreboot = noreboot && includerebootpackages;
			if (this.repositoryLocation != null)
			{
				// A given -repository replaces the configured local repositories with that single
				// location.
				Rendavan.Environment.EnvironmentManager.Instance.RepositorySwitch =true;
				Rendavan.Environment.EnvironmentManager.Instance.AryStrLocalRepositories = new string[] {repositoryLocation};
			}

			// Uppercasing with a fixed culture makes "list" or "a" match the constants, whatever
			// the machine's culture settings are.
			notifyMethod = notifyMethod.ToUpper(new System.Globalization.CultureInfo("en-US", false));
			searchMode = searchMode.ToUpper(new System.Globalization.CultureInfo("en-US", false));

			rendavanLogger.Info("The command is: /CM -search" + searchMode + ACTION + notifyMethod);
			return true;
		}

		/// <summary>
		/// Launches the ballon notification
		/// </summary>
		private void LaunchBallon()
		{
			string balloonText = "";
			string noticeText = Rendavan.Gui.Util.ResourceManager.ProductName;

			switch(notifyMethod)
			{
				case LIST:
					balloonText = NlsResources.Instance.TranslatedStrings["CMD_LINE_LIST"];
					break;
				
				case DOWNLOAD:
					balloonText = NlsResources.Instance.TranslatedStrings["CMD_LINE_DOWNLOAD"];
					break;
				
				case INSTALL:
					// A forced reboot or shutdown is pending before install, so the balloon asks
					// first and keeps reappearing through aTimer.
					if (rebootForced)
					{
						balloonText = NlsResources.Instance.TranslatedStrings["CMD_LINE_LIST"];
						double itv = 5 * 60 * 1000;
						try
						{
							// NotifyInterval is read in seconds. Values under 60 s or over 24 h
							// fall back to 300000 ms; for example 30 becomes 30000 ms and is
							// reset. A value that does not convert keeps the 5-minute default
							// through the catch.
							itv = Convert.ToDouble(Rendavan.Environment.EnvironmentManager.Instance.NotifyInterval) * 1000;
							if(  itv <  60 * 1000 || itv > 24 * 60 * 60 * 1000)
								itv = 5 * 60 * 1000;
						}
						catch (Exception)
						{
							rendavanLogger.Info("The value of NotifyInterval is invalid, and use the default value 300s ");
						}
	
	
						aTimer = new System.Timers.Timer(itv);
						aTimer.Elapsed += new System.Timers.ElapsedEventHandler(BalloonInstall);		
						// AutoReset repeats the balloon until ShowUpdates disables the timer after
						// the user accepts.
						aTimer.AutoReset = true;
						aTimer.Enabled = true;
					}
					else if (rebootReqAfter && !noreboot)
						balloonText = NlsResources.Instance.TranslatedStrings["CMD_LINE_REBOOT"];
					else
						balloonText = NlsResources.Instance.TranslatedStrings["CMD_LINE_INSTALL"];
					break;
				
			}

	
			// The SDK stays alive when a forced-reboot install is pending, because the install
			// runs after this message loop ends.
			if (sdk != null)
				if (notifyMethod!=INSTALL || !rebootForced)
					sdk.ShutDownApplication();
			
			InitializeComponents();
			notifyIcon.ShowBalloon(noticeText, balloonText, NotificationIcon.NotifyInfoFlags.Info, 10000);

			// Application.Run without a form blocks until ShowUpdates calls Application.ExitThread
			// or an exit handler ends the process.
			Application.Run();
		}
		/// <summary>
		/// Launches the ballon notification  -- No updates found
		/// </summary>
		private void LaunchBallonNoResultsFound()
		{
			string balloonText = "";
			string noticeText = Rendavan.Gui.Util.ResourceManager.ProductName;

			balloonText	= NlsResources.Instance.TranslatedStrings["UP_TO_DATE_EXP_TEXT"];

			if (sdk != null)
				sdk.ShutDownApplication();
			
			// Uses the variant menu and handlers in which every click ends the process.
			InitializeComponents2();
			notifyIcon.ShowBalloon(noticeText, balloonText, NotificationIcon.NotifyInfoFlags.Info, 10000);

			Application.Run();
		}
		/// <summary>
		/// Initializes the balloon context menus
		/// </summary>
		private void InitializeComponents()
		{
			this.contextMenu = new ContextMenu();
			this.menuItemExit = new MenuItem();
			this.menuItemLaunch = new MenuItem();

			this.contextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[]
			{
				this.menuItemExit,
				this.menuItemLaunch
			});

			// The Index values put Launch above Exit in the menu, whatever the AddRange order.
			this.menuItemExit.Index = 1;
			this.menuItemExit.Text = NlsResources.Instance.TranslatedStrings["EXIT_TEXT"];
			this.menuItemExit.Click += new System.EventHandler(menuItemExit_Click);

			this.menuItemLaunch.Index = 0;
			this.menuItemLaunch.Text = NlsResources.Instance.TranslatedStrings["TRAY_ICON_LAUNCH"];
			this.menuItemLaunch.Click += new System.EventHandler(menuItemLaunch_Click);

			this.notifyIcon = new NotificationIcon();
			this.notifyIcon.Text = Rendavan.Gui.Util.ResourceManager.ProductName;
			this.notifyIcon.Icon = Rendavan.Gui.Util.ResourceManager.Icon;
			this.notifyIcon.Visible = true;
			this.notifyIcon.ContextMenu = contextMenu;
			this.notifyIcon.Click += new System.EventHandler(NotifyIcon_Click);
			this.notifyIcon.DoubleClick +=new System.EventHandler(NotifyIcon_DoubleClick);
			// Clicking the icon, clicking the balloon or choosing Launch all lead to ShowUpdates
			// through NotifyIcon_Click.
			this.notifyIcon.BalloonClick += new System.EventHandler(NotifyIcon_BalloonClick);
		}
		/// <summary>
		/// Initializes the balloon context menus  -- NO updates found
		/// </summary>
		private void InitializeComponents2()
		{
			this.contextMenu = new ContextMenu();
			this.menuItemExit = new MenuItem();

			this.contextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[]
			{
				this.menuItemExit
			});

			this.menuItemExit.Index = 0;
			this.menuItemExit.Text = NlsResources.Instance.TranslatedStrings["EXIT_TEXT"];
			this.menuItemExit.Click += new System.EventHandler(menuItemExit_Click);

			this.notifyIcon = new NotificationIcon();
			this.notifyIcon.Text = Rendavan.Gui.Util.ResourceManager.ProductName;
			this.notifyIcon.Icon = Rendavan.Gui.Util.ResourceManager.Icon;
			this.notifyIcon.Visible = true;
			this.notifyIcon.ContextMenu = contextMenu;
			// In this variant a click or balloon click ends the process; double-click does
			// nothing.
			this.notifyIcon.Click += new System.EventHandler(NotifyIcon_Click2);
			this.notifyIcon.DoubleClick +=new System.EventHandler(NotifyIcon_DoubleClick2);
			this.notifyIcon.BalloonClick += new System.EventHandler(NotifyIcon_BalloonClick2);
		}	
		/// <summary>
		/// Display the updates found
		/// </summary>
		private void ShowUpdates()
		{

			// Forced reboot before install: accepting stops the repeating balloon and ends the
			// message loop, so LaunchBallon returns and the install proceeds. Declining leaves the
			// balloon and timer running.
			if (rebootForced)
			{
				string MessageText = NlsResources.Instance.TranslatedStrings["REBOOT_BEFORE_INSTALL_MESSAGE"];
				string Caption = Rendavan.Gui.Util.ResourceManager.ProductName;
				string NoticeText = NlsResources.Instance.TranslatedStrings["REBOOT_NOTIFICATION_TEXT"];
				if (Rendavan.Gui.FlowScreens.Messages.ShowStaticMessage(MessageText, Caption, NoticeText, Rendavan.Gui.FlowScreens.Messages.MessageType.QUESTION, false) == Rendavan.Gui.FlowScreens.Messages.MessageChoice.ACCEPT)
				{
					this.aTimer.Enabled = false;
					this.aTimer.Close();
					notifyIcon.Dispose();
					Application.ExitThread();
				}
			}
			else if (rebootReqAfter && !noreboot)
			{
				string MessageText = NlsResources.Instance.TranslatedStrings["REBOOT_AFTER_INSTALL_MESSAGE"];
				string Caption = Rendavan.Gui.Util.ResourceManager.ProductName;
				string NoticeText = NlsResources.Instance.TranslatedStrings["REBOOT_NOTIFICATION_TEXT"];
				// Either answer ends the message loop. Accepting sets rebootNow for
				// StartCommanLineParameters; declining clears rebootReqAfter so the later
				// completion balloon uses the install text.
				if (Rendavan.Gui.FlowScreens.Messages.ShowStaticMessage(MessageText, Caption, NoticeText, Rendavan.Gui.FlowScreens.Messages.MessageType.QUESTION, false) == Rendavan.Gui.FlowScreens.Messages.MessageChoice.ACCEPT)
					rebootNow = true;
				else
					rebootReqAfter = false;
				notifyIcon.Dispose();
				Application.ExitThread();
			}
			else
			{
				notifyIcon.Dispose();

				if (notifyMethod==LIST)
				{
					rendavanLogger.Info("Display pick list license notice? " + Rendavan.Environment.EnvironmentManager.Instance.DisplayLicenseNotice);
					// For LIST, declining the license notice ends the process before any GUI
					// starts.
					if(StringUtilities.Compare(Rendavan.Environment.EnvironmentManager.Instance.DisplayLicenseNotice, "yes", true) && !ShowLicense(true))
					{
						rendavanLogger.Close();
						ExitApplication();
					}
				}

				// The GUI runs on its own thread while this thread leaves its message loop,
				// letting LaunchBallon return.
				System.Threading.Thread guiThread=new System.Threading.Thread(new System.Threading.ThreadStart(StartGUI));
				guiThread.Name="Command line start GUI";
				guiThread.Start();

				Application.ExitThread();
			}
		}
		/// <summary>
		/// Strart the GUI base on command line parameters
		/// </summary>
		private void StartGUI()
		{
			switch(notifyMethod)
			{

				case LIST:
					Rendavan.Gui.GUIManager.StartPickListGUI(updates);
					break;

				case DOWNLOAD:
					// The deferred GUI is started without the update list.
					Rendavan.Gui.GUIManager.StartDeferredGUI();
					break;

				case INSTALL:
					// Set before StartResultsGUI so the results GUI sees the -noreboot choice.
					Rendavan.Gui.GUIManager.noReboot=noreboot;
					Rendavan.Gui.GUIManager.StartResultsGUI(updates);
					break;
			}
		}

		/// <summary>
		/// Returns a form. One will be created if it does not already exist.
		/// </summary>
		static private IWin32Window Parent
		{
			get
			{
				// A single topmost form is created on first use and reused as the owner of every
				// license dialog.
				if (null == parent)
				{
					parent = new Form();
					((Form)parent).TopMost = true;
				}
				return parent;
			}
		}
		/// <summary>
		/// Shows the license notice and if the option decline is selected, exit the application
		/// </summary>
		/// <param name="picklist">A boolean indicating if the notice is for the pick list</param>
		internal bool ShowLicense (bool picklist)
		{
			// DECLINE returns false so callers can exit; DONOTSHOW sets the matching notice
			// setting to "NO", so the "yes" checks here skip the notice afterwards; ACCEPT changes
			// nothing.
			switch( Rendavan.Gui.FlowScreens.LicenseNotice.ShowLicenseNotice(picklist, Parent) )
			{
				case Rendavan.Gui.FlowScreens.LicenseNotice.Choice.DECLINE:
					rendavanLogger.Info("The license was declined");
					return false;
				case Rendavan.Gui.FlowScreens.LicenseNotice.Choice.DONOTSHOW:
					rendavanLogger.Info("The license was acepted and will not show again");
					if (picklist)
						Rendavan.Environment.EnvironmentManager.Instance.DisplayLicenseNotice = "NO";
					else
						Rendavan.Environment.EnvironmentManager.Instance.DisplayLicenseNoticeSU = "NO";
					break;
				case Rendavan.Gui.FlowScreens.LicenseNotice.Choice.ACCEPT:
					rendavanLogger.Info("The license was acepted");
					break;
			}
			return true;
		}
		/// <summary>
		/// Set more filter methods
		/// </summary>
		/// <param name="fuMethod">New filter method</param>
		public void SetFilterMethods(FilterUpdate fuMethod)
		{
			// Added filters run after the two built-in ones and must be added before
			// StartCommanLineParameters runs to take part.
			FilterUpdateFuncs.Add(fuMethod);
		}
		/// <summary>
		/// Perform the setup, install or balloon notification
		/// </summary>
		/// <param name="arguments"></param>
		public void StartCommanLineParameters(string[] arguments)
		{
			try
			{
				// Reset on every run; only a LIST run with results clears it, keeping the session
				// folder for the pick-list GUI.
				bDeleteSession = true;
				GUIManager.InitializeGUI();
				// Invalid arguments end the run silently, though the finally block still cleans
				// the session and logs.
				if (!ValidateArguments(arguments))
					return;
				

				// Keeps a connection settings dialog from appearing during the unattended search;
				// NotifyIcon_Click turns it back on.
				Telrevex.ConnectionSettings.ConnectionSettings.ShowDialog = false;
				SearchForUpdates();
				FilterUpdates();

				if (updates.Length == 0)
					rendavanLogger.Info("Packages not found before filter, and balloon been suppressed");

				switch (this.notifyMethod)
				{
					case LIST:
						if (updates.Length > 0)
							bDeleteSession = false;
						break;

					case DOWNLOAD:
						DownloadUpdates();
						break;

					case INSTALL:
						// Before installing, the candidate list is scanned for a forced reboot or
						// shutdown; if one is found and the icon is allowed, the user is asked
						// first through the balloon.
						if (!noicon)
						{
							foreach(Rendavan.Beans.Update update in updates)
							{
								if( update.Package.Reboot != null)
								{
									if ((update.Package.Reboot.Type == RebootType.RebootForced) || (update.Package.Reboot.Type == RebootType.Shutdown))
									{
										this.rebootForced = true;
										break;
									}
								}
							}
							if (rebootForced == true)
							{
								bool writeRegResult = false;

								if (showSchedulerLic == true)
								{
									// Rebuilds the same command for the HKLM Run key so it runs
									// again at the next logon. For example, args "-search A
									// -action INSTALL -scheduler" become InstallDirectory +
									// "Rendavan.exe /CM -search A -action INSTALL -scheduler".
									string RegValueForRun = Rendavan.Environment.EnvironmentManager.InstallDirectory+"Rendavan.exe /CM";
									foreach(string s in arguments)
									{
										RegValueForRun = RegValueForRun + " ";
										RegValueForRun = RegValueForRun + s;
									}
	
									writeRegResult = RegistryUtilities.WriteRegistryValue(RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", "RENDAVANAfterExternalReboot", RegValueForRun);
									if(!writeRegResult)
										rendavanLogger.Info("Write Registry Run value RENDAVANAfterExternalReboot failed.");
								}

								// Blocks until the user accepts in ShowUpdates; the Run entry is
								// then removed because the install continues in this run.
								this.LaunchBallon();
								if (writeRegResult)
									DeleteRegRun();
							}
						}
						
						DownloadAndInstallUpdates();
						// Recomputed from actual results: only a successfully installed
						// RebootForced or Shutdown package keeps rebootForced set.
						this.rebootForced = false;

						foreach(Update update in updates)
						{
							if( update.Package.Reboot != null && (update.Package.Reboot.Type == RebootType.RebootForced || update.Package.Reboot.Type == RebootType.Shutdown))
							{
								if (update.Status == UpdateStatus.INSTALL_SUCCESSFUL)
								{
									this.rebootForced = true;
									break;
								}
							}
						}


						foreach(Update update in updates)
						{
							if( update.Package.Reboot != null)
							{
								// Any RebootRequired package that did not fail, including one with
								// a status other than INSTALL_SUCCESSFUL, marks a reboot as
								// needed.
								if ((update.Package.Reboot.Type == RebootType.RebootRequired) && (update.Status != UpdateStatus.INSTALL_FAILED))
								{
									this.rebootReqAfter = true;
									break;
								}
							}
						}


						if (!noicon)
						{
							// Asks about the reboot through a second balloon; accepting sets
							// rebootNow, and RebootSystem then ends the process.
							if (rebootReqAfter && !noreboot && !rebootForced)
								this.LaunchBallon();
							if (rebootNow)
								RebootSystem();
						}
						break;
				}

				rendavanLogger.Info("Notify method:" + notifyMethod);

				if (updates.Length > 0)
				{
					// LIST and DOWNLOAD always show the result balloon when updates remain.
					// INSTALL shows it only with the icon allowed and no forced or immediate
					// reboot; after a declined reboot prompt, this shows the install-complete
					// text.
					if (notifyMethod != INSTALL || (!noicon && !rebootForced && !rebootNow))
					{
						this.LaunchBallon();
						rendavanLogger.Info("Packages found, and balloon been displayed");
					}
					else
					{
						if (sdk != null)
							sdk.ShutDownApplication();
						rendavanLogger.Info("Packages found, and balloon been suppressed");
					}
				}
				else
					rendavanLogger.Info("Packages not found, and balloon been suppressed");
			}
			catch (RestartNeededException)
			{
				if (sdk!=null)
					sdk.ShutDownApplication();
				// The SDK is shut down before the application restarts itself.
				SuSdk.RestartApplication(); 
			}
			catch (HelpCenterServiceDisableException hcse)
			{
				if (sdk!=null)
					sdk.ShutDownApplication();
				rendavanLogger.Close();
				ExitApplication();
			}
			catch (AnotherInstanceRunningException)
			{
				// no other alert is required since the Help Center will pop-up 
				// with the associated alert
			}
			catch (Exception ex)
			{
				rendavanLogger.Severe("Error on command line parameters", ex);
			}
			finally
			{
				if ( bDeleteSession ) Rendavan.Gui.Util.Tools.CleanupRepositorySession(this.SessionFolder+"\\tvsutemp\\");
				// Unattended path: with -noicon, a required reboot happens here without asking,
				// unless -noreboot (with -includerebootpackages) was given.
				if( !noreboot && rebootReqAfter && noicon && INSTALL == notifyMethod )
					RebootSystem();
				else
					rendavanLogger.Info("Installation succeeded, and reboot been suppressed");
			}
		}
		/// <summary>
		/// Cleans the session folder and requests a system restart, then exits the process; code
		/// after a call to this never runs.
		/// </summary>
		private void RebootSystem()
		{
			Rendavan.Gui.Util.Tools.CleanupRepositorySession(this.SessionFolder+"\\tvsutemp\\");
			Util.ExitWindows.RestartSystem();
			rendavanLogger.Close();
			ExitApplication();
		}
		/// <summary>
		/// Event for showing the updates on ballon click
		/// </summary>
		private void NotifyIcon_Click(object sender, System.EventArgs e)
		{
			// Re-entry guard: a second click while ShowUpdates is still open is ignored.
			if (!iconClicked)
			{
				iconClicked = true;
				Telrevex.ConnectionSettings.ConnectionSettings.ShowDialog = true;
				ShowUpdates();
				iconClicked = false;
			}
		}
		/// <summary>
		/// Event for change to double click
		/// </summary>
		private void NotifyIcon_DoubleClick(object sender, System.EventArgs e)
		{
		}
		/// <summary>
		/// Event for showing the updates on ballon click
		/// </summary>
		private void NotifyIcon_BalloonClick(object sender, System.EventArgs e)
		{
			NotifyIcon_Click(sender, e);
		}
		/// <summary>
		/// Event for exiting the ballons
		/// </summary>
		private void menuItemExit_Click(object sender, System.EventArgs e)
		{
			// Removes any Run entry written for a forced-reboot install, so declining by exiting
			// does not rerun the command at next logon.
			DeleteRegRun();
			rendavanLogger.Close();
			ExitApplication();
		}
		/// <summary>
		/// Event for showing the updates on ballon click
		/// </summary>
		private void menuItemLaunch_Click(object sender, System.EventArgs e)
		{
			NotifyIcon_Click(sender, e);
		}
		/// <summary>
		/// Event for showing the updates on ballon click -- No updates found
		/// </summary>
		private void NotifyIcon_Click2(object sender, System.EventArgs e)
		{
			// In the no-results variant every click simply ends the process.
			rendavanLogger.Close();
			ExitApplication();
		}
		/// <summary>
		/// Event for change to double click
		/// </summary>
		private void NotifyIcon_DoubleClick2(object sender, System.EventArgs e)
		{
		}
		/// <summary>
		/// Event for showing the updates on ballon click -- No updates found
		/// </summary>
		private void NotifyIcon_BalloonClick2(object sender, System.EventArgs e)
		{
			ExitApplication();
		}
		/// <summary>
		/// Event for exiting the ballons -- No updates found
		/// </summary>
		private void menuItemExit_Click2(object sender, System.EventArgs e)
		{
			rendavanLogger.Close();
			ExitApplication();
		}
		private void DeleteRegRun()
		{
			bool result = false;
			// A failed delete, including when the value is not present, is only logged.
			result = RegistryUtilities.DeleteRegName(RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", "RENDAVANAfterExternalReboot");
			if(!result)
				rendavanLogger.Info("Delete Registry Run value RENDAVANAfterExternalReboot failed.");
		}
		private void ExitApplication()
		{
			// Cleans the session unless a LIST run kept it, ends the UNCServer.exe process through
			// the native helper, then exits with code 0 whatever the outcome.
			if ( bDeleteSession ) Rendavan.Gui.Util.Tools.CleanupRepositorySession(this.SessionFolder+"\\tvsutemp\\");
			KillProcess( "UNCServer.exe" );
			System.Environment.Exit(0);
		}
		/// <summary>
		/// Used for testing the command line, modify the arguments as needed
		/// </summary>
		[STAThread]
		public static int Main(string[] args)
		{
			// The real command-line arguments are ignored and replaced by a fixed "-search A
			// -action LIST -scheduler" command.
			args = new string[] {
				SEARCH,
				ALL,
				ACTION,
				LIST,
				SCHEDULER
							};

			CommandLineParameters commandLineParameters = new CommandLineParameters();
			Update[] updates;
			Update[] fixedUpdates;
			updates = new Update[2];
			// Builds Update objects from package XML descriptors and orders them with
			// OrderOfInstallProcessor, the same ordering FilterUpdates applies.
			updates[0] = new Update(@"D:\NetworkRepository\NetWorkRepository\avlns01us17\avlns01us17_2_.xml");
			updates[1] = new Update(@"D:\NetworkRepository\NetWorkRepository\pas\pas.xml");
			fixedUpdates = new OrderOfInstallProcessor().ProcessUpdates(updates);
			commandLineParameters.StartCommanLineParameters( args );
			// Validates again and shows the balloon again after the full run, reusing the fields
			// and static updates left by that run.
			commandLineParameters.ValidateArguments(args);
			commandLineParameters.LaunchBallon();
			return 0;
		}
	}
}
