/*
 * Each public Start method launches the GUI at a different first screen, and every one follows the
 * same sequence. First, InitializeGUI applies the skin, the NLS resources and the content mode
 * taken from the environment manager. Some entries also save scheduler state, then the SDK
 * singleton is fetched. If setup throws, a catch shows a static error message and a local flag is
 * cleared. A single check then either builds a GUIModel with its starting screen and any screen
 * data and hands it, with the SDK, to a GUIController, or closes the logger, kills a helper
 * process and exits. The static noReboot flag is the only state shared between calls.
 */
namespace Rendavan.Gui
{
    using System;
    using System.Runtime.InteropServices;
    using Rendavan.Beans;
    using Rendavan.Commonscheduler;
    using Rendavan.Environment;
    using Rendavan.Gui.FlowScreens;
    using Rendavan.Gui.Util;
    using Rendavan.Nls;
    using Rendavan.Sdk;
    using Rendavan.Sdk.Exceptions;
    using Rendavan.Util;
    using Rendavan.Util.Log;
    using Telrevex.Nls;

    /// <summary>
    /// This class will handle the start of the gui infrastructure.
    /// </summary>
    public class GUIManager
    {
		/// <summary>
		/// Binds the KillProcess export of tvsutil.dll, which takes a process name marshalled as a
		/// UTF-16 string. SetLastError lets a caller read the Win32 error through
		/// Marshal.GetLastWin32Error, but every call in this class ignores both that and the int
		/// result. It is called only on the startup-failure path, just before the process exits.
		/// </summary>
		[DllImport("tvsutil.dll", EntryPoint = "KillProcess", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern int KillProcess(string process);

        /// <summary>
        /// When set, the results screen does not ask for a reboot.
        /// </summary>
		public static bool noReboot = false;

        /// <summary>
        /// This function will initialize the GUI and needed variables.
        /// </summary>
        public static void InitializeGUI()
        {
            // The skin name from the environment is matched against DualSkins members ignoring
            // letter case. A name that matches no member makes Enum.Parse throw ArgumentException,
            // and a null name throws ArgumentNullException. Each Start method catches either one
            // in its general handler and turns it into the could-not-start exit. InitializeGUI is
            // the first call in every Start method, so skin and resources are set before any other
            // setup step runs.
            ResourceManager.Skin = (ResourceManager.DualSkins) Enum.Parse(typeof(ResourceManager.DualSkins), EnvironmentManager.Instance.Skin, true);
            // Assigned before the SDK is touched in every Start method, so a failure raised after
            // this point can still be reported with localized text read through ResourceManager.
            ResourceManager.Nls = NlsResources.Instance;
            // Copies the environment's content mode onto a static setting in the other utility
            // namespace, so code there works with the same mode as this process.
            Telrevex.Util.EnvironmentUtilities.ContentMode = EnvironmentManager.Instance.ContentMode;
        }

        /// <summary>
        /// This function starts the GUI.
        /// </summary>
        public static void StartGUI()
        {
            // The welcome-screen flow. starting records whether setup finished: every catch clause
            // clears it and none returns early. The single if/else after the try therefore decides
            // between launching the controller and shutting the process down.
            RendavanLogger logger = RendavanLogger.Instance;
            // sm stays null if setup throws before it is assigned. It is read only in the success
            // branch, and that branch runs only when the whole try block completed.
            SuSdk sm = null;
            bool starting = true;
            try
            {
                InitializeGUI();
                // Order matters here. InitializeGUI comes before the scheduler save and the SDK
                // access, so resources are in place before either can fail. SaveFirst is called in
                // this entry and in the install-progress and search-progress entries, but not in
                // the pick-list, deferred, results or history entries.
                SchedulerManager.Instance.SaveFirst();
                sm = SuSdk.Instance;
            }
            catch (LanguageNotFoundException ex)
            {
                // Language failures are shown with literal English text rather than through
                // ResourceManager, so the message does not depend on the language resources whose
                // loading just failed.
                Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "System Update", "", Messages.MessageType.ERROR, false);
                logger.Severe("Critical Nls problem detected.", ex);
                starting = false;
            }
            catch (ResourceNotLoadedException ex)
            {
                // Resource-load failures get the same response as missing languages: the same
                // literal message and the same Severe log entry, and startup is abandoned.
                Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "System Update", "", Messages.MessageType.ERROR, false);
                logger.Severe("Critical Nls problem detected.", ex);
                starting = false;
            }
            catch (AnotherInstanceRunningException)
            {
                // This handler uses localized text from ResourceManager. If that lookup itself
                // throws, the exception escapes the method, because an exception raised inside a
                // catch clause is not handled by its sibling clauses.
                logger.Info("Instance Already Running Exception");
                Messages.ShowStaticMessage(ResourceManager.GetString("MSG_PREVIOUS_INSTANCE_RUNNING"), ResourceManager.ProductName, "", Messages.MessageType.ERROR, false);
                starting = false;
            }
            catch (EnvManRebootException)
            {
                logger.Info("Environment Manager will restart the application.");
                Messages.ShowStaticMessage("A problem occurred while loading the System Update configuration settings. Please wait while System Update restarts.", "System Update", "", Messages.MessageType.ERROR, false);
                starting = false;
                // RestartApplication is called after the message box. When it returns, starting is
                // already false, so the failure branch below still closes the logger, kills the
                // helper process and calls Environment.Exit.
                SuSdk.RestartApplication();
            }
            catch (EnvManShutDownException)
            {
                // Differs from the restart case only in the message text and in not calling
                // RestartApplication.
                logger.Info("Environment Manager will shutdown the application.");
                Messages.ShowStaticMessage("A problem occurred while loading the System Update configuration settings. Please contact the Support Center.", "System Update", "", Messages.MessageType.ERROR, false);
                starting = false;
            }
            catch (Exception e)
            {
                // Catches anything not matched above, including an exception from the skin parse
                // in InitializeGUI. The exception is appended to the text through its ToString, so
                // the log line carries type, message and stack trace as one string rather than as
                // a separate exception argument.
                logger.Severe("Exception not expected was received." + e);
                Messages.ShowStaticMessage("System Update could not start properly.", "System Update", "", Messages.MessageType.ERROR, false);
                starting = false;
            }
            // starting is still true only if the try block ran to its end. Any caught exception
            // leads to the else branch instead.
            if (starting)
            {
                // The welcome flow is the only entry that passes true to GUIController.StartGUI.
                // Every other entry in this class passes false.
                GUIModel guiModel = new GUIModel(ScreenNames.WELCOME);
                GUIController guiController = new GUIController(sm, guiModel);
                guiController.StartGUI(true);
            }
            else
            {
                // Failure teardown, repeated in each entry: the logger is closed first, then the
                // process named UNCServer.exe is killed, and then Environment.Exit ends this
                // process with exit code 0.
                logger.Close();
                KillProcess("UNCServer.exe");
                System.Environment.Exit(0);
            }
        }

