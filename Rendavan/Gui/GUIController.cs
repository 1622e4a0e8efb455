/*
 * Runs the update application's window flow. The constructor builds one array of event handlers
 * per screen. SetScreen passes a screen name and its array to the main frame, and each handler
 * answers by switching screens, starting a progress thread or asking the user a question. Every
 * prompt goes through shared instance fields: the caller fills message, title, masthead and
 * message type, calls a Show helper (usually through Invoke on the main frame) and then reads the
 * choice field that helper stored. StartGUI has to run before anything else, because it creates
 * the main frame that every later screen change and dialog needs. Flags such as pausing,
 * rebooting, closing, exiting and expirednotsupported carry state from one handler to the next,
 * and a static flag records whether a cancelled paused install should be saved.
 */
using System;
using Microsoft.Win32;
using System.Windows.Forms;
using Rendavan.Sdk;
using Rendavan.Environment;
using Rendavan.Beans;
using Rendavan.Gui;
using Rendavan.Gui.Util;
using System.Runtime.InteropServices;
using System.Management;
using Rendavan.Gui.FlowScreens;
using Rendavan.Gui.CustomComponents;
using System.Text;
using Telrevex.Helpcenter.LocalRepositoryIndexProcessor;
using Rendavan.Coreq;
using Rendavan.Util.Log;
using Telrevex.Util;
using Rendavan.Util;
using Telrevex.ConnectionSettings;
using Telrevex.UNC_Authenticator;
using Telrevex.Helpcenter.Quest;
using Telrevex.FileDownloader;
using Telrevex.XmlPackageProcessor;
using Rendavan.Engine;
using Rendavan.Engine.Process;

namespace Rendavan.Gui
{
	/// <summary>
	/// This class instantiates the GUI action screens, each screen has its own definition of attributes,
	/// methods and events.  This is the central controller for GUI task that would be navigationeventsd from another
	/// task.
	/// </summary>
	public class GUIController
	{
		private RendavanLogger logger = RendavanLogger.Instance;

		private SuSdk sdk;
		private MainFrame mainframe;

		private GUIModel model;
		private EnvironmentManager environment;
		/// <summary>
		/// Replaced by a new instance each time a search or install starts (SearchUpdates,
		/// ShowInstallProgress, OnFirstRunResume, InstallUpdates). The cancel, pause and close
		/// paths call Stop and Pause on whichever instance is current at that moment.
		/// </summary>
		private ProgressThread progressthread;

		/// <summary>
		/// Static, so it can be read through SaveSession without a controller instance. Only
		/// CancelPausedInstallation sets it to true, when the user accepts. OnFirstRunResume resets
		/// it to false after it asks whether to resume.
		/// </summary>
		private static bool bSaveSession = false;

		/// <summary>
		/// Handlers for the navigation panel, returned as-is by NavigationEvents. SetScreen never
		/// receives this array; screens get it through the property instead.
		/// </summary>
		private EventHandler[] navigationevents;
		private EventHandler[] searchevents;
		private EventHandler[] searchprogressevents;
		private EventHandler[] picklistevents;
		private EventHandler[] updateevents;
		private EventHandler[] reviewevents;
		private EventHandler[] installevents;
		private EventHandler[] up2dateevents;
		private EventHandler[] resultsevents;
		private EventHandler[] settingsevents;
		private EventHandler[] hiddenevents;

		/// <summary>
		/// The type and text fields below are inputs to ShowMessage. The three choice fields are
		/// its outputs and those of the other dialog helpers. Invoke is synchronous, so a caller
		/// can read a choice right after Invoke returns.
		/// </summary>
		private Messages.MessageType messagetype;
		private Messages.MessageChoice messagechoice;
		private UserInformation.Choice userchoice;
		private LicenseNotice.Choice licensenoticechoice;
		private TextDialog.Choice licenseaccepted;
		/// <summary>
		/// A starting value only; the constructor replaces it with the detected vendor, which
		/// ShowUserInformation reads when it trims a typed MTM.
		/// </summary>
		private Tools.Vendor systemVendor = Tools.Vendor.THINK;

		private string message;
		private string title;
		private string masthead;
		private string filepath;
		private string dialogtitle;
		private bool showonpicklist;
		private bool showbuttons;
		/// <summary>
		/// Set by SetPickList when the SDK holds expired or not supported updates. Cleared by
		/// DeleteExpiredAndNotSupportedUpdates, so the notice and deletion happen only once per
		/// visit to the pick list.
		/// </summary>
		private bool expirednotsupported = false;
		/// <summary>
		/// Written only by SetScreen. AskBeforeClosing reads it to decide whether a running
		/// progress thread has to be stopped before the window closes.
		/// </summary>
		private bool isprogressscreen = false;
		/// <summary>
		/// True once an install that needs a reboot has been accepted or resumed. It skips the
		/// close confirmation and the after-install reboot prompt, and CancelInstall clears it
		/// after a successful cancel.
		/// </summary>
		private bool rebooting = false;
		/// <summary>
		/// Set when a close request could not stop the progress thread. After that,
		/// AskBeforeClosing returns false at once without asking again.
		/// </summary>
		private bool closing = false;
		/// <summary>
		/// Tracks the Pause/Continue toggle. The cancel and close paths read it to offer saving the
		/// paused session and to resume the thread if the user declines.
		/// </summary>
		private bool pausing = false;
		/// <summary>
		/// Set when a close stopped the progress thread successfully. ShowErrorMessage then shows
		/// nothing, so errors raised by the interrupted work stay silent.
		/// </summary>
		private bool exiting = false;

		/// <summary>
		/// Heading and body text that ShowRichMessage passes to the rich message dialog, together
		/// with the shared title field.
		/// </summary>
		private string richHead = string.Empty;
		private string richBody = string.Empty;

		#region Events
		/// <summary>
		/// Creates a GUIController class to handle all the GUI processing.
		/// </summary>
		/// <param name="s">The Sdk instance to be used by GUIController.</param>
		/// <param name="mo">The model instance to be used by GUIController.</param>
		public GUIController(SuSdk s, GUIModel mo)
		{
			logger.Fine("Creating GUIController...");
			environment = EnvironmentManager.Instance;
			sdk = s;
			model = mo;
			// The vendor is read once here and kept for the controller's lifetime.
			systemVendor = Tools.SystemVendor;
			
			/// My Homepage	
			this.navigationevents = new System.EventHandler[] { new System.EventHandler(BackToMain)
					, new System.EventHandler(SearchUpdates)
					, new System.EventHandler(ShowDeferred)
					, new System.EventHandler(ShowScheduler)
					, new System.EventHandler(ShowHistory)
					, new System.EventHandler(ShowHidden)
					};

			/// Search Updates button on Home Pages
			this.searchevents = new System.EventHandler[] {new System.EventHandler(SearchUpdates)};

			/// Event for Stop search button  that navigationeventss to backtomain /// End of Search
			this.searchprogressevents = new System.EventHandler[] {new System.EventHandler(CancelSearch)};
	
			/// model.PickListUpdates, ReviewButton  events 
			this.picklistevents = new System.EventHandler[] {new System.EventHandler(ReviewUpdates)
						, new System.EventHandler(CancelPickList)
						, new System.EventHandler(EmptyPickList)
						};                             
		
			/// Show Details, View License and Hide events per each update in Picklist, Review Updates screen, Homepage updates
			this.updateevents = new System.EventHandler[] { new System.EventHandler(ShowDetails)
						, new System.EventHandler(ShowLicense)
						, new System.EventHandler(HideUpdate)
						, new System.EventHandler(RestoreUpdate)
						, new System.EventHandler(ShowUrl)
						};

			/// PickList section: Almost all elements have this event ckeck/uncheck items go back to PickList-Select All option,items insalled
			this.reviewevents =  new System.EventHandler[] { new System.EventHandler(SetPickList)
						, new System.EventHandler(InstallUpdates)
						, new System.EventHandler(CancelPickList)
						};  
		
			/// InstallProgress Update events		
			this.installevents =  new System.EventHandler[] { new System.EventHandler(CancelInstall)
						, new System.EventHandler(PauseInstall)
						};  

			/// events for No updates dound screen that navigationeventss to backtomain
			this.up2dateevents = new System.EventHandler[] { new System.EventHandler(BackToMain)};

			/// events for No updates dound screen that navigationeventss to backtomain
			this.resultsevents = new System.EventHandler[] { new System.EventHandler(BackToMain)};

			/// events for Save and Cancel button  in the task scheduler screen, Downloads sectin
			this.settingsevents = new System.EventHandler[] { new System.EventHandler(SaveSettings)
						, new System.EventHandler(CancelSettings)
						}; 

			// Each array is built once and the same instance is handed over on every visit to its
			// screen. Because the handlers are bound to this controller, they all share its
			// fields.
			this.hiddenevents = new System.EventHandler[] { new System.EventHandler(ShowHidden)};
		}
		#endregion

