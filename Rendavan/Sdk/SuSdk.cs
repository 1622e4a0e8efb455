using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

using Rendavan.Engine;
using Rendavan.Util;
using Rendavan.Util.Log;
using Rendavan.Beans;
using Rendavan.Environment;
using Rendavan.Nls;
using Rendavan.Engine.Task;
using Rendavan.Sdk.Exceptions;

using Tvsdk = Rendavan.Sdk.Event;
using Microsoft.Win32;

using Telrevex.Helpcenter;
using LocalRepository = Telrevex.Helpcenter.LocalRepository;
using Telrevex.FileDownloader;
using Telrevex.XmlPackageProcessor;
using System.Diagnostics;

using Telrevex.UNC_Authenticator;
using System.ServiceProcess;
using Telrevex.Util.Log;
using Telrevex.Util;
using Rendavan.Gui.Util;

namespace Rendavan.Sdk
{
    /// <summary>
    /// Facade over the engine tasks. Each operation stores its task in the task field, so progress,
    /// cancel, pause and IsTaskRunning always refer to the most recent operation only.
    /// </summary>
    public class SuSdk
    {

        //	Product registry key name
        //	Value which contains the install directory
        private const string PRODUCT_KEY = @"SOFTWARE\Evritra\System Update";
        private const string VALUE_DIRECTORY = "InstallationDir";
        private const string LAUNCHED = "LastLaunchedArgs";
        //setting key used to disable SU
        private const string keyname = "disabled";
        private const string APPNAME = "Rendavan";
        private const string REGISTRY_SUBKEY = @"SOFTWARE\Evritra\MND\TVSUAPPLICATION\";

        private const string UNC = @"NetPath";