        /// <summary>
        /// This function starts the GUI receiving an update array, to push the pick list.
        /// </summary>
        /// <param name="updates">Updates to show in the flow.</param>
        public static void StartPickListGUI(Update[] updates)
        {
            // Pick-list entry. The caller's array goes to the SDK through ReloadUpdates and is
            // then stored on the model as PickListUpdates. The model therefore receives the same
            // array reference the SDK was given.
            RendavanLogger logger = RendavanLogger.Instance;
            SuSdk sm = null;
            bool starting = true;
            try
            {
                InitializeGUI();
	            sm = SuSdk.Instance;
                // ReloadUpdates runs inside the try, so any exception it throws ends in the error
                // dialog and process exit. The updates argument is not checked for null or empty
                // before this call.
                sm.ReloadUpdates(updates);
            }
	        catch (LanguageNotFoundException ex)
			{
				Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "System Update", "", Messages.MessageType.ERROR, false);
				logger.Severe("Critical Nls problem detected.",ex);
                starting = false;
			}
			catch (ResourceNotLoadedException ex)
			{
				Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "System Update", "", Messages.MessageType.ERROR, false);
				logger.Severe("Critical Nls problem detected.",ex);
                starting = false;
			}
			catch (AnotherInstanceRunningException)
			{
                logger.Info("Instance Already Running Exception");
                Messages.ShowStaticMessage(ResourceManager.GetString("MSG_PREVIOUS_INSTANCE_RUNNING"), ResourceManager.ProductName, "", Messages.MessageType.ERROR, false);
                starting = false;
			}
			catch (EnvManRebootException)
			{
				logger.Info("Environment Manager will restart the application.");
				Messages.ShowStaticMessage("A problem occurred while loading the System Update configuration settings. Please wait while System Update restarts.", "System Update", "", Messages.MessageType.ERROR, false);
                starting = false;
				SuSdk.RestartApplication();
			}
			catch (EnvManShutDownException)
			{
				logger.Info("Environment Manager will shutdown the application.");
                Messages.ShowStaticMessage("A problem occurred while loading the System Update configuration settings. Please contact the Support Center.", "System Update", "", Messages.MessageType.ERROR, false);
                starting = false;
			}
			catch (Exception e)
			{
				logger.Severe("Exception not expected was received." + e);
				Messages.ShowStaticMessage("System Update could not start properly.", "System Update", "", Messages.MessageType.ERROR, false);
                starting = false;
			}
            if (starting)
            {
                GUIModel guiModel = new GUIModel(ScreenNames.PICK_LIST);
                // PickListUpdates is set after the model is constructed and before the controller
                // is created, so the controller is built around a model that already holds the
                // list.
                guiModel.PickListUpdates = updates;
                GUIController guiController = new GUIController(sm, guiModel);
                guiController.StartGUI(false);
            }
            else
            {
                logger.Close();
                KillProcess("UNCServer.exe");
                System.Environment.Exit(0);
            }
        }

        /// <summary>
        /// This function starts the UI flow showing the screen with a set of updates deferred.
        /// </summary>
        public static void StartDeferredGUI()
        {
            // Deferred entry. It takes no updates from the caller and uses the shorter setup,
            // without SaveFirst.
            RendavanLogger logger = RendavanLogger.Instance;
            SuSdk sm = null;
            bool starting = true;
            try
            {
                InitializeGUI();
                sm = SuSdk.Instance;
            }
            catch (LanguageNotFoundException ex)
            {
                Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "System Update", "", Messages.MessageType.ERROR, false);
                logger.Severe("Critical Nls problem detected.", ex);
                starting = false;
            }
            catch (ResourceNotLoadedException ex)
            {
                Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "System Update", "", Messages.MessageType.ERROR, false);
                logger.Severe("Critical Nls problem detected.", ex);
                starting = false;
            }
            catch (AnotherInstanceRunningException)
            {
                logger.Info("Instance Already Running Exception");
                Messages.ShowStaticMessage(ResourceManager.GetString("MSG_PREVIOUS_INSTANCE_RUNNING"), ResourceManager.ProductName, "", Messages.MessageType.ERROR, false);
                starting = false;
            }
            catch (EnvManRebootException)
            {
                logger.Info("Environment Manager will restart the application.");
                Messages.ShowStaticMessage("A problem occurred while loading the System Update configuration settings. Please wait while System Update restarts.", "System Update", "", Messages.MessageType.ERROR, false);
                starting = false;
                SuSdk.RestartApplication();
            }
            catch (EnvManShutDownException)
            {
                logger.Info("Environment Manager will shutdown the application.");
                Messages.ShowStaticMessage("A problem occurred while loading the System Update configuration settings. Please contact the Support Center.", "System Update", "", Messages.MessageType.ERROR, false);
                starting = false;
            }
            catch (Exception e)
            {
                logger.Severe("Exception not expected was received." + e);
                Messages.ShowStaticMessage("System Update could not start properly.", "System Update", "", Messages.MessageType.ERROR, false);
                starting = false;
            }
            if (starting)
            {
                GUIModel guiModel = new GUIModel(ScreenNames.DEFERRED);
                // The deferred list is read from the SDK by status here, outside the try block. An
                // exception from GetUpdatesByStatus therefore propagates to the caller of
                // StartDeferredGUI instead of reaching the error dialog and exit path.
                guiModel.DeferredUpdates = sm.GetUpdatesByStatus(UpdateStatus.DEFERRED);
                GUIController guiController = new GUIController(sm, guiModel);
                guiController.StartGUI(false);
            }
            else
            {
                logger.Close();
                KillProcess("UNCServer.exe");
                System.Environment.Exit(0);
            }
        }

        /// <summary>
        /// This function starts the UI flow showing the window with the report for a set of installed updates.
        /// </summary>
        /// <param name="updates">Updates installed.</param>
        public static void StartResultsGUI(Update[] updates)
        {
            // Results entry. Each update's Package is refreshed by reloading its file, then
            // Tools.ParseResults turns the whole array into the installation summary shown on the
            // RESULTS screen.
            RendavanLogger logger = RendavanLogger.Instance;
            SuSdk sm = null;
            bool starting = true;
            try
            {
                InitializeGUI();
                sm = SuSdk.Instance;
                // A null or empty array skips the refresh loop. The same array, null included, is
                // still passed on to ParseResults below.
                if (updates != null && updates.Length > 0)
                {
                    for (int i = 0; i < updates.Length; i++)
                    {
                        try
                        {
                            Update temp = new Update(updates[i].LocalPath + updates[i].FileName);
                            updates[i].Package = temp.Package;
                        }
                        catch (Exception e)
                        {
                            // Load failures are caught per element and logged at Info, so one
                            // unreadable file leaves that element's Package as it was and the loop
                            // moves on. Because this catch takes every Exception type, such
                            // failures never reach the outer handlers and never stop startup.
                            logger.Info("Errorloading update: " + updates[i].LocalPath + updates[i].FileName, e);
                        }
                    }
                }
            }
            catch (LanguageNotFoundException ex)
            {
                Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "System Update", "", Messages.MessageType.ERROR, false);
                logger.Severe("Critical Nls problem detected.", ex);
                starting = false;
            }
            catch (ResourceNotLoadedException ex)
            {
                Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "System Update", "", Messages.MessageType.ERROR, false);
                logger.Severe("Critical Nls problem detected.", ex);
                starting = false;
            }
            catch (AnotherInstanceRunningException)
            {
                logger.Info("Instance Already Running Exception");
                Messages.ShowStaticMessage(ResourceManager.GetString("MSG_PREVIOUS_INSTANCE_RUNNING"), ResourceManager.ProductName, "", Messages.MessageType.ERROR, false);
                starting = false;
            }
            catch (EnvManRebootException)
            {
                logger.Info("Environment Manager will restart the application.");
                Messages.ShowStaticMessage("A problem occurred while loading the System Update configuration settings. Please wait while System Update restarts.", "System Update", "", Messages.MessageType.ERROR, false);
                starting = false;
                SuSdk.RestartApplication();
            }
            catch (EnvManShutDownException)
            {
                logger.Info("Environment Manager will shutdown the application.");
                Messages.ShowStaticMessage("A problem occurred while loading the System Update configuration settings. Please contact the Support Center.", "System Update", "", Messages.MessageType.ERROR, false);
                starting = false;
            }
            catch (Exception e)
            {
                logger.Severe("Exception not expected was received." + e);
                Messages.ShowStaticMessage("System Update could not start properly.", "System Update", "", Messages.MessageType.ERROR, false);
                starting = false;
            }
            if (starting)
            {
                GUIModel guiModel = new GUIModel(ScreenNames.RESULTS);
                // ParseResults runs after the try block, so its exceptions are not turned into the
                // error dialog. The second argument is always 0 in this call.
                guiModel.InstallationSummary = Tools.ParseResults(updates, 0);
                // noReboot overrides RebootNeeded only after the summary is parsed, and it is
                // cleared at once. The override therefore applies to this one results screen, and
                // a later call asks for a reboot unless the static flag is set again.
                if (noReboot)
                {
                    guiModel.InstallationSummary.RebootNeeded = false;
                    noReboot = false;
                }
                // The controller receives a model that already carries the summary and any reboot
                // override, so the results screen starts with the final values.
                GUIController guiController = new GUIController(sm, guiModel);
                guiController.StartGUI(false);
            }
            else
            {
                logger.Close();
                KillProcess("UNCServer.exe");
                System.Environment.Exit(0);
            }
        }

        /// <summary>
        /// This function starts the GUI flow showing the install progress.
        /// </summary>
        public static void StartInstallProgressGUI()
        {
            // Install-progress entry. It uses the same setup as the welcome entry, scheduler save
            // included, but opens on INSTALL_PROGRESS and places no data on the model.
            RendavanLogger logger = RendavanLogger.Instance;
            SuSdk sm = null;
            bool starting = true;
            try
            {
                InitializeGUI();
                SchedulerManager.Instance.SaveFirst();
                sm = SuSdk.Instance;
            }
            catch (LanguageNotFoundException ex)
            {
                Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "System Update", "", Messages.MessageType.ERROR, false);
                logger.Severe("Critical Nls problem detected.", ex);
                starting = false;
            }
            catch (ResourceNotLoadedException ex)
            {
                Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "System Update", "", Messages.MessageType.ERROR, false);
                logger.Severe("Critical Nls problem detected.", ex);
                starting = false;
            }
            catch (AnotherInstanceRunningException)
            {
                logger.Info("Instance Already Running Exception");
                Messages.ShowStaticMessage(ResourceManager.GetString("MSG_PREVIOUS_INSTANCE_RUNNING"), ResourceManager.ProductName, "", Messages.MessageType.ERROR, false);
                starting = false;
            }
            catch (EnvManRebootException)
            {
                logger.Info("Environment Manager will restart the application.");
                Messages.ShowStaticMessage("A problem occurred while loading the System Update configuration settings. Please wait while System Update restarts.", "System Update", "", Messages.MessageType.ERROR, false);
                starting = false;
                SuSdk.RestartApplication();
            }
            catch (EnvManShutDownException)
            {
                logger.Info("Environment Manager will shutdown the application.");
                Messages.ShowStaticMessage("A problem occurred while loading the System Update configuration settings. Please contact the Support Center.", "System Update", "", Messages.MessageType.ERROR, false);
                starting = false;
            }
            catch (Exception e)
            {
                logger.Severe("Exception not expected was received." + e);
                Messages.ShowStaticMessage("System Update could not start properly.", "System Update", "", Messages.MessageType.ERROR, false);
                starting = false;
            }
            if (starting)
            {
                // No update data is put on the model, so whatever the install-progress screen
                // shows has to come from the SDK handed to the controller.
                GUIModel guiModel = new GUIModel(ScreenNames.INSTALL_PROGRESS);
                GUIController guiController = new GUIController(sm, guiModel);
                guiController.StartGUI(false);
            }
            else
            {
                logger.Close();
                KillProcess("UNCServer.exe");
                System.Environment.Exit(0);
            }
        }

        /// <summary>
        /// This function starts the GUI flow showing the search progress.
        /// </summary>
        public static void StartSearchProgressGUI()
        {
            // Search-progress entry. It matches the install-progress entry in every step except
            // the starting screen, SEARCH_PROGRESS.
            RendavanLogger logger = RendavanLogger.Instance;
            SuSdk sm = null;
            bool starting = true;
            try
            {
                InitializeGUI();
                SchedulerManager.Instance.SaveFirst();
                sm = SuSdk.Instance;
            }
            catch (LanguageNotFoundException ex)
            {
                Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "System Update", "", Messages.MessageType.ERROR, false);
                logger.Severe("Critical Nls problem detected.", ex);
                starting = false;
            }
            catch (ResourceNotLoadedException ex)
            {
                Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "System Update", "", Messages.MessageType.ERROR, false);
                logger.Severe("Critical Nls problem detected.", ex);
                starting = false;
            }
            catch (AnotherInstanceRunningException)
            {
                logger.Info("Instance Already Running Exception");
                Messages.ShowStaticMessage(ResourceManager.GetString("MSG_PREVIOUS_INSTANCE_RUNNING"), ResourceManager.ProductName, "", Messages.MessageType.ERROR, false);
                starting = false;
            }
            catch (EnvManRebootException)
            {
                logger.Info("Environment Manager will restart the application.");
                Messages.ShowStaticMessage("A problem occurred while loading the System Update configuration settings. Please wait while System Update restarts.", "System Update", "", Messages.MessageType.ERROR, false);
                starting = false;
                SuSdk.RestartApplication();
            }
            catch (EnvManShutDownException)
            {
                logger.Info("Environment Manager will shutdown the application.");
                Messages.ShowStaticMessage("A problem occurred while loading the System Update configuration settings. Please contact the Support Center.", "System Update", "", Messages.MessageType.ERROR, false);
                starting = false;
            }
            catch (Exception e)
            {
                logger.Severe("Exception not expected was received." + e);
                Messages.ShowStaticMessage("System Update could not start properly.", "System Update", "", Messages.MessageType.ERROR, false);
                starting = false;
            }
            if (starting)
            {
                // As with install progress, the model carries only the starting screen, and the
                // controller is given the SDK instance obtained during setup.
                GUIModel guiModel = new GUIModel(ScreenNames.SEARCH_PROGRESS);
                GUIController guiController = new GUIController(sm, guiModel);
                guiController.StartGUI(false);
            }
            else
            {
                logger.Close();
                KillProcess("UNCServer.exe");
                System.Environment.Exit(0);
            }
        }

        /// <summary>
        /// This function starts the flow showing the history update screen.
        /// </summary>
        public static void StartHistoryGUI()
        {
            // History entry. It uses the shorter setup, without SaveFirst, and puts no update data
            // on the model.
            RendavanLogger logger = RendavanLogger.Instance;
            SuSdk sm = null;
            bool starting = true;
            try
            {
                InitializeGUI();
                sm = SuSdk.Instance;
            }
            catch (LanguageNotFoundException ex)
            {
                Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "System Update", "", Messages.MessageType.ERROR, false);
                logger.Severe("Critical Nls problem detected.", ex);
                starting = false;
            }
            catch (ResourceNotLoadedException ex)
            {
                Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "System Update", "", Messages.MessageType.ERROR, false);
                logger.Severe("Critical Nls problem detected.", ex);
                starting = false;
            }
            catch (AnotherInstanceRunningException)
            {
                logger.Info("Instance Already Running Exception");
                Messages.ShowStaticMessage(ResourceManager.GetString("MSG_PREVIOUS_INSTANCE_RUNNING"), ResourceManager.ProductName, "", Messages.MessageType.ERROR, false);
                starting = false;
            }
            catch (EnvManRebootException)
            {
                logger.Info("Environment Manager will restart the application.");
                Messages.ShowStaticMessage("A problem occurred while loading the System Update configuration settings. Please wait while System Update restarts.", "System Update", "", Messages.MessageType.ERROR, false);
                starting = false;
                SuSdk.RestartApplication();
            }
            catch (EnvManShutDownException)
            {
                logger.Info("Environment Manager will shutdown the application.");
                Messages.ShowStaticMessage("A problem occurred while loading the System Update configuration settings. Please contact the Support Center.", "System Update", "", Messages.MessageType.ERROR, false);
                starting = false;
            }
            catch (Exception e)
            {
                logger.Severe("Exception not expected was received." + e);
                Messages.ShowStaticMessage("System Update could not start properly.", "System Update", "", Messages.MessageType.ERROR, false);
                starting = false;
            }
            if (starting)
            {
                GUIController guiController = new GUIController(sm, new GUIModel(ScreenNames.HISTORY));
                // Writes HISTORY to CurrentScreen on the model exposed by the controller, the same
                // value the model was built with. This happens before GUIController.StartGUI, so
                // the value is in place when the flow begins.
                guiController.Model.CurrentScreen = ScreenNames.HISTORY;
                guiController.StartGUI(false);
            }
            else
            {
                logger.Close();
                KillProcess("UNCServer.exe");
                System.Environment.Exit(0);
            }
        }
    }
}