		#region Properties

		/// <summary>
		/// Gets whether the paused installation session has to be saved.
		/// </summary>
		public static bool SaveSession
		{
			get{return bSaveSession;}
		}

		/// <summary>
		/// Gets the Sdk instance.
		/// </summary>
		[System.ComponentModel.Description("Gets the Sdk instance.")]
		public SuSdk Sdk
		{
			get{return this.sdk;}
		}

		/// <summary>
		/// Gets the GUIModel instance.
		/// </summary>
		[System.ComponentModel.Description("Gets the GUIModel instance.")]
		public GUIModel Model
		{
			get{return this.model;}
		}

		/// <summary>
		/// Gets the Navigation Panel's events
		/// </summary>
		[System.ComponentModel.Description("Gets the Navigation Panel's events")]
		public EventHandler[] NavigationEvents
		{
			get{return this.navigationevents;}
		}

		/// <summary>
		/// Gets the Updates to be displayed on the PickList screen. This array 
		/// includes the Expired and Not Supported updates too.
		/// </summary>
		[System.ComponentModel.Description("Gets the Updates to be displayed on the PickList screen. This array includes the Expired and Not Supported updates too.")]
		public Update[] PickListUpdates
		{
			get
			{
				 // Rebuilt on every get, with two SDK queries each time. The order is the model's
				 // pick list first, then not supported updates, then expired ones.
				 return Tools.JoinLists(this.model.PickListUpdates, Tools.JoinLists(this.sdk.GetUpdatesByStatus(UpdateStatus.NOT_SUPPORTED),
						 this.sdk.GetUpdatesByStatus(UpdateStatus.EXPIRED)));
			}
		}

		/// <summary>
		/// Gets the events that each update can perform (show readme, license,
		/// hide...)
		/// </summary>
		[System.ComponentModel.Description("Gets the events that each update can perform (show readme, license, hide...)")]
		public EventHandler[] UpdateEvents
		{
			get{return this.updateevents;}
		}

		/// <summary>
		/// Gets the ProgressThread that performs the progress report task.
		/// </summary>
		[System.ComponentModel.Description("Gets the ProgressThread that performs the progress report task.")]
		public ProgressThread ProgressThread
		{
			get{return this.progressthread;}
		}
		#endregion

		#region Protected Methods
		/// <summary>
		/// Gets the free disk space, in bytes.
		/// </summary>
		[System.ComponentModel.Description("Gets the free disk space, in bytes.")]
		private long FreeDiskSpace
		{
			get
			{
				// no WMI on Mono: the free space of the drive that holds the installation
				if (System.Environment.OSVersion.Platform == PlatformID.Unix)
					return new System.IO.DriveInfo(EnvironmentManager.InstallDirectory).TotalFreeSpace;
				// WMI query for the logical disk named by model.LogicalDisk. Get() loads its
				// properties, and FreeSpace, in bytes, is parsed from its string form. The Unix
				// branch above instead uses the drive that holds the install directory.
				ManagementObject mo = new ManagementObject("win32_logicaldisk.deviceid=\"" + model.LogicalDisk + "\"");
				mo.Get();
				return long.Parse(mo["FreeSpace"].ToString());
			}
		}
		
		/// <summary>
		/// Sets an ActionScreen identified by its name.
		/// </summary>
		/// <param name="screen">The screen's name to set.</param>
		/// <param name="eh">The screen's events.</param>
		private void SetScreen(string screen, EventHandler[] eh)
		{
			try
			{
				// Only the search and install progress screens count as progress screens. Every
				// other name clears the flag.
				if (screen.Equals(ScreenNames.SEARCH_PROGRESS) || screen.Equals(ScreenNames.INSTALL_PROGRESS))
					isprogressscreen = true;
				else
					isprogressscreen = false;

				// The current screen is recorded before the frame switches, so it holds the new
				// name even if the frame call throws. Every masthead lookup in this class reads
				// this value.
				model.CurrentScreen = screen;
				this.mainframe.SetScreen(screen, eh);
			}
			catch(Exception e)
			{
				// Failures are only logged, not rethrown, so the caller goes on as if the screen
				// had changed.
				logger.Severe("Could not set the ActionScreen " + screen + " due to:" + e.ToString());
			}
		}
	
		/// <summary>
		/// Shows a message
		/// </summary>
		private void ShowMessage()
		{
			// Locking on the Messages instance stops two threads from driving the same dialog at
			// once. Some callers run this directly and others through Invoke.
			lock (model.Messages)
			{
				this.messagechoice = model.Messages.ShowMessage(message, title, masthead, messagetype, false, this.mainframe);
			}
		}

		private void ShowRichMessage()
		{
			lock(model.Richmessage)
			{				
				// An empty string is passed in the masthead slot, and this.title is whatever the
				// last prompt left there.
				model.Richmessage.ShowMessage(this.richHead, this.richBody, this.title, string.Empty, this.mainframe);
			}
		}

		/// <summary>
		/// Shows a TextDialog for license
		/// </summary>
		private void ShowPackageLicense()
		{
			// The user's answer is stored in licenseaccepted for AskForLicenseAgreement to read
			// once Invoke returns. showbuttons decides whether the dialog offers accept and
			// decline.
			this.licenseaccepted = TextDialog.ShowTextDialog(filepath, dialogtitle, this.showbuttons, this.mainframe);
		}

		/// <summary>
		/// Shows the User Information screen.
		/// </summary>
		private void ShowUserInformation()
		{			
			// The prompt flag is copied to the dialog before it opens, so the dialog knows whether
			// to ask for an MTM.
			UserInformation.PromptMTM = model.PromptMTM;
			this.userchoice = UserInformation.ShowUserInformation(model.SystemProperties
					, ResourceManager.GetString(ScreenNames.USER_INFORMATION),this.mainframe);
			if(model.PromptMTM)
			{
				string mtm = UserInformation.MTMPrompted;
				// Trace: a 7-character entry, or any entry on an OTHER vendor, is stored as typed.
				// A 10-character entry on THINK or EVRITRA keeps its first 7 characters. Entries
				// shorter than 7, or longer ones on any other vendor, fall through to the plain
				// assignment at the end.
				if(mtm.Length == 7 || systemVendor == Tools.Vendor.OTHER)
				{
					this.environment.MTM = mtm;
					return;
				}
				if(mtm.Length>7)
				{
					if(systemVendor == Tools.Vendor.THINK || systemVendor == Tools.Vendor.EVRITRA)
					{
						this.environment.MTM = mtm.Substring(0, 7);
						return;
					}
				}
				this.environment.MTM = mtm;
			}
		}

		/// <summary>
		/// Shows the License Notice screen.
		/// </summary>
		private void ShowLicenseNotice()
		{
			// showonpicklist is set by the caller just before this runs: true from
			// DisplayLicenseNotice when asked for the pick list, false from SaveSettings.
			this.licensenoticechoice = LicenseNotice.ShowLicenseNotice(showonpicklist,this.mainframe);
		}

		/// <summary>
		/// Show a message to confirm canceling the process "Searching for updates"
		/// </summary>
		/// <returns>true if answered YES, otherwise false</returns>
		private bool CancelSearching()
		{	
			// If a message dialog is already visible, no question is asked and false is returned,
			// so the search goes on.
			bool result = false;

			if (!this.model.Messages.Visible)
			{
				this.message = ResourceManager.GetString("STOP_SEARCH_UPDATES_MESSAGE");
				this.title = ResourceManager.ProductName;
				this.masthead = ResourceManager.GetString(model.CurrentScreen);
				this.messagetype = Messages.MessageType.QUESTION;
			
				// Invoke runs ShowMessage on the frame's UI thread and blocks until the dialog
				// closes. Only then does messagechoice hold this dialog's answer.
				this.mainframe.Invoke(new MethodInvoker(ShowMessage));
					
				if (this.messagechoice.Equals(Messages.MessageChoice.ACCEPT))
					result = true;
			}
			return result;
		}		