        [DllImport("tvsutil.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int KillProcess(string process);

        private static SuSdk instance = null;
        private RendavanLogger rendavanLogger = null;
        private DataBase db = null;
        private EnvironmentManager env = null;
        private string appName = "TVSUAPPLICATION";
        /// <summary>
        /// Must be set before the first access to Instance, because StartApplication copies it into
        /// env.InvokeStyle.
        /// </summary>
        private static string startMode = "";
        private Task task = null;
        private bool isInstallAfterReboot = false;

        private SuSdk() { }

        public static string StartMode
        {
            get { return startMode; }
            set { startMode = value; }
        }

        /// <summary>
        /// Only "YES", in any case, disables the application. A null or any other value leaves it
        /// enabled, and so does a null env, through the catch.
        /// </summary>
        public bool IsAplicationEnabled()
        {
            string value = null;

            try
            {
                value = env.Disable;
                if (string.Compare(value, "YES", true) == 0)
                    return false;
            }
            catch (System.NullReferenceException e)
            {
                System.Console.WriteLine(e.Message);
            }
            return true;
        }

        public static SuSdk Instance
        {
            get
            {

                // Created on first access and rebuilt after ShutDownApplication sets instance back
                // to null. That rebuild runs StartApplication again, including the UNC connect and
                // the enabled check.
                if (instance == null)
                {
                    instance = new SuSdk();                    
                    instance.StartApplication();
                }

                return instance;

            }

        }

        /// <summary>Sets up the application</summary>
        private void StartApplication()
        {
            rendavanLogger = RendavanLogger.Instance;
            env = EnvironmentManager.Instance;
            try
            {
                // Logged at Severe because the static log level is still SEVERE until it is
                // replaced further down.
                rendavanLogger.Severe("Application runs with the framework: " + System.Environment.Version);
            }
            catch (Exception e)
            {
                rendavanLogger.Severe("Unable to detect the version", e);
            }

            //call to unc to get the proper net path in process
            Unc_Connect();

            //Check if we have permission to continue using the session
            if (!IsAplicationEnabled())
            {
                ShutDownApplication();
                rendavanLogger.Warning("The application is disabled, then we must finish right here.");
                rendavanLogger.Close();
                KillProcess("UNCServer.exe");
                // Ends the whole process with exit code 0; nothing after this runs.
                System.Environment.Exit(0);
            }

            env.InvokeStyle = StartMode;

            // Logger.getLogger sets the log file name from RendavanLogger.LogName. The static constructor sets this value
            // to "rendavan". We need to set it to ENV.LOGGER_FILE_NAME so it is based on the application GUID.
            RendavanLogger.LogName = env.LoggerFileName;                    

            // RendavanLogger.getLogger sets the log level according to RendavanLogger.LogLevel. The static constructor set this
            // value to "SEVERE". We need to override it with the log level from the EnvironmentManager in case we are going to
            // write in the log file
            RendavanLogger.LogLevel = env.LoggerLevel;                  

            //Verification of the DB file and creation of the internal structures 
            // to manage DB.
            db = DataBase.Instance;

            // Provide language info to the Update objects
            Update.Language = NlsResources.Instance.ActiveLanguage;
            rendavanLogger.Info("Starting the Application");
        }

        private Update[] ArrayListToUpdate(ArrayList alist)
        {
            // Never returns null: a null list gives an empty array. Every element must be an
            // Update, or ToArray throws.
            if (alist == null)
                return (Update[])new ArrayList().ToArray(typeof(Update));

            return (Update[])alist.ToArray(typeof(Update));
        }

        /// <summary>Performs a shutdown of the application</summary>
        public void ShutDownApplication()
        {
            // The inner try keeps a UNC or folder-deletion failure from skipping the database and
            // environment shutdown.
            try
            {
                try
                {
                    unc = new UNCAuthenticator(appName, env.NetworkShareFolder);
                    unc.Shutdown();

                    // Deletes %LocalAppData%\RendavanSession together with everything inside it.
                    String logPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "RendavanSession");
                    if (Directory.Exists(logPath))
                        Directory.Delete(logPath, true);

                }
                catch(Exception e)
                {
                    rendavanLogger.Severe("Has happened an exception while the UNCAuthenticator.Shutdown() was executed" + e.Message);
                }
                db.ShutDownDataBase();
                env.closeEM();
                rendavanLogger.Info("Shut Down the Application");
            }
            catch (Exception ex)
            {
                rendavanLogger.Severe("Error shutting down the application", ex);
            }
            finally
            {
                // Reset even when shutdown throws, so the next Instance access builds a new
                // object.
                instance = null;
            }
        }
        private UNCAuthenticator unc = null;

        /// <summary> Returns the updates apply to the system and change the status of the updates to PICK_LIST</summary>
        /// <returns>Update[]</returns>
        public Update[] GetApplicableUpdates(LocalRepository.searchingFolderDelegate spd, Gui.Util.showErrMsgDelegate sed)
        {
            rendavanLogger.Info("Get Applicable Updates");
            task = new ApplicableUpdatesTask();
            task.spDelegate = spd;
            task.seDelegate = sed;
            task.StartExecution();

            rendavanLogger.Info("Return Applicable Updates");

            //Remove the duplicate updates and the updates failed to download
            ArrayList updates = RemoveDownloadFailedUpdates((ArrayList)task.Response);
            Update[] updresponse = ArrayListToUpdate(updates);
            SetNumberOfCriticalPending(updresponse);
            return updresponse;
        }

        /// <summary>
        /// Removing the updates failed to download and the duplicate ids.
        /// Because we can't determine the current update is a successful update, so we will use the next update,
        /// for this reason we have to remove the update failed to downlod first and then remove the duplicate ids.
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        private ArrayList RemoveDownloadFailedUpdates(ArrayList list)
        {
            if (list != null)
            {
                // After RemoveAt, the next element moves into slot i, so i is decremented to check
                // it too. Null entries are kept.
                for (int i = 0; i < list.Count; i++)
                {
                    Update up = (Update)list[i];
                    if (up != null)
                    {
                        IList files = up.GetExternalFiles();
                        foreach (FileToDownloadBean fb in files)
                        {
                            // An update is dropped when any one of its external files is missing
                            // or fails the CRC check.
                            if (!File.Exists(fb.LocalPath) || !StringUtil.CheckFileCRC(fb.LocalPath, fb.CRC))
                            {
                                list.RemoveAt(i);
                                i--;
                                rendavanLogger.Logger.Log(Level.FINEST, string.Format("The update {0} download failed, the file {1} does not exist or the file's CRC is incorrect..", up.Title, up.LocalPath));
                                break;//Has find out one of files of the update failed, so we don't need to apply continue to verify the rest of file
                            }
                        }
                    }
                }
            }

            // Failures go first because RemoveDuplicateIDs keeps the first copy of an id. For [A
            // bad, A good, B], the result is [A good, B]. The other order would keep A bad and
            // then drop it, leaving no A at all.
            return RemoveDuplicateIDs(list);

        }

        /// <summary>
        /// Removing the duplicate ids in the array list,
        /// we will use the last update for the same ids.
        /// </summary>
        /// <param name="arr"></param>
        /// <returns></returns>
        private ArrayList RemoveDuplicateIDs(ArrayList arr)
        {
            if (arr != null)
            {
                Update upappend;
                Update upinsertion;
                for (int i = 0; i < arr.Count; i++)
                {
                    upinsertion = (Update)arr[i];
                    for (int insertion = i + 1; insertion < arr.Count; insertion++)
                    {
                        upappend = (Update)arr[insertion];
                        if (upinsertion != null && upappend != null && upinsertion.Id.ToLower() == upappend.Id.ToLower())//Ignore cases
                        {
                            arr.RemoveAt(insertion);
                            insertion--;
                        }
                    }

                }
            }

            return arr;
        }

        /// <summary> Returns the updates apply to the system that are Active Updates</summary>
        /// <returns>Update[]</returns>
        public Update[] GetApplicableActiveUpdates(LocalRepository.searchingFolderDelegate spd, Gui.Util.showErrMsgDelegate sed)
        {
            // Unlike GetApplicableUpdates, this neither filters downloads nor changes any count.
            rendavanLogger.Info("Get Applicable Active Updates");
            task = new ApplicableActiveUpdatesTask();
            task.spDelegate = spd;
            task.seDelegate = sed;
            task.StartExecution();

            rendavanLogger.Info("Return Applicable Active Updates");
            return ArrayListToUpdate((ArrayList)task.Response);
        }

        /// <summary> It downloads the Updates passed as parameters, and if the donwload is competed this function will install the updates</summary>
        /// <param name="updatesdownload"></param>
        /// <returns>Update[]</returns>
        public Update[] DownloadActiveUpdates(Update[] updatesdownload, downloadingDelegate downDelegate)
        {
            rendavanLogger.Info("Download Updates");
            task = new DownloadActiveUpdatesTask(downDelegate, true);
            task.Request = updatesdownload;
            task.StartExecution();

            rendavanLogger.Info("Return download Updates");
            return ArrayListToUpdate((ArrayList)task.Response);
        }

        public Update[] InstallActiveUpdates(Update[] updatesInstall)
        {
            rendavanLogger.Info("Install Updates");
            task = new InstallActiveUpdatesTask();
            task.Request = updatesInstall;
            task.StartExecution();

            rendavanLogger.Info("Return install Updates");
            return ArrayListToUpdate((ArrayList)task.Response);
        }


        /// <summary>This method install the updates and updates deffered</summary>
        /// <param name="updatesInstall"></param>
        /// <param name="updatesDefer"></param>
        /// <param name="downDelegate"></param>
        /// <returns></returns>
        public Update[] InstallUpdates(Update[] updatesInstall, Update[] updatesDefer, downloadingDelegate downDelegate)
        {
            rendavanLogger.Info("Install Updates");
            // Must run before the task so that isInstallAfterReboot is known when the counts are
            // stored.
            CheckRebootStatus(updatesInstall);
            task = new InstallUpdatesTask(downDelegate, true);
            ((InstallUpdatesTask)task).InstallDeferred = false;
            task.Deferred = updatesDefer;
            task.Request = updatesInstall;
            task.StartExecution();

            rendavanLogger.Info("Return install Updates");

            Update[] updresponse = ArrayListToUpdate((ArrayList)task.Response);
            // A call with only deferred updates leaves the last-installed count as it was.
            if (updatesInstall != null && updatesInstall.Length > 0)
                SetLastNumberOfUpdatesInstalled(updresponse);

            // The restart comes after the counts are stored.
            if (ExitWindows.BNeedReboot)
                ExitWindows.RestartSystem();

            return updresponse;
        }

        /// <summary>This method install only the updates deffered</summary>
        /// <param name="updatesInstall"></param>
        /// <returns></returns>
        public Update[] InstallDeferredUpdates(Update[] updatesInstall)
        {
            rendavanLogger.Info("Install Deferred Updates");
            CheckRebootStatus(updatesInstall);
            task = new InstallUpdatesTask(null, true);
            ((InstallUpdatesTask)task).InstallDeferred = true;
            task.Request = updatesInstall;
            task.StartExecution();

            rendavanLogger.Info("Return Install Deferred Updates");

            Update[] updresponse = ArrayListToUpdate((ArrayList)task.Response);
            // Called even for an empty request; SetLastNumberOfUpdatesInstalled ignores empty
            // results itself.
            SetLastNumberOfUpdatesInstalled(updresponse);

            if (ExitWindows.BNeedReboot)
                ExitWindows.RestartSystem();

            return updresponse;
        }

        /// <summary>
        /// Only ever sets the flag to true; it stays true for the life of this instance. A null
        /// entry in ups throws.
        /// </summary>
        private void CheckRebootStatus(Update[] ups)
        {
            if (ups != null)
            {
                foreach (Update up in ups)
                {
                    if (up.Status == UpdateStatus.INSTALL_AFTER_REBOOT)
                    {
                        isInstallAfterReboot = true;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Counts updates that are not declined, have a package, are critical and are not hidden.
        /// For example, 3 such updates plus 1 declined critical one give 3.
        /// </summary>
        private void SetNumberOfCriticalPending(Update[] ups)
        {
            if (ups != null)
            {
                int cp = 0;
                foreach (Update up in ups)
                    if (up.Status != UpdateStatus.DECLINED &&
                        up.Package != null &&
                        up.Package.Severity.Type == SeverityType.CRITICAL && !up.Package.Hide)
                        cp++;

                env.NumberOfCriticalPending = cp;
                // Before the first updates invocation, LastNumberOfUpdatesInstalled is 0
                env.LastNumberOfUpdatesInstalled = 0;
            }
        }

        /// <summary>
        /// Counts visible successful installs. When isInstallAfterReboot is set they add to the
        /// previous total, so 4 + 2 gives 6; otherwise the total becomes 2. The critical ones are
        /// subtracted from the pending count, for example 3 - 2 = 1, with the result kept at 0 or
        /// above.
        /// </summary>
        private void SetLastNumberOfUpdatesInstalled(Update[] ups)
        {
            if (ups != null && ups.Length > 0)
            {
                int ui = 0, cp = 0;

                foreach (Update up in ups)
                {
                    if (up != null && up.Package != null && up.Status == UpdateStatus.INSTALL_SUCCESSFUL && !up.Package.Hide)
                    {
                        ui++;

                        if (up.Package.Severity.Type == SeverityType.CRITICAL)
                            cp++;
                    }
                }

                if (isInstallAfterReboot)
                    env.LastNumberOfUpdatesInstalled += ui;
                else
                    env.LastNumberOfUpdatesInstalled = ui;

                env.NumberOfCriticalPending -= cp;
                // If for some weird reason we get a number less than 0 then set it to 0.
                if (env.NumberOfCriticalPending < 0)
                    env.NumberOfCriticalPending = 0;
            }
        }

        /// <summary>This method return a TaskEvent with information about the progress of the task</summary>
        /// <returns>TaskEvent</returns>
        public Tvsdk.TaskEvent getCurrentTaskProgress()
        {
            // Throws NullReferenceException when no task has run on this instance.
            return task.Progress;
        }

        public String GetReadme(Update update)
        {
            return GetLicenseOrReadme(update, true);
        }

        public String GetLicense(Update update)
        {
            return GetLicenseOrReadme(update, false);
        }

        /// <summary>
        /// This method gets the license or readme.
        /// </summary>
        /// <param name="update"></param>
        /// <param name="ReadmeFile"></param>
        /// <returns></returns>
        private String GetLicenseOrReadme(Update update, bool ReadmeFile)
        {
            rendavanLogger.Fine("Getting the license for update: " + update);
            rendavanLogger.Fine("Getting the Readme files: " + ReadmeFile);


            IList Updates = new ArrayList();
            FileToDownloadBean fb = null;
            string path = "";

            Updates.Add(update);

            task = new DocsDownloadTask(!env.IgnoreRMLicCRCSize);
            ((DocsDownloadTask)task).Readme = ReadmeFile;
            task.Request = Updates;
            task.StartExecution();


            if (ReadmeFile)
            {
                fb = (FileToDownloadBean)update.GetReadmeFiles()[0];
                if (fb == null)
                {
                    rendavanLogger.Fine("the readme file bean is null");
                    return null;
                }
                path = fb.LocalPath;

            }
            else
            {
                fb = (FileToDownloadBean)update.GetLicenseFiles()[0];
                if (fb == null)
                {
                    rendavanLogger.Fine("the readme file bean is null");
                    return null;
                }
                path = fb.LocalPath;
            }

            if (File.Exists(path))
            {
                return path;
            }
            else
            {
                return null;
            }

        }

        /// <summary> This method reloads all the data and rebuild all the internal structure cached within the DataBase object. </summary>
        public void ReloadUpdateData()
        {
            db.LoadUpdateData();
        }

        /// <summary> This method return a Update with the status passed as parameter</summary>
        /// <param name="status"></param>
        /// <returns>Update[]</returns>
        public Update[] GetUpdatesByStatus(UpdateStatus status)
        {
            return ArrayListToUpdate((ArrayList)db.GetUpdateWithStatus(status));
        }

        /// <summary>This method return the SystemProperties</summary>
        /// <returns>SystemProperties</returns>
        public SystemProperties GetSystemProperties()
        {
            rendavanLogger.Info("Get the System Properties");
            task = new HelloTask();
            task.StartExecution();

            SystemProperties sp = new SystemProperties();
            sp.Os = env.QOS;
            sp.OsLanguage = env.QOSLang;
            sp.Mtm = env.MTM;

            rendavanLogger.Info("Return the System Properties");
            return sp;

        }

        /// <summary>This method return the SystemProperties</summary>
        /// <returns>SystemProperties</returns>
        public SystemProperties GetMTMProperties()
        {
            rendavanLogger.Info("Get the System Properties");

            //Wait until IA is finished
            try
            {
                // Waits on the first process named IA, ignoring case, for up to 120000 ms (2
                // minutes), then goes on even if it is still running. Errors while listing
                // processes are logged and skipped.
                Process[] processes = Process.GetProcesses();
                foreach (Process process in processes)
                {
                    if (StringUtilities.Compare(process.ProcessName, "IA", true))
                    {
                        //Wait up to 2 minutes till IA has finished
                        process.WaitForExit(120000);
                        break;
                    }
                }
            }
            catch (Exception)
            {
                rendavanLogger.Severe("An error occurred while checking if IA is running.");
            }

            //Once IA is finished, get the MTM
            task = new ActiveUpdateHelloTask();
            task.StartExecution();

            SystemProperties sp = new SystemProperties();
            sp.Os = env.QOS;
            sp.OsLanguage = env.QOSLang;
            sp.Mtm = env.MTM;

            rendavanLogger.Info("Return the System Properties");
            return sp;
        }

        /// <summary>
        /// Returns true if the task is running
        /// </summary>
        /// <returns></returns>
        public bool IsTaskRunning()
        {
            if (task == null)
            {
                rendavanLogger.Finest("The task is not running and is null");
                return false;
            }
            else
            {
                rendavanLogger.Finest("Is the task running? " + task.Running);
                return task.Running;
            }
        }


        /// <summary> It cancels the task currently running</summary>
        public void CancelCurrentTask()
        {

            if (task == null)
                return;

            rendavanLogger.Info("Cancelling the current Task");
            task.Cancel();
        }

        /// <summary> Declines an update available</summary>
        /// <param name="update">Update to decline</param>
        public void DeclineUpdate(Update update)
        {
            rendavanLogger.Info("Decline update");

            try
            {
                // The status changes first, so a failure while writing the placeholder leaves the
                // update declined.
                db.ChangeStatus(update, UpdateStatus.DECLINED);

                // The suplaceholder (an .exe) keeps the descriptor's folder when the session is cleaned up,
                // so that the declined update is loaded again by the next run
                string path = EnvironmentManager.InstallDirectory + "\\session\\tvsutemp\\" + update.Id;
                // The placeholder is written only when LocalPath contains "tvsutemp" and the
                // folder InstallDirectory\session\tvsutemp\<id> exists. OpenOrCreate leaves an
                // existing file as it is.
                if (update.LocalPath.IndexOf("tvsutemp") != -1 && Directory.Exists(path))
                {
                    new FileStream(path + "\\suplaceholder.exe", FileMode.OpenOrCreate).Close();
                    File.SetAttributes(path + "\\suplaceholder.exe", FileAttributes.Hidden);
                }
            }
            catch (Exception e)
            {
                rendavanLogger.Severe("Unable to decline the update", e);
            }

            rendavanLogger.Info("Decline update success");
        }

        /// <summary> Restores an array of updates to the PICK_LIST status</summary>
        /// <param name="updates">Array of updates to restore - Normally a declined update</param>
        public void RestoreDeclinedUpdates(Update[] updates)
        {
            rendavanLogger.Info("Restore Declined updates");

            try
            {
                // An exception stops the loop; updates restored before it keep PICK_LIST. A null
                // array is caught and logged.
                foreach (Update update in updates)
                {
                    db.ChangeStatus(update, UpdateStatus.PICK_LIST);
                }
            }
            catch (Exception e)
            {
                rendavanLogger.Severe("Unable to restore the declined update", e);
            }

            rendavanLogger.Info("Restore Declined updates success");
        }


        public void DeleteExpiredAndNotSupportedUpdates()
        {
            rendavanLogger.Info("Deleting expired and not supported");
            db.DeleteExpiredAndNotSupportedUpdates();
            rendavanLogger.Info("Deleting expired and not supported success");
        }

        private static string GetProcessName()
        {
            // The executable's file name, taken as the text after its last backslash.
            String strTemp = System.Windows.Forms.Application.ExecutablePath;
            char[] filSep = new char[1] { '\\' };
            String[] resp = strTemp.Split(filSep);
            return resp[resp.Length - 1];
        }

        public static void RestartApplication()
        {
            string my_app;
            string directory;

            // The path is joined without a separator, so InstallationDir must end with a
            // backslash: "C:\X\" + "app.exe". A missing key throws NullReferenceException here,
            // outside the try.
            directory = Registry.LocalMachine.OpenSubKey(PRODUCT_KEY).GetValue(VALUE_DIRECTORY).ToString();

            my_app = GetProcessName();
            
            try
            {
                // Changes the current directory of the whole process.
                System.Environment.CurrentDirectory = EnvironmentManager.InstallDirectory;
               
                ProcessStartInfo newProcess = new ProcessStartInfo(directory + my_app);
                // The new process gets the arguments stored in LastLaunchedArgs.
                newProcess.Arguments = Registry.LocalMachine.OpenSubKey(PRODUCT_KEY).GetValue(LAUNCHED).ToString();

                newProcess.CreateNoWindow = true;
                newProcess.ErrorDialog = false;

                newProcess.UseShellExecute = false;
                Process.Start(newProcess);
            }
            catch (Exception e)
            {
                throw e;
            }

        }


        // reading value from registry
        private string Read(string KeyName)
        {

            // Opening the registry key
            RegistryKey rk = Registry.LocalMachine;
            // Returns null when the subkey is missing. The value name is upper-cased, and a value
            // that is not a string makes the cast throw, which also gives null.
            RegistryKey sk1 = rk.OpenSubKey(@REGISTRY_SUBKEY);//the key exists
            
            // If the RegistrySubKey doesn't exist -> (null)
            if (sk1 == null)
                return null;
            else
            {
                try
                {
                    // If the RegistryKey exists I get its value
                    // or null is returned.
                    return (string)sk1.GetValue(KeyName.ToUpper());
                }
                catch (Exception e)
                {
                    rendavanLogger.Severe("Error reading from the registry: " + KeyName + " key", e);
                    return null;
                }
            }
        }

        private void Unc_Connect()
        {
            //create UNCAUthenticator object, constructor needs application name (must match the one in tvtdeploy.xml file)
            UNCAuthenticator unc = new UNCAuthenticator("TVSUAPPLICATION", "//build");
            string regunc = "";
            string envnetworkfolder = "";
            // If Read throws, regunc stays "" and the comparison below goes ahead with it.
            envnetworkfolder = env.NetworkShareFolder;//this is the path we got from the config files prior to unc
            try
            {
                //read the path from the registry
                regunc = Read(UNC);
                if (regunc == null || envnetworkfolder == null)
                    return;

            }
            catch (Exception e)
            {
                this.rendavanLogger.Severe("Unable to read from the registry - ", e);
            }
            //we may have different kinds of path in config files so we have to standarized the path to compare
            if (envnetworkfolder.EndsWith(@"\"))
                envnetworkfolder = envnetworkfolder.Substring(0, envnetworkfolder.Length - 1);
            // Removes only one trailing backslash, so "\\srv\share\" and "\\srv\share" compare
            // equal. The comparison is case-sensitive.
            if (regunc.EndsWith(@"\"))
                regunc = regunc.Substring(0, regunc.Length - 1);

            //equals means no need for unc
            if (envnetworkfolder.Equals(regunc))
                return;
            //for unc path we must have the root directory for the application to find the uncserver.exe
            System.Environment.CurrentDirectory = EnvironmentManager.InstallDirectory;

            // Credentials are stored only for a UNC path, one that starts with "\\".
            if (envnetworkfolder.StartsWith(@"\\"))
                //this function will have to find the the exe in current directory, store the credentional in sdk properties file, call for unc process to start
                unc.StoreCredentials("", "");

        }

        /// <summary>
        /// reloads all impacted updates
        /// </summary>
        /// <param name="updArr"></param>
        public void ReloadUpdates(Update[] updArr)
        {
            db.ReloadUpdates(updArr);
        }

        /// <summary>
        /// deletes entire pause.xml but leaves updates in LRU
        /// </summary>
        public void DeletePauseUpdates()
        {
            db.DeletePauseUpdates();
        }

        public bool PauseCurrentTask(bool bPause)
        {
            if (task == null)
                return false;

            rendavanLogger.Info("Pausing the current Task");
            return task.Pause(bPause);
        }

        public static void Main()
        {
            SuSdk p = Instance;
            SystemProperties sys = p.GetSystemProperties();
            Update[] ups = p.GetApplicableUpdates(null, null);
            Console.WriteLine(sys.Mtm);
            Console.WriteLine(sys.Os);
            Console.WriteLine(sys.OsLanguage);

            // Throws if no applicable update was found, because ups[0] does not exist.
            p.GetLicenseOrReadme(ups[0], true);
            p.ShutDownApplication();

        }
    }
}