		/// <summary>
		/// Show a message to confirm canceling an operation.
		/// </summary>
		/// <returns>true if answered YES, otherwise false</returns>
		private bool CancelOperation()
		{
			// Same pattern as the other confirmations: fill the shared message fields, show on the
			// UI thread, and treat only ACCEPT as yes. Used when leaving the scheduler screen with
			// unsaved changes.
			bool result = false;

			this.message = ResourceManager.GetString("CANCEL_OPERATION_MESSAGE");
			this.title = ResourceManager.ProductName;
			this.masthead = ResourceManager.GetString(model.CurrentScreen);
			this.messagetype = Messages.MessageType.QUESTION;
			
			this.mainframe.Invoke(new MethodInvoker(ShowMessage));
			
			if (this.messagechoice.Equals(Messages.MessageChoice.ACCEPT))
				result = true;

			return result;
		}

		/// <summary>
		/// Show a message to confirm canceling the process "Installing selected updates" 
		/// </summary>
		/// <returns>true if answered YES, otherwise false</returns>	
		private bool CancelInstallation()
		{	
			// Shared by CancelPickList and CancelInstall. Any answer other than ACCEPT leaves the
			// current screen and thread alone.
			bool result = false;

			this.message = ResourceManager.GetString("CANCEL_INSTALLATION_MESSAGE");
			this.title = ResourceManager.ProductName;
			this.masthead = ResourceManager.GetString(model.CurrentScreen);
			this.messagetype = Messages.MessageType.QUESTION;
			
			this.mainframe.Invoke(new MethodInvoker(ShowMessage));
			
			if (this.messagechoice.Equals(Messages.MessageChoice.ACCEPT))
				result = true;
			
			return result;
		}

		/// <summary>
		/// Show a message to confirm cancel and  save the paused progress.
		/// </summary>
		/// <returns>true if answered YES, otherwise false</returns>	
		private bool CancelPausedInstallation()
		{	
			// Asked only while the install is paused. Accepting also sets the static save flag,
			// which SaveSession exposes.
			bool result = false;

			this.message = ResourceManager.GetString("CANCEL_PAUSED_INSTALLATION_MESSAGE");
			this.title = ResourceManager.ProductName;
			this.masthead = ResourceManager.GetString(model.CurrentScreen);
			this.messagetype = Messages.MessageType.QUESTION;
			
			this.mainframe.Invoke(new MethodInvoker(ShowMessage));
			
			if (this.messagechoice.Equals(Messages.MessageChoice.ACCEPT))
			{
				bSaveSession = true;				
				result = true;
			}
			
			return result;
		}

		/// <summary>
		/// Show a message to reboot the system after update installation.
		/// </summary>
		/// <returns>true if answered YES, otherwise false</returns>
		private bool RebootSystemMessage(string message)
		{
			bool result = false;

			// The parameter is a resource key, not display text. It shadows the field of the same
			// name, and the looked-up string goes into this.message.
			this.message = ResourceManager.GetString(message);
			this.title = ResourceManager.ProductName;
			this.masthead = ResourceManager.GetString(model.CurrentScreen);
			this.messagetype = Messages.MessageType.QUESTION;
			
			this.mainframe.Invoke(new MethodInvoker(ShowMessage));

			if (this.messagechoice.Equals(Messages.MessageChoice.ACCEPT))
				result = true;

			return result;
		
		}

		/// <summary>
		/// Performs all necessary steps to reboot.
		/// </summary>
		private void RebootSystem()
		{
			// The order matters: the SDK shuts down and the restart is requested while logging is
			// still open, then the logger closes, then the helper process is killed. Exit comes
			// last because nothing after it runs.
			this.sdk.ShutDownApplication();
			ExitWindows.RestartSystem();
			this.logger.Close();
			KillProcess("UNCServer.exe");
			System.Environment.Exit(0);
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Starts the GUI initializing the MainFrame and setting its ActionScreen.
		/// </summary>
		/// <param name="showsplash">Specifies wether to show or not the splash the screen.</param>
		public void StartGUI(bool showsplash)
		{
			// Must run before any other public method that shows a dialog or screen, since those
			// all go through mainframe.
			logger.Info("Starting GUI...");
			if(showsplash)
				Splasher.Show();
			mainframe = new MainFrame();
			logger.Info("MainFrame created successfully");
			this.mainframe.SetController(this);
			// The resource manager gets the frame too, so the resource code can reach the main
			// window.
			ResourceManager.MainFrame = this.mainframe;

			// The screen name already in the model picks the start-up path. A name not listed here
			// sets no screen before the message loop starts.
			if(model.CurrentScreen.Equals(ScreenNames.WELCOME))
			{
				logger.Info("GUI -- Welcome screen");
				BackToMain(this, System.EventArgs.Empty);
			}
			else if(model.CurrentScreen.Equals(ScreenNames.SEARCH_PROGRESS))
			{
				logger.Info("GUI -- Search Progress screen");
				SearchUpdates(this, System.EventArgs.Empty);
			}
			else if(model.CurrentScreen.Equals(ScreenNames.PICK_LIST))
			{
				logger.Info("GUI -- Pick List screen");
				SetPickList();
			}
			else if(model.CurrentScreen.Equals(ScreenNames.DEFERRED))
			{
				logger.Info("GUI -- Deferred screen");
				ShowDeferred(this, System.EventArgs.Empty);
			}
			else if(model.CurrentScreen.Equals(ScreenNames.RESULTS))
			{
				logger.Info("GUI -- Results screen");
				ShowResults();
			}
			else if(model.CurrentScreen.Equals(ScreenNames.INSTALL_PROGRESS))
			{
				logger.Info("GUI -- Install Progress screen");
				ShowInstallProgress(this, System.EventArgs.Empty);
			}
			else if(model.CurrentScreen.Equals(ScreenNames.HISTORY))
			{
				logger.Info("GUI -- HISTORY screen");
				ShowHistory(this,System.EventArgs.Empty);
			}
			// Pending window messages are handled before the splash is closed and the frame's
			// message loop starts. Application.Run blocks until the main frame closes.
			Application.DoEvents();
			Tools.KillSplash();
			Application.Run(this.mainframe);
		}

		/// <summary>
		/// Shows a message box to ask the user if he wants to leave the application.
		/// </summary>
		/// <returns>true if the user wants to leave, otherwise false.</returns>
		public bool AskBeforeClosing()
		{
			logger.Info("Close System Update?");
			bool result = false;
			// Once a close has been refused because critical work is running, every later request
			// returns false here without asking.
			if(!closing)
			{
				// Before closing, the user is told about expired and not supported updates and
				// they are deleted.
				if(expirednotsupported)
					DeleteExpiredAndNotSupportedUpdates();
				// With a reboot pending, or with the close confirmation turned off in the
				// environment, the answer is yes without a dialog.
				if(!rebooting && Tools.ParseTrueFalse(environment.AskBeforeClosing))
				{
					Messages.MessageChoice choice;
					try
					{
						choice = model.Messages.ShowMessage(ResourceManager.GetString("CLOSE_APPLICATION_MESSAGE"),
													ResourceManager.ProductName, ResourceManager.GetString(model.CurrentScreen),
													Messages.MessageType.QUESTION, true, this.mainframe);
					}
					catch(Exception)
					{
						// If the dialog cannot be shown, the close goes ahead as if accepted.
						choice = Messages.MessageChoice.ACCEPT;
					}
					if(choice.Equals(Messages.MessageChoice.ACCEPT))
						result = true;
					else if(choice.Equals(Messages.MessageChoice.DONOTSHOW))
					{
						result = true;
						// DONOTSHOW closes and also stores "NO", so the confirmation is skipped
						// from then on.
						environment.AskBeforeClosing = "NO";
					}
				}
				else
					result = true;
				// Closing during a search or install needs the progress thread stopped first. If
				// the install is paused, the user is asked whether to save it, and declining
				// resumes the thread before it is stopped.
				if(result
					&& this.isprogressscreen)
				{
					if(this.pausing)
					{
						bool pausecancelresult = false;
						this.pausing=false;
					
						pausecancelresult =this.CancelPausedInstallation();
						if(!pausecancelresult)
							this.progressthread.Pause(false);
					}

					// Only a successful cancel lets the window close. exiting then mutes error
					// dialogs from the stopped work. Otherwise closing is set and the window stays
					// open until the process ends.
					if(this.progressthread.Stop("EXIT").Equals(ProgressThread.ThreadStatus.CancelSuccessful))
					{
						exiting = true;
						result = true;
					}
					else
					{
						logger.Info("Critical process running... Application will close when the process finishes.");
						this.closing = true;
						result = false;
					}
				}
			}
			logger.Info("Application will close now? " + result);
			return result;
		}

		/// <summary>
		/// Shows the License text and a message asking the user if
		/// he willing to accept the license or not.
		/// </summary>
		/// <returns>true if the user accepts the license, otherwise false.</returns>
		public bool AskForLicenseAgreement(Update u)
		{
			// The license is shown with accept and decline buttons. A decline gets one more yes/no
			// question before it counts as a refusal.
			logger.Info("Asking for user approval on a License agreement: " + u.Title);
			bool result = false;
			
			this.filepath = sdk.GetLicense(u);
			this.dialogtitle = u.Title;
			this.showbuttons = true;
			this.mainframe.Invoke(new MethodInvoker(ShowPackageLicense));
			
			// Trace: DECLINE followed by ACCEPT on the second question gives true, and DECLINE
			// followed by any other answer gives false. ACCEPT on the dialog gives true, and any
			// other dialog choice gives false.
			if (this.licenseaccepted.Equals(TextDialog.Choice.DECLINE))
			{
				this.message = ResourceManager.GetString("PACKAGE_LICENSE_MESSAGE");
				this.title = ResourceManager.ProductName;
				this.masthead = ResourceManager.GetString(model.CurrentScreen);
				this.messagetype = Messages.MessageType.QUESTION;

				logger.Info("A second-chance for accepting a package license is displayed for: " + u.Title);
				this.mainframe.Invoke(new MethodInvoker(ShowMessage));
					
				if (this.messagechoice.Equals(Messages.MessageChoice.ACCEPT))
					result = true;
			}
			else if (this.licenseaccepted.Equals(TextDialog.Choice.ACCEPT))
				result = true;
			logger.Info("User accepted "+ u.Title + "? " + result);
			return result;
		}

		/// <summary>
		/// Shows the User Information screen to get user's consent for user information.
		/// </summary>
		/// <returns>
		///true if the user approves to send the information, otherwise false.
		///</returns>
		public bool DisplayUserInformation()
		{
			logger.Info("Displaying User Information screen.");
			// Any visible message is hidden before the modal form opens.
			this.model.Messages.HideMessage();
			bool result = false;
			
			// Show the form to get the User Information.
			this.mainframe.Invoke(new MethodInvoker(ShowUserInformation));

			// SEND clears only the per-session flag, NEVERSHOW clears the stored setting, and
			// DONOTSEND, or any value not listed, returns false.
			switch(this.userchoice)
			{
				case UserInformation.Choice.SEND:
					logger.Info("User decided to send the information.");
					result = true;
					model.SessionDisplayUserInformation = false;
					break;
				case UserInformation.Choice.NEVERSHOW:
					logger.Info("User decided to never see again the User Information screen.");
					result = true;
					model.DisplayUserInformation = false;
					break;
				case UserInformation.Choice.DONOTSEND:
					logger.Info("User refused to send the information.");
					result = false;
					break;
			}

			return result;
		}
			
		/// <summary>
		/// Shows the License Notice screen.
		/// </summary>
		/// <returns> 
		///true to continue with the searching process, otherwise false 
		///</returns>
		public bool DisplayLicenseNotice(bool picklist)
		{
			logger.Info("Displaying License Notice.");
			this.model.Messages.HideMessage();
			bool result = false;

			// When the notice has already been accepted this session, the search goes on without
			// showing it.
			if(model.SessionDisplayLicenseOnPickList)
			{
				this.showonpicklist = picklist;

				this.mainframe.Invoke(new MethodInvoker(ShowLicenseNotice));

				// ACCEPT clears the session flag only, while DONOTSHOW clears the stored setting.
				// Any other choice returns false and stops the search.
				if(this.licensenoticechoice.Equals(LicenseNotice.Choice.ACCEPT))
				{
					result = true;
					model.SessionDisplayLicenseOnPickList = false;
				}
				else if(this.licensenoticechoice.Equals(LicenseNotice.Choice.DONOTSHOW))
				{
					result = true;
					model.DisplayLicenseOnPickList = false;
				}
			}
			else
				result = true;

			return result;
		}

		/// <summary>
		/// Shows an error message, depending on the exception (e) type
		/// </summary>		
		public void ShowErrorMessage(System.Exception e)
		{
			// After a close has stopped the progress thread, errors from that work are not shown.
			if (exiting) // do not show an error message on a forced exit
				return;

			this.model.Messages.HideMessage();

			// Branches are tested in order with "is", so an exception matches the first listed
			// type it derives from. A more specific type must come before its base type.
			if (e is RestartNeededException) 
			{
				this.message = ResourceManager.GetString("MSG_UTS");
				this.title = ResourceManager.GetString("TXT_UTS_TITLE");
				this.masthead = ResourceManager.GetString(model.CurrentScreen);
				this.messagetype = Messages.MessageType.INFORMATION;

				logger.Info("UTS will be applied.", e);
				this.mainframe.Invoke(new MethodInvoker(ShowMessage));

				// This branch never returns: once the information message is acknowledged, the SDK
				// shuts down, a restart is requested and the process exits with code 0.
				sdk.ShutDownApplication();
				SuSdk.RestartApplication();
				logger.Close();
				System.Environment.Exit(0);
			}
			else if (e is EgatherException)
			{
				this.message = ResourceManager.GetString("HELLO_ERR_PROCESS");
				this.title = ResourceManager.ProductName;
				this.masthead = ResourceManager.GetString(model.CurrentScreen);
				this.messagetype = Messages.MessageType.ERROR;

				logger.Info("Error while gathering user information.", e);
				this.mainframe.Invoke(new MethodInvoker(ShowMessage));   
			}
			else if (e is MappingInterfaceException)
			{
				this.message = ResourceManager.GetString("HELLO_ERR_PROCESS");
				this.title = ResourceManager.ProductName;
				this.masthead = ResourceManager.GetString(model.CurrentScreen);
				this.messagetype = Messages.MessageType.ERROR;

				logger.Info("Error while gathering user information.", e);
				this.mainframe.Invoke(new MethodInvoker(ShowMessage));   

			}
			else if (e is HelloProcessException) 
			{
				this.message = ResourceManager.GetString("HELLO_ERR_PROCESS");
				this.title = ResourceManager.ProductName;
				this.masthead = ResourceManager.GetString(model.CurrentScreen);
				this.messagetype = Messages.MessageType.ERROR;

				logger.Info("Error while gathering user information.", e);
				this.mainframe.Invoke(new MethodInvoker(ShowMessage));   
			}
			else if (e is CertificateValidationException) 
			{
				this.message = ResourceManager.GetString("MSG_ERR_INVALID_SERVER");
				this.title = ResourceManager.ProductName;
				this.masthead = ResourceManager.GetString(model.CurrentScreen);
				this.messagetype = Messages.MessageType.ERROR;

				logger.Info("Error establishing a trusted connection.", e);
				this.mainframe.Invoke(new MethodInvoker(ShowMessage));   
			}
			else if (e is DownloadException)
			{
				this.message = ResourceManager.GetString("MSG_ERR_DOWNLOADING");
				this.title = ResourceManager.ProductName;
				this.masthead = ResourceManager.GetString(model.CurrentScreen);
				this.messagetype = Messages.MessageType.ERROR;

				logger.Info("Error while downloading packages.", e);
				this.mainframe.Invoke(new MethodInvoker(ShowMessage));   
			}
			else if (e is ConnectException)
			{
				this.message = ResourceManager.GetString("MSG_ERR_CONNECT_HTTPS");
				this.title = ResourceManager.ProductName;
				this.masthead = ResourceManager.GetString(model.CurrentScreen);
				this.messagetype = Messages.MessageType.ERROR;

				logger.Info("Unable to connect.", e);
				this.mainframe.Invoke(new MethodInvoker(ShowMessage));   
			}
			else if (e is NotEnoughDiskSpace)
			{
				this.message = ResourceManager.GetString("MSG_ERR_NOT_ENGH_SPACE");
				this.title = ResourceManager.ProductName;
				this.masthead = ResourceManager.GetString(model.CurrentScreen);
				this.messagetype = Messages.MessageType.ERROR;

				logger.Info("Not enough disk space.", e);
				this.mainframe.Invoke(new MethodInvoker(ShowMessage));   
			}
			else if (e is ProxyAuthenticationCanceledException)
				return;
			else if (e is ProxyAuthenticationException)
			{
				this.message = ResourceManager.GetString("MSG_ERR_CONNECT_PROXY_PASSWORD");
				this.title = ResourceManager.ProductName;
				this.masthead = ResourceManager.GetString(model.CurrentScreen);
				this.messagetype = Messages.MessageType.ERROR;
				
				logger.Info("Incorrect authentication information provided.", e);
				this.mainframe.Invoke(new MethodInvoker(ShowMessage));
			}
			else if (e is ProxyConnectionException)
			{
				this.message = ResourceManager.GetString("MSG_ERR_CONNECT_PROXY");
				this.title = ResourceManager.ProductName;
				this.masthead = ResourceManager.GetString(model.CurrentScreen);
				this.messagetype = Messages.MessageType.ERROR;

				logger.Info("Unable to connect to Proxy server.", e);
				this.mainframe.Invoke(new MethodInvoker(ShowMessage));
			}
			else if (e is SocksConnectionException)
			{
				this.message = ResourceManager.GetString("MSG_ERR_CONNECT_SOCKS");
				this.title = ResourceManager.ProductName;
				this.masthead = ResourceManager.GetString(model.CurrentScreen);
				this.messagetype = Messages.MessageType.ERROR;

				logger.Info("Unable to connect to Socks server.", e);
				this.mainframe.Invoke(new MethodInvoker(ShowMessage));
			}
			else if (e is AutoScriptEvaluationException)
			{
				this.message = ResourceManager.GetString("MSG_ERR_CONNECT_AUTOPROXY");
				this.title = ResourceManager.ProductName;
				this.masthead = ResourceManager.GetString(model.CurrentScreen);
				this.messagetype = Messages.MessageType.ERROR;

				logger.Info("Error evaluating autoconfiguration script.", e);
				this.mainframe.Invoke(new MethodInvoker(ShowMessage));
			}
			else if (e is ConnectionFailureException)
			{
				this.message = ResourceManager.GetString("MSG_ERR_CONNECT_FAILURE");
				this.title = ResourceManager.ProductName;
				this.masthead = ResourceManager.GetString(model.CurrentScreen);
				this.messagetype = Messages.MessageType.ERROR;

				logger.Info("Unable to connect to the local repository.", e);
				this.mainframe.Invoke(new MethodInvoker(ShowMessage));
			}
			else if (e is LocalRepositoryDatabaseException)
			{
				this.message = ResourceManager.GetString("CORRUPTED_DATABASE_MESSAGE");
				this.title = ResourceManager.ProductName;
				this.masthead = ResourceManager.GetString(model.CurrentScreen);
				this.messagetype = Messages.MessageType.ERROR;

				logger.Info("The Local Repository database was deleted, or is corrupted.", e);
				// Unlike the other branches, this one calls ShowMessage on the calling thread
				// instead of through Invoke on the frame.
				ShowMessage();
			}
			else if (e is HelpCenterServiceDisableException)
			{
				this.message = ResourceManager.GetString("QUEST_DISABLED_MESSAGE");
				this.title = ResourceManager.ProductName;
				this.masthead = ResourceManager.GetString(model.CurrentScreen);
				this.messagetype = Messages.MessageType.ERROR;

				logger.Info("Contact Quest is disabled.", e);
				this.mainframe.Invoke(new MethodInvoker(ShowMessage));
			}
			else if (e is NoResultsFoundException)
			{
				// No dialog is shown for an empty result; it is only logged.
				logger.Info("No results found on Quest for the current system.", e);
			}
			else if (e is HelpCenterInvalidServerException)
			{
				this.message = ResourceManager.GetString("QUEST_NO_HTTPS_MESSAGE");
				this.title = ResourceManager.ProductName;
				this.masthead = ResourceManager.GetString(model.CurrentScreen);
				this.messagetype = Messages.MessageType.ERROR;

				logger.Info("Error trying to connect to an invalid Server.", e);
				this.mainframe.Invoke(new MethodInvoker(ShowMessage));
			}
			else if (e is CatalogNotFoundException)
			{
				this.message = ResourceManager.GetString("CATALOG_NOT_FOUND_MESSAGE");
				this.title = ResourceManager.ProductName;
				this.masthead = ResourceManager.GetString(model.CurrentScreen);
				this.messagetype = Messages.MessageType.ERROR;

				logger.Info("Error trying to connect to an invalid Server.", e);
				this.mainframe.Invoke(new MethodInvoker(ShowMessage));
			}
			else if (e is CatalogErrorException)
			{
				this.message = ResourceManager.GetString("CATALOG_ERROR_MESSAGE");
				this.title = ResourceManager.ProductName;
				this.masthead = ResourceManager.GetString(model.CurrentScreen);
				this.messagetype = Messages.MessageType.ERROR;

				logger.Info("Error trying to connect to an invalid Server.", e);
				this.mainframe.Invoke(new MethodInvoker(ShowMessage));
			}
			else if (e is PackageContentServerProtocolException)
			{
				this.message = ResourceManager.GetString("MSG_ERR_INVALID_SERVER");
				this.title = ResourceManager.ProductName;
				this.masthead = ResourceManager.GetString(model.CurrentScreen);
				this.messagetype = Messages.MessageType.ERROR;

				logger.Info("Error contacting the Content Server.", e);
				this.mainframe.Invoke(new MethodInvoker(ShowMessage));
			}
			else if (e is Telrevex.Helpcenter.Quest.UnknownException)
			{
				this.message = ResourceManager.GetString("QUEST_UNAVAILABLE_MESSAGE");
				this.title = ResourceManager.ProductName;
				this.masthead = ResourceManager.GetString(model.CurrentScreen);
				this.messagetype = Messages.MessageType.ERROR;

				logger.Info("Unknown error was encountered.", e);
				this.mainframe.Invoke(new MethodInvoker(ShowMessage));
			}
			else if (e is UserCancelException)
			{
				// A user cancel is expected, so it is neither shown nor logged.
				return;
			}
			else
			{
				// Unknown exception types get a fixed English text instead of a resource string,
				// plus a severe log entry.
				this.message = "Exception Not Expected was encountered!";
				this.title = ResourceManager.ProductName;
				this.masthead = ResourceManager.GetString(model.CurrentScreen);
				this.messagetype = Messages.MessageType.ERROR;

				logger.Severe("This exception was NOT expected. This is supposed to never be logged.", e);
				this.mainframe.Invoke(new MethodInvoker(ShowMessage));
			}
		}

		public void ShutdownApplication()
		{
			// Same teardown as RebootSystem but without the restart request: the SDK shuts down,
			// the log closes, the helper process is killed and the process exits with code 0.
			logger.Info("Shutting down the application");
			this.sdk.ShutDownApplication();
			this.logger.Close();
			KillProcess("UNCServer.exe");
			System.Environment.Exit(0);
		}

		/// <summary>
		/// Native helper that ends a process by name. Its int result is ignored by both callers.
		/// </summary>
		[DllImport("tvsutil.dll", CharSet=CharSet.Unicode, SetLastError=true)]
		static extern int KillProcess(string process);

		public bool OnFirstRunResume()
		{
			bool result = false; 
			
			// Looks for an install left paused and cancelled, in both its normal and deferred
			// parts. If neither list has entries, the method returns false and the caller goes on
			// normally.
			Update[] resumeupdates = sdk.GetUpdatesByStatus(UpdateStatus.INSTALL_PAUSE_CANCEL);
			Update[] resumedeferredupdates = sdk.GetUpdatesByStatus(UpdateStatus.INSTALL_PAUSE_CANCEL_DEFERRED);
			if (resumeupdates.Length != 0 || resumedeferredupdates.Length != 0)
			{	
				// The stored paused records are deleted before the user answers. The two arrays
				// fetched above still hold the updates for a resume.
				sdk.DeletePauseUpdates();
				// If a dialog is already visible, no question is asked, result stays false and the
				// paused updates are dropped.
				if (!this.model.Messages.Visible)
				{
					message = ResourceManager.GetString("LAST_SAVED_INSTALLATION_MESSAGE");
					title = ResourceManager.ProductName;
					masthead = ResourceManager.GetString(model.CurrentScreen);
					messagetype = Messages.MessageType.QUESTION;
				
					mainframe.Invoke(new MethodInvoker(ShowMessage));
					
					if (messagechoice.Equals(Messages.MessageChoice.ACCEPT))
						result = true;

					bSaveSession = false;
				}
				if (result)
				{
					// Accepting rebuilds the install from the saved lists. The frame is put in
					// pause-and-resume mode before the install screen opens, and true tells
					// SearchUpdates not to start a search.
					progressthread = new ProgressThread(this, ProgressThread.ProgressType.INSTALL);
					model.UpdatesToInstall = resumeupdates;
					model.UpdatesToDefer = resumedeferredupdates;
					model.CurrentScreen = ScreenNames.INSTALL_PROGRESS;
					mainframe.SetPauseAndResumeMode();
					SetScreen(ScreenNames.INSTALL_PROGRESS, this.installevents);
				}
			}

			return result;
		}

		/// <summary>
		/// This verifies there exist only Deferred Update. It may allow the display of the Deferred
		/// button so they can view deferred updates.
		/// </summary>
		/// <param name="ups">the Updates to analyze.</param>
		/// <returns>True if and only if the Update only have Deferred Updates</returns>
		public bool IsAllDeferOrHiddenUpdates(Update[] ups)
		{
			
			// Returns true at the first update that is declined or deferred and also specified, or
			// that is not hidden and neither declined nor deferred. An empty array returns false.
			bool valid = false;

			foreach (Update up in ups)
			{
				if(up.Status == Rendavan.Beans.UpdateStatus.DECLINED || up.Status == Rendavan.Beans.UpdateStatus.DEFERRED)
					if(up.IsSpecified)
					{
						valid = true;
						break;
					}
				// Trace: a single deferred update that is not specified fails the first test. It
				// also fails this one because its status is deferred, so the result is false.
				if(up.Package.Hide == false && up.Status != Rendavan.Beans.UpdateStatus.DECLINED && up.Status != Rendavan.Beans.UpdateStatus.DEFERRED)
				{
					valid = true;
					break;
				}
			}

			return valid;
		}
		#endregion

		#region Action events

		/// <summary>
		/// Search for updates 
		/// </summary>	
		private void SearchUpdates(object sender, System.EventArgs args)
		{	
			//If there are pause and cancel updates display a message to ask to save this process.
			if(OnFirstRunResume())
				return;

			logger.Info("Starting the Search process...");
			// Creating the search thread before switching screens means the progress screen can
			// read it through the ProgressThread property.
			progressthread = new ProgressThread(this, ProgressThread.ProgressType.SEARCH);
			SetScreen(ScreenNames.SEARCH_PROGRESS, this.searchprogressevents);
		}

		private void ShowDeferred(object sender, System.EventArgs args)
		{
			logger.Info("Displaying the Deferred Updates screen...");
			// Update data is reloaded before the query so the screen shows the latest statuses.
			// The deferred list then goes through the coreq processor before it is stored in the
			// model.
			this.sdk.ReloadUpdateData();
			Update[] ups = sdk.GetUpdatesByStatus(UpdateStatus.DEFERRED);
			model.DeferredUpdates = new LoadCoreqsProcessor().ProcessUpdates(ups);
			// The deferred screen reuses the pick list handlers, so review, cancel and empty-list
			// behave the same way there.
			SetScreen(ScreenNames.DEFERRED, this.picklistevents);
		}

		private void ShowScheduler(object sender, System.EventArgs args)
		{
			logger.Info("Displaying the Schedule Updates screen...");
			SetScreen(ScreenNames.SCHEDULE_UPDATES, this.settingsevents);
		}

		private void ShowHistory(object sender, System.EventArgs args)
		{
			logger.Info("Displaying the Installation History screen...");
			// History lists successful installs first, then failed installs, then failed
			// downloads. No handler array is passed for this screen.
			model.HistoryUpdates = Tools.JoinLists(Tools.JoinLists(
										sdk.GetUpdatesByStatus(UpdateStatus.INSTALL_SUCCESSFUL), 
										sdk.GetUpdatesByStatus(UpdateStatus.INSTALL_FAILED))
										, sdk.GetUpdatesByStatus(UpdateStatus.DOWNLOAD_FAILED));
			SetScreen(ScreenNames.HISTORY, null);
		}

		private void ShowHidden(object sender, System.EventArgs args)
		{
			logger.Info("Displaying the Hidden Updates screen...");
			this.sdk.ReloadUpdateData();					
			// Hidden means declined here. The data is reloaded first so that updates declined in
			// this session appear.
			model.HiddenUpdates = sdk.GetUpdatesByStatus(UpdateStatus.DECLINED);
			SetScreen(ScreenNames.HIDDEN, this.hiddenevents);
		}

		private void ShowInstallProgress(object sender, System.EventArgs args)
		{
			logger.Info("Displaying the Install Progress screen...");
			// Start-up path for resuming an install after a reboot. The list is reloaded from the
			// INSTALL_AFTER_REBOOT status rather than taken from the current model.
			progressthread = new ProgressThread(this, ProgressThread.ProgressType.INSTALL);
			// We get the Update array again with the new OS info
			model.UpdatesToInstall = sdk.GetUpdatesByStatus(UpdateStatus.INSTALL_AFTER_REBOOT);
			if(model.UpdatesToInstall != null && model.UpdatesToInstall.Length>0)
			{
				// If any queued update asks for REBOOT or BOTH, rebooting is set. That suppresses
				// the close prompt and the after-install reboot prompt.
				foreach(Update u in model.UpdatesToInstall)
					if(u.Package.Reboot != null)
						if(u.Package.Reboot.Type == RebootType.REBOOT || u.Package.Reboot.Type == RebootType.BOTH)
						{
							rebooting = true;
							break;
						}
			}
			model.CurrentScreen=ScreenNames.INSTALL_PROGRESS;
			SetScreen(ScreenNames.INSTALL_PROGRESS, this.installevents);
		}
	
		private void CancelSearch(object sender, System.EventArgs args)
		{
			logger.Info("Canceling the search process...");
			// The thread is stopped only after the user confirms. If a dialog was already open,
			// CancelSearching returns false and the search keeps running.
			if(this.CancelSearching())
				progressthread.Stop("CANCEL");
		}

		public void SetPickList()
		{
			logger.Info("Setting Pick List screen...");
			this.model.Messages.HideMessage();
			SetScreen(ScreenNames.PICK_LIST, this.picklistevents);
			// The flag is checked after the screen is set. The later exit paths (review, cancel,
			// empty list, close) then handle the deletion.
			if (this.sdk.GetUpdatesByStatus(UpdateStatus.EXPIRED).Length > 0 ||
				this.sdk.GetUpdatesByStatus(UpdateStatus.NOT_SUPPORTED).Length > 0)
				this.
					expirednotsupported = true;
		}

		public void BackToMain()
		{
			logger.Info("Setting Welcome screen...");
			SetScreen(ScreenNames.WELCOME, this.searchevents);
			// The hidden-update tally counts only the current pass through the pick list, so going
			// back to the welcome screen resets it.
			model.HiddenUpdatesCount = 0;
		}

		public void ShowUpToDate()
		{
			logger.Info("Setting Up2Date screen...");
			this.model.Messages.HideMessage();
			SetScreen(ScreenNames.UP_TO_DATE, this.up2dateevents);
		}

		private void ReviewUpdates(object sender, System.EventArgs args)
		{	
			logger.Info("Setting Review screen...");
			// Expired and not supported updates are deleted before the disk check, and the user is
			// told first.
			if (this.expirednotsupported)
				DeleteExpiredAndNotSupportedUpdates();

			// The current control must be the pick list here, since the cast throws for any other
			// type. The space the selection needs is compared with the free bytes reported by
			// FreeDiskSpace.
			if (((PickList)this.mainframe.CurrentControl).DiskSpaceNeeded > this.FreeDiskSpace)
			{
				logger.Info("Disk space alert!");
				this.message = ResourceManager.GetString("DISK_SPACE_MESSAGE");
				this.title = ResourceManager.ProductName;
				this.masthead = ResourceManager.GetString(model.CurrentScreen);
				this.messagetype = Messages.MessageType.WARNING;
				// On a shortfall the warning is shown and the screen stays on the pick list.
				this.ShowMessage();
			}
			else
				SetScreen(ScreenNames.REVIEW_UPDATES, this.reviewevents);
		} 

		private void CancelPickList(object sender, System.EventArgs args)
		{
			logger.Info("Canceling Pick List...");
			// The deletion runs before the confirmation, so it happens even if the user then
			// declines to cancel.
			if (this.expirednotsupported)
				DeleteExpiredAndNotSupportedUpdates();
			if(this.CancelInstallation())
				this.BackToMain();
		}

		private void DeleteExpiredAndNotSupportedUpdates()
		{
			logger.Info("Deleting Expired and Not Supported updates...");
			this.message = ResourceManager.GetString("INVALID_UPDATES_MESSAGE");
			this.title = ResourceManager.ProductName;
			this.masthead = ResourceManager.GetString(model.CurrentScreen);
			this.messagetype = Messages.MessageType.INFORMATION;
			// The notice is shown on the calling thread and blocks until dismissed. Only then does
			// the SDK delete the updates, and the flag is cleared so this runs at most once.
			this.ShowMessage();
			this.sdk.DeleteExpiredAndNotSupportedUpdates();
			this.expirednotsupported = false;
		}

		private void ShowDetails(object sender, System.EventArgs args)
		{
			logger.Info("Displaying readme...");
			// The sender is a link label two levels inside either an UpdatePanel or a
			// ReviewUpdate. Any other parent type makes the cast in the else branch throw.
			Control parent = ((SULinkLabel)sender).Parent.Parent;
			Update u;
			if (parent is UpdatePanel)
				u = ((UpdatePanel)parent).Update;
			else
				u = ((ReviewUpdate)parent).UpdateDetails.Update;
			// The readme opens without buttons, so the user's choice is not kept.
			TextDialog.ShowTextDialog(this.sdk.GetReadme(u), u.Title, false, this.mainframe);
		}

		private void ShowLicense(object sender, System.EventArgs args)
		{
			logger.Info("Displaying license...");
			Control parent = ((SULinkLabel)sender).Parent.Parent;
			Update u;
			if (parent is UpdatePanel)
				u = ((UpdatePanel)parent).Update;
			else
				u = ((ReviewUpdate)parent).UpdateDetails.Update;
			// Read-only view of the same license that AskForLicenseAgreement shows with buttons.
			TextDialog.ShowTextDialog(this.sdk.GetLicense(u), u.Title, false, this.mainframe);
		}

		/// <summary>
		/// Hides an update
		/// </summary>
		private void HideUpdate(object sender, System.EventArgs args)
		{
			logger.Info("Hiding update: " + ((UpdatePanel)((SULinkLabel)sender).Parent.Parent).Update.Title);
			// Only pick list panels raise this, so the grandparent is always cast to UpdatePanel.
			Update u = ((UpdatePanel)((SULinkLabel)sender).Parent.Parent).Update;
			this.Sdk.DeclineUpdate(u);
		
			// The count feeds the summary built in EmptyPickList. BackToMain and ShowResults reset
			// it to zero.
			model.HiddenUpdatesCount++;		
		}

		private void EmptyPickList(object sender, System.EventArgs args)
		{
			logger.Info("Pick List got empty...");
			if(this.expirednotsupported)
				this.DeleteExpiredAndNotSupportedUpdates();
			// A results summary is built by hand when the user has removed every update from the
			// pick list. It carries only the hidden count collected in this pass.
			model.InstallationSummary = new ResultsInfo(0, null, 0, 0, model.HiddenUpdatesCount,false);
			ShowResults();
		}

		private void ShowUrl(object sender, System.EventArgs e)
		{			
			logger.Info("Displaying url...");
			
			// Here the sender is the URL string itself, not a control.
			string url = (string)sender;

			try
			{
				// If the helper process is running, the URL is passed to it through the remoting
				// connector. Otherwise it is opened directly.
				if(ProcessRunningUtil.IsProcessRunning(EnvironmentManager.UncServerProcess))
				{
					UNCRemoting.Connector conn = UNCAuthenticator.UNCConnector;
					conn.DoEvent(UNCRemoting.UNCAction.ACT_NONE, url);
				}
				else
				{
					URLUtility.RunURL(url);
				}

			}
			catch(Exception ex)
			{
				// Any failure to open the URL becomes an error dialog, and no exception leaves the
				// handler.
				this.message = ResourceManager.GetString("MSG_ERR_OPEN_URL");
				logger.Info("Can open the url ",ex);
				this.title = ResourceManager.ProductName;
				this.masthead = ResourceManager.GetString(model.CurrentScreen);
				this.messagetype = Messages.MessageType.ERROR;

				this.mainframe.Invoke(new MethodInvoker(ShowMessage));
			}
		}

		private void SetPickList(object sender, System.EventArgs args)
		{
			this.SetPickList();
		}

		private void InstallUpdates(object sender, System.EventArgs args)
		{
			logger.Info("Installing updates...");
			ReviewUpdates currentControl = (ReviewUpdates)this.mainframe.CurrentControl;
			LicenseHandling licensehandling;
			try
			{
				// LicenseHandling splits the review screen's selection into the updates to install
				// and the updates to defer. Any exception, including one raised while asking about
				// licenses, shows the matching error and returns to the welcome screen.
				licensehandling = new LicenseHandling(currentControl.UpdatesToInstall, currentControl.UpdatesToDefer, currentControl.AllUpdates, this);
				licensehandling.ProcessUpdates();
			}
			catch(Exception e)
			{
				this.ShowErrorMessage(e);
				this.BackToMain();
				return;
			}
			// If both lists are empty, nothing happens and the review screen stays open.
			if (licensehandling.InstallDetails.Length + licensehandling.DeferDetails.Length > 0)
			{
				logger.Info("**About to Install " + licensehandling.InstallDetails.Length + " updates."
					+ "\n**About to Defer " + 	licensehandling.DeferDetails.Length + " updates.");
				// Marks these packages as chosen by the user, in environment-wide static state,
				// before the install thread is created.
				EnvironmentManager.PackageFromUser = true;
				model.UpdatesToInstall = licensehandling.InstallDetails;
				model.UpdatesToDefer = licensehandling.DeferDetails;
				bool needreboot = false;
				bool okbutton = false;
				// The loop stops at the first update whose reboot type is REBOOT or BOTH. An
				// update with no reboot information never counts.
				foreach(Update U in licensehandling.InstallDetails)
					if(U.Package.Reboot != null)
						if(U.Package.Reboot.Type == RebootType.REBOOT || U.Package.Reboot.Type == RebootType.BOTH)
						{
							needreboot = true;
							break;
						}
				if(needreboot)
				{
					logger.Info("Updates selected to install require a system reboot...");
					// If the user declines the reboot warning, okbutton stays false and no install
					// starts.
					if(this.RebootSystemMessage("REBOOT_BEFORE_INSTALL_MESSAGE"))
					{
						okbutton = true;
						this.rebooting=true;
					}
				}
				else
					okbutton = true;

				if(okbutton)
				{
					// A NORMAL pick list starts a regular install. Any other mode, such as the
					// deferred screen, starts the deferred install type.
					if(currentControl.Mode.Equals(PickList.PickListMode.NORMAL))
						progressthread = new ProgressThread(this, ProgressThread.ProgressType.INSTALL);
					else
						progressthread = new ProgressThread(this, ProgressThread.ProgressType.INSTALLDEFERRED);
				
					SetScreen(ScreenNames.INSTALL_PROGRESS, this.installevents);
				}
			}
		}

		private void CancelInstall(object sender, System.EventArgs args)
		{
			// Nothing happens unless the user confirms. When paused, the save question follows,
			// and declining it resumes the thread so Stop can end it.
			if(this.CancelInstallation())
			{
				if(this.pausing)
				{
					bool pausecancelresult = false;
					this.pausing=false;
					
					pausecancelresult =this.CancelPausedInstallation();
					if(!pausecancelresult)
						this.progressthread.Pause(false);
				}

				logger.Info("User canceled the installation...");
				// A successful cancel clears rebooting, so the reboot prompt in ShowRebootMessage
				// can appear again later.
				if(this.progressthread.Stop("CANCEL").Equals(ProgressThread.ThreadStatus.CancelSuccessful))
					this.rebooting = false;
			}
		}
	
		private void PauseInstall(object sender, System.EventArgs args)
		{			
			SUButton button = sender as SUButton;
			if(button!=null)
			{
				// The button is disabled while the thread toggles, so a double click cannot send
				// two requests.
				button.Enabled=false;
				if(!this.pausing)
				{
					// The caption and the flag change only when Pause reports success, so a
					// refused request leaves the button as it was.
					if(this.progressthread.Pause(true))
					{					
						button.Text = ResourceManager.GetString("CONTINUE_TEXT","0");					
						this.pausing=true;
					}
				}
				else
				{
					if(this.progressthread.Pause(false))
					{					
						button.Text = ResourceManager.GetString("PAUSE_TEXT","0");						
						this.pausing = false;
					}
				}
				
				button.Enabled=true;
			}
		}
		
		public void ShowResults()
		{
			logger.Info("Displaying install results...");
			this.model.Messages.HideMessage();
			// The screen is switched before the count is reset, so the results screen can still
			// read the hidden tally while it sets up.
			SetScreen(ScreenNames.RESULTS, this.resultsevents);
			model.HiddenUpdatesCount = 0;
		}

		public void ShowRebootMessage()
		{				
			// The prompt is skipped when a reboot is already expected. Otherwise it needs the
			// summary to say a reboot is needed, and accepting calls RebootSystem, which ends the
			// process.
			if(!rebooting)
				if(model.InstallationSummary.RebootNeeded)
					if(this.RebootSystemMessage("REBOOT_AFTER_INSTALL_MESSAGE"))
						this.RebootSystem();
		}

		private void BackToMain(object sender, System.EventArgs args)
		{
			this.BackToMain();
		}	

		private void SaveSettings(object sender, System.EventArgs args)
		{
			logger.Info("Save button pressed...");
			bool okToSave = false;
			// The scheduler screen must be current, since the cast throws otherwise.
			SchedulerInfo scheInfo = ((ScheduleUpdates)mainframe.CurrentControl).SchedulerInfo;
			// Notify options 0 and 2 require the license notice unless it was accepted this
			// session. Any other value saves without it.
			if(scheInfo.NotifyOptions == 0 || scheInfo.NotifyOptions == 2)
				if(model.SessionDisplayLicenseOnSettings)
				{				
					this.showonpicklist = false;

					this.mainframe.Invoke(new MethodInvoker(ShowLicenseNotice));

					// ACCEPT clears only the session flag, while DONOTSHOW clears the stored
					// setting. Any other answer saves nothing and stays on the screen.
					if(this.licensenoticechoice.Equals(LicenseNotice.Choice.ACCEPT))
					{
						okToSave = true;
						model.SessionDisplayLicenseOnSettings = false;
					}
					else if(this.licensenoticechoice.Equals(LicenseNotice.Choice.DONOTSHOW))
					{
						okToSave = true;
						model.DisplayLicenseOnSettings = false;
					}
				}
				else
					okToSave = true;
			else
				okToSave = true;
			if(okToSave)
			{
				// The scheduler command runs and finishes before the new settings are stored in
				// the model.
				this.SaveTaskScheduler(scheInfo);
				logger.Info("Saving scheduler information...");
				model.SchedulerInfo = scheInfo;
				this.BackToMain();
			}
		}
		private string GetSecurityCode()
		{
			// A buffer with room for 256 characters is filled by the native call. Its bool result
			// is ignored.
			System.Text.StringBuilder sbSecurityCode = new System.Text.StringBuilder(256);
			GetSystemInfoData(sbSecurityCode);
			return sbSecurityCode.ToString();
		}

		/// <summary>
		/// Execute the command line for scheduling.
		/// </summary>
		private void SaveTaskScheduler(SchedulerInfo scheInfo)
		{
			string scheduleSetting = ""; 
			int sJobType = 0;//default dection
			string sTime = scheInfo.RunAtKey;
			// RunAtKey must have at least three colon-separated parts, hour, minute and second.
			// Fewer parts throws IndexOutOfRangeException.
			string sHour = sTime.Split(':')[0];
			string sMin = sTime.Split(':')[1];
			string sSecond = sTime.Split(':')[2];

			string t1 = "";
			if (scheInfo.Enabled == true)
			{
				// Priority : Recommmend > Notify > DownloadAndIntall > DowwnIntalliAndreboot				
				if (scheInfo.TypeOfUpdatesKey == "RECOMMENDED")
					sJobType = 1;
				else
				{
					if (scheInfo.NotifyOptionsKey == "NOTIFY")
						sJobType = 2;
					if (scheInfo.NotifyOptionsKey == "DOWNLOADANDINSTALL")
						sJobType = 3;
					if (scheInfo.NotifyOptionsKey == "DOWNLOADANDINSTALL -INCLUDEREBOOT")
						sJobType = 4;
				}				

				// A monthly trigger is built from the parsed time, the RunOnKey day and the job
				// type as the action argument. A disabled schedule instead sends the delete
				// command below.
				t1 = "update task=RENDAVANUpdateTask trigger=trigger1 action=action1 triggertype=monthly time=2009-12-12T" + sHour + ":" + sMin + ":" + sSecond + " day=" + scheInfo.RunOnKey + " actiontype=exe path=0 user=local argument=" + sJobType;
				
			}
			else
				t1 = "deleteschedulerbyservice";
			
			/* This will save the scheduler configuration through launcher. */
				string agent = EnvironmentManager.InstallDirectory;			
				// A trailing backslash is removed so the launcher path and the quoted directory
				// argument don't end up with a doubled or dangling separator.
				if (agent.EndsWith("\\"))
					agent =agent.Substring(0, agent.Length-1);

				System.Diagnostics.Process proc = new System.Diagnostics.Process();
				System.Diagnostics.ProcessStartInfo si = new System.Diagnostics.ProcessStartInfo();

				// Get launcher file full path
				
			si.FileName = agent + "\\RendavanCommandLauncher.exe";

				// Finaly argument section

				string sCmd1 = "/execute susetsched.exe " + "/arguments  ";
				// Double quotes are removed from the command text before it is wrapped in triple
				// quotes. A quote inside the command would otherwise end the argument early.
				string sCmd2 = t1.Replace("\"", string.Empty);
				string sCmd3 = " /directory \"" + agent + "\"";
				// The security code from the native helper is added last, followed by a fixed
				// flag.
				string sCmd4 = " /type COMMAND /securitycode " + GetSecurityCode()+ " VistaAdmin";
				string sArguments = sCmd1 + "\"\"\"" + sCmd2 + "\"\"\"" + sCmd3 + sCmd4;
				si.Arguments = sArguments;

				si.CreateNoWindow = true;
			proc.StartInfo = si;
			proc.Start();
		
			// This blocks the calling thread, which is the UI thread when called from Save, until
			// the launcher process exits.
			while (proc.HasExited == false)
				proc.WaitForExit();			
			proc.Close();
		}

		[DllImport("tvsutil.dll", CharSet=CharSet.Unicode, SetLastError=true)]
		public static extern bool GetSystemInfoData(StringBuilder pOut);

		private void CancelSettings(object sender, System.EventArgs args)
		{
			logger.Info("Cancel button pressed...");
			// Unsaved changes need a confirmation. Without changes the screen returns straight to
			// the welcome screen.
			if (((ScheduleUpdates)this.mainframe.CurrentControl).ChangesMade)
			{
				if(this.CancelOperation())
					this.BackToMain();
			}
			else
				this.BackToMain();
		}

		private void RestoreUpdate(object sender, System.EventArgs args)
		{
			// The sender is a button two levels inside a ReviewUpdate. The update is wrapped in a
			// one-element array because the SDK restores a batch.
			logger.Info("Restoring hidden update: " + ((ReviewUpdate)((SUButton)sender).Parent.Parent).UpdateDetails.Update.Title);
			this.Sdk.RestoreDeclinedUpdates(new Update[]{((ReviewUpdate)((SUButton)sender).Parent.Parent).UpdateDetails.Update});
		}
		#endregion
	}
}
