/*
 * Entry point of an administrator-only updater. Main returns at once for non-admins and uses a
 * named singleton so a second copy only shows a message chosen from its first argument and the
 * arguments the running copy saved. A first copy clears temp data, drops a Run entry, may hand off
 * to a relocated uts.exe and exit, then calls LaunchApplication. LaunchApplication makes sure
 * per-user scheduler values exist, normalizes args[0], saves the arguments and starts one flow;
 * most flows first set SuSdk.StartMode and the InvokeStyle registry value.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Collections;
using System.Security.Principal;
using System.Text;

using Microsoft.Win32;

using Rendavan.CommandLine;
using Rendavan.Gui;
using Rendavan.Gui.FlowScreens;

using Rendavan.Liveupdate;

using Rendavan.Util;
using Rendavan.GenericPackageInstaller;

using TelrevexUtil = Telrevex.Util.StringUtilities;
using ResourceManager = Rendavan.Gui.Util.ResourceManager;

using Telrevex.Util;

using System.Diagnostics;
using Rendavan.Sdk;
using System.Xml.Serialization;

using Rendavan.Environment;

using Application=System.Windows.Forms.Application;
using Rendavan.Gui.CustomComponents;
using System.Threading;

namespace Rendavan {
  /// <summary>
  /// Static fields below run at type initialization, before Main, so both HKLM reads happen even
  /// for a non-administrator who returns immediately.
  /// </summary>
  public class Startup {

    // Functions
    [DllImport("tvsutil.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern void CleanTemp();

    /// <summary>
    /// Takes an executable name such as UNC_SERVER_NAME; both call sites ignore the returned int.
    /// </summary>
    [DllImport("tvsutil.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern int KillProcess(string process);

    /// <summary>
    /// Fills the caller's StringBuilder; GetSecurityCode passes one with capacity 256 and ignores
    /// the bool result.
    /// </summary>
    [DllImport("tvsutil.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    public static extern bool GetSystemInfoData(System.Text.StringBuilder pOut);
    
    // Rendavan Registry key
    private const string REGISTRY_RENDAVAN_ROOT_ENTRY = "Software\\Evritra\\System Update";
    
    // Registry keys
    private const string REGISTRY_INSTALL_DIRECTORY_ENTRY = "InstallationDir";

    // Launch parameters
    private const string TELREVEX = "TELREVEX";
    /// <summary>
    /// Compared with args[0] after every "/" and "-" is removed. SCHEDULER, TELREVEX,
    /// CONTINUEINSTALL, BeginSearch and ShowHistory match case-sensitively, PACKAGE after ToUpper,
    /// and CM case-insensitively through Compare.
    /// </summary>
    private const string SCHEDULER = "SCHEDULER";
    private const string GUI = "GUI";
    private const string MESSAGE = "MESSAGE";
    private const string COMMANDLINE = "CM";
    private const string CONTINUE_INSTALLING = "CONTINUEINSTALL";
    private const string BEGIN_SEARCH = "BeginSearch";
    private const string SHOWHISTORY = "ShowHistory";
    private const string PACKAGE = "PACKAGE";
        
    // Need to mark the path where application is allowed
    private const string FIREWALL_REGISTRY_STANDARD = "SYSTEM\\CurrentControlSet\\Services\\SharedAccess\\Parameters\\FirewallPolicy\\StandardProfile\\AuthorizedApplications\\List";
    /// <summary>
    /// SetFireWallValues writes the same name and data into this list and the standard-profile
    /// list.
    /// </summary>
    private const string FIREWALL_REGISTRY_DOMANIN = "SYSTEM\\CurrentControlSet\\Services\\SharedAccess\\Parameters\\FirewallPolicy\\DomainProfile\\AuthorizedApplications\\List";
        
    // Singleton
    private const string APPNAME = "Rendavan";
        
    // Last Launch Args
    private const string LAST_LAUNCH_ARGS = "LastLaunchedArgs";
    
    // Registry where the user option stored.
    private const string REGISTRY_RENDAVAN_RUNTIME =   "\\Preferences\\UCSettings\\RunTime";
    
    private const string INVOKE_STYLE = "InvokeStyle";
    
    /// <summary>
    /// Killed in Main's finally block and again just before LaunchUTS exits the process.
    /// </summary>
    private const string UNC_SERVER_NAME = "UNCServer.exe";

    //temporary path used to copy the content of UNC directory
    private const string UNC_TEMP_PATH = "C:\\RendavanSession";

    //For uts detect
    private static readonly string INSTALL_DIRECTORY = Startup.GetInstallDirectory;
    private static readonly string UTS_FILE_DIRECTORY = (INSTALL_DIRECTORY + @"\newclient");
    private static readonly string UTS_FILE = (Startup.UTS_FILE_DIRECTORY + @"\uts.exe");
    /// <summary>
    /// GetParent(UTS_FILE) is UTS_FILE_DIRECTORY, so the temp folder lives inside newclient and is
    /// removed whenever LaunchUTS deletes newclient.
    /// </summary>
    private static readonly string UTS_TEMP_DIRECTORY = String.Concat( Directory.GetParent( UTS_FILE ).FullName + @"\temp" );
    private static readonly string UTS_TEMP_FILE = ( UTS_TEMP_DIRECTORY + @"\uts.exe" );

    /// <summary>
    /// Read once at type initialization. A second instance therefore sees the arguments the running
    /// instance stored through SetLastLaunchArgs, which is what ShowSingletonMessage relies on.
    /// </summary>
    private static readonly string LAUNCH_ARGS = Startup.GetLastLaunchArgs;


    /// <summary>
    /// Set only by LaunchCommandLine; the field keeps the command-line flow object referenced for
    /// the rest of the run.
    /// </summary>
    private CommandLineParameters cmdLine = null;

    /// <summary>
    /// Created in LaunchTELREVEX, which calls StartLiveUpdate on it.
    /// </summary>
    private LiveUpdate telrevex = null;

    /// <summary>
    /// Created in LaunchSpecifyPackage, which calls StartSpecifyPackage on it.
    /// </summary>
    private SpecifyPackage su = null;

    public Startup() {}

    /// <summary>
    /// Windows Forms UI started from this thread needs a single-threaded apartment.
    /// </summary>
    [STAThread]
    public static void Main(string[] args) {

        String strSystemDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles);

        // only check it for Administrators
        if ( !EnvironmentUtilities.IsAdministrator ) // This is a NON ADMIN user
        {
            // Returns before the try, so the singleton is never acquired and the finally cleanup
            // does not run.
            return;
        }

        // if previous instance is already present then show a message & return.
        try {

            // The finally block also runs on this early return, so a second instance still
            // releases its singleton handle, deletes UNC_TEMP_PATH and kills UNC_SERVER_NAME.
            if( !Telrevex.Singleton.AmIFirst( APPNAME ) ) {
                ShowSingletonMessage( args );
                return;
            }
            // Constructs and discards a SURichTextBox; a failure only writes its message to the
            // console and startup continues.
            try
            {
                SURichTextBox sr = new SURichTextBox();
            }
            catch (Exception ex)
            {
                Console.WriteLine( ex.Message );
            }
            Rendavan.Startup.CleanTemp();
            // Deletes the HKLM Run value RENDAVANAfterExternalReboot so that entry is not started
            // again at a later logon.
            RegistryUtilities.DeleteRegName( RegistryUtilities.REGUTIL_KEYS.REGUTIL_KEY_HKEY_LOCAL_MACHINE, 
                                                        @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run",
                                                        "RENDAVANAfterExternalReboot");
            // If uts.exe is started, LaunchUTS calls Environment.Exit, and the finally block below
            // does not execute for that exit.
            Startup.LaunchUTS();
            new Startup().LaunchApplication( args );


        } catch (Exception) {
            // Any exception from startup or the chosen flow ends Main silently; the finally block
            // still runs.
            return;
        }
        finally {
            // Release the singleton handle when the application is complete.
            Telrevex.Singleton.Dispose();
            Rendavan.Gui.Util.Tools.KillSplash();
            // Recursive delete of the session copy; an exception here propagates out of Main
            // because it occurs inside finally.
            if (Directory.Exists(UNC_TEMP_PATH)) Directory.Delete(UNC_TEMP_PATH, true);
            KillProcess(UNC_SERVER_NAME);
        }
    }
    
    /// <summary>
    /// Runs path with a hidden window only when the file exists and blocks until it exits. The exit
    /// code is read but not returned, and start or wait errors are swallowed.
    /// </summary>
    private static void ExecuteCommand(string path, string arg)
    {
        FileInfo fi = new FileInfo(path);
        if ( fi.Exists ) 
        {
            System.Diagnostics.Process p = new System.Diagnostics.Process();
            System.Diagnostics.ProcessStartInfo ps = new System.Diagnostics.ProcessStartInfo(path, arg);
            ps.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            p.StartInfo = ps;
            int exitCode=0;
            try
            {
                p.Start();            
                // Loops until HasExited reports true, so the method does not return while the
                // child process is still running.
                while (!p.HasExited)
                    p.WaitForExit();                              
                exitCode = p.ExitCode;            
                p.Close();
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Only mode[0] is examined, with every "/" and "-" removed, so "/TELREVEX" and "TELREVEX"
    /// behave alike.
    /// </summary>
    private static void ShowSingletonMessage( string[] mode )
    {
        string invokeparam = "";
        if (mode.Length > 0)
        {
            invokeparam = mode[0].Replace("/", "");
            invokeparam = invokeparam.Replace("-", "");
        }

        // For a TELREVEX launch the message depends on what the running instance was started with.
        // Saved "/BeginSearch" or an empty value gives the close message, saved "/SCHEDULER x"
        // contains SCHEDULER and gives the scheduler message, and anything else gives the error.
        if (invokeparam == TELREVEX)
        {
            GUIManager.InitializeGUI();

            string timerParam = "";

            if (LAUNCH_ARGS.Length > 0)
            {
                timerParam = LAUNCH_ARGS.Trim().Replace("/", "");
                timerParam = timerParam.Replace("-", "");
            }
            // timerParam keeps every argument saved by the other instance joined by spaces, so
            // BeginSearch matches only when it was the sole argument.
            if (timerParam == "" || timerParam == BEGIN_SEARCH)
                Messages.ShowStaticMessage(ResourceManager.GetString("AU_SU_CLOSE_MESSAGE"), Rendavan.Gui.Util.ResourceManager.ActiveUpdateName, ResourceManager.GetString("AU_MESSAGE_HEAD_TEXT"), Messages.MessageType.MESSAGE_INFORMATION, false); // this should confirm the activeupdate
            else if (timerParam.ToUpper().IndexOf(SCHEDULER) >= 0)
                Messages.ShowStaticMessage(ResourceManager.GetString("AU_SCHEDULER_IS_RUNNING_MESSAGE"), ResourceManager.ActiveUpdateName, ResourceManager.GetString("AU_MESSAGE_HEAD_TEXT"), Messages.MessageType.MESSAGE_INFORMATION, false); // this should confirm the activeupdate
            else
                Messages.ShowStaticMessage(ResourceManager.GetString("MSG_PREVIOUS_INSTANCE_RUNNING"), ResourceManager.ProductName, "", Messages.MessageType.MESSAGE_ERROR, false);
        }
        else
            if (!TelrevexUtil.Compare(invokeparam, COMMANDLINE, true))
            {
                // Reached for any first argument other than TELREVEX and CM, including none; a CM
                // launch shows nothing. InitializeGUI runs before each message in both branches.
                GUIManager.InitializeGUI();
                Messages.ShowStaticMessage(ResourceManager.GetString("MSG_PREVIOUS_INSTANCE_RUNNING"), ResourceManager.ProductName, "", Messages.MessageType.MESSAGE_ERROR, false);
            }
    }

    
    /// <summary>
    /// Builds one space-separated string and trims it, e.g. {"/TELREVEX","a"} becomes "/TELREVEX
    /// a". The result goes into the registry through a RegistryUtil command string, and an empty
    /// array stores an empty value.
    /// </summary>
    private void SetLastLaunchArgs( string[] arguments )
    {
        string val = "";
            
        for(int i = 0; i < arguments.Length; i++)
                val += arguments[i] + " ";

        Rendavan.Util.RegistryUtil.ExecuteRegistryOperation("/add /path HKEY_LOCAL_MACHINE\\" + REGISTRY_RENDAVAN_ROOT_ENTRY +
            " /key LastLaunchedArgs /value " + val.Trim() + " /type sz");
    }
        
    /// <summary>
    /// Builds a random default schedule. r.Next(1000)%23 yields 0..22 with 0 redrawn, so hours are
    /// 1..22, minutes and seconds 1..58, and RunOn 1..27. For example, a draw of 500 gives hour 17.
    /// Any exception aborts the whole method silently.
    /// </summary>
    private static void CreateUserDefaultSchedulerReg()
    {
        try
        {
            string RunAt;
            System.Random r = new Random();
            int Hrs = r.Next(1000)%23;
            while(Hrs == 0)
            {
                Hrs = r.Next(1000)%23;
            }
            int Mins = r.Next(1000)%59;
            while(Mins == 0)
            {
                Mins = r.Next(1000)%59;
            }
            int Secs = r.Next(1000)%59;
            while(Secs == 0)
            {
                Secs = r.Next(1000)%59;
            }
            int RunOn = r.Next(1000)%28;
            while(RunOn == 0)
            {
                RunOn = r.Next(1000)%28;
            }
            // Two-digit formatting, e.g. 17, 5 and 9 become "17:05:09".
            RunAt = Hrs.ToString("00") + ":" + Mins.ToString("00") + ":" + Secs.ToString("00");
            //creating a scheduler registry here
            RegistryKey schedulerKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Evritra\\System Update",true);
            // Each level is opened writable and created under its parent only when missing. If a
            // parent such as SOFTWARE\...\Evritra is absent, OpenSubKey returns null and the
            // chained CreateSubKey throws, which the outer catch swallows.
            if(schedulerKey == null)
                schedulerKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Evritra",true).CreateSubKey("System Update");

            schedulerKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Evritra\\System Update\\Preferences",true);
            if(schedulerKey == null)
                schedulerKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Evritra\\System Update",true).CreateSubKey("Preferences");
            
            schedulerKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Evritra\\System Update\\Preferences\\UserSettings",true);
            if(schedulerKey == null)
                schedulerKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Evritra\\System Update\\Preferences",true).CreateSubKey("UserSettings");
        
            schedulerKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Evritra\\System Update\\Preferences\\UserSettings\\Scheduler",true);
            if(schedulerKey == null)
                schedulerKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Evritra\\System Update\\Preferences\\UserSettings",true).CreateSubKey("Scheduler");
        
            // Opens "Scheduler" + the logon name directly. When missing, the subkey is created
            // under Scheduler from the name without its first character.
            schedulerKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Evritra\\System Update\\Preferences\\UserSettings\\Scheduler" + RegistryUtil.GetLogonUserName(),true);
            if(schedulerKey == null)
                schedulerKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Evritra\\System Update\\Preferences\\UserSettings\\Scheduler",true).CreateSubKey(RegistryUtil.GetLogonUserName().Substring(1));

            // When either RunOn or RunAt is absent or empty, the external setter is asked to write
            // them first.
            if(schedulerKey.GetValue("RunOn") == null || schedulerKey.GetValue("RunOn").ToString() == "" || schedulerKey.GetValue("RunAt") == null || schedulerKey.GetValue("RunAt").ToString() == "")
            {
                string installDir = EnvironmentManager.InstallDirectory;
                // Removing a trailing backslash avoids a doubled separator in FileName and a
                // backslash just before the closing quote of /directory, which Windows argument
                // parsing reads as an escaped quote.
                if (installDir.EndsWith("\\"))
                    installDir = installDir.Substring(0, installDir.Length - 1);
                System.Diagnostics.Process p = new System.Diagnostics.Process();
                System.Diagnostics.ProcessStartInfo ps = new System.Diagnostics.ProcessStartInfo();
                ps.FileName = installDir + "\\RendavanCommandLauncher.exe";
                string firstPart = "/execute susetsched.exe /arguments  ";
                string argument = "randomschedulerbyservice";
                string secondPart = " /directory \"" + installDir + "\"";
                string thirdPart = " /type COMMAND /securitycode " + GetSecurityCode() + " VistaAdmin";
                // Produces /arguments  """randomschedulerbyservice""" /directory "<dir>" /type
                // COMMAND /securitycode <code> VistaAdmin.
                string exeArgs = firstPart + "\"\"\"" + argument + "\"\"\"" + secondPart + thirdPart;
                ps.Arguments = exeArgs;
                ps.CreateNoWindow = true;
                p.StartInfo = ps;
                p.Start();
                // Waits for the launcher to exit before reopening the key, so values it wrote are
                // visible to the checks below.
                while (!p.HasExited)
                    p.WaitForExit();
                //read the day and time the setter stored (Mono reads a key again only once it was closed)
                schedulerKey.Close();
                schedulerKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Evritra\\System Update\\Preferences\\UserSettings\\Scheduler" + RegistryUtil.GetLogonUserName(),true);
            }


            // These five values are overwritten on every call and are exactly the ones
            // UserSchedulerExist checks.
            schedulerKey.SetValue("Frequency" , "MONTHLY");
            schedulerKey.SetValue("NotifyOptions" , "NOTIFY");
            schedulerKey.SetValue("SchedulerAbility" , "YES");
            schedulerKey.SetValue("SchedulerLock" , "SHOW" );
            schedulerKey.SetValue("SearchMode", "RECOMMENDED");
            // The local random RunOn and RunAt are written only if the external setter left either
            // of them missing or empty.
            if (schedulerKey.GetValue("RunOn") == null || schedulerKey.GetValue("RunOn").ToString() == "" || schedulerKey.GetValue("RunAt") == null || schedulerKey.GetValue("RunAt").ToString() == "")
            {
                schedulerKey.SetValue("RunOn", RunOn.ToString());
                schedulerKey.SetValue("RunAt", RunAt);
            }

            schedulerKey.Close();            
        }
        catch (Exception)
        {
        }
    }


    /// <summary>
    /// Returns whatever text GetSystemInfoData placed in the builder; it is passed to the launcher
    /// as /securitycode.
    /// </summary>
    private static string GetSecurityCode()
    {
        StringBuilder builder = new StringBuilder(256);
        GetSystemInfoData(builder);
        return builder.ToString();
    }

    /// <summary>
    /// Returns false when the per-user key or any of its five values is missing. An exception
    /// leaves the result true, so CreateUserDefaultSchedulerReg is skipped on errors.
    /// </summary>
    private static bool UserSchedulerExist()
    {
        bool result = true;
        try
        {
            if(Registry.LocalMachine.OpenSubKey("SOFTWARE\\Evritra\\System Update\\Preferences\\UserSettings\\Scheduler" + RegistryUtil.GetLogonUserName()) == null ||
                Registry.LocalMachine.OpenSubKey("SOFTWARE\\Evritra\\System Update\\Preferences\\UserSettings\\Scheduler" + RegistryUtil.GetLogonUserName()).GetValue("Frequency") == null ||
                Registry.LocalMachine.OpenSubKey("SOFTWARE\\Evritra\\System Update\\Preferences\\UserSettings\\Scheduler" + RegistryUtil.GetLogonUserName()).GetValue("NotifyOptions") == null ||
                Registry.LocalMachine.OpenSubKey("SOFTWARE\\Evritra\\System Update\\Preferences\\UserSettings\\Scheduler" + RegistryUtil.GetLogonUserName()).GetValue("SchedulerAbility") == null ||
                Registry.LocalMachine.OpenSubKey("SOFTWARE\\Evritra\\System Update\\Preferences\\UserSettings\\Scheduler" + RegistryUtil.GetLogonUserName()).GetValue("SchedulerLock") == null ||
                Registry.LocalMachine.OpenSubKey("SOFTWARE\\Evritra\\System Update\\Preferences\\UserSettings\\Scheduler" + RegistryUtil.GetLogonUserName()).GetValue("SearchMode") == null)
                result = false;
        }
        catch(Exception)
        {
        }
        return result;
    }
    
    /// <summary>
    /// This function checks or initializes the rendavan to permitted exceptions list.
    /// Both Standard and Domain Profiles are checked for the ValueName.
    /// incase of any error the ValueName will be created
    /// </summary>
    private static void SetFireWallValues()
    {
        try
        {
            // The stored install directory is used as a prefix with no separator added. The data
            // appends ":*:Enabled:" and a description to the same path.
            string valueNameStandard = GetInstallDirectory + "rendavan.exe";
            string valueNameDomain = GetInstallDirectory + "rendavan.exe:*:Enabled:ThinkVantage System Update";
            // The standard profile is written first; if that key is missing, the null access
            // throws and the domain profile is skipped.
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(FIREWALL_REGISTRY_STANDARD, true);
            rk.SetValue(valueNameStandard, valueNameDomain);
            rk.Close();
            RegistryKey rk2 = Registry.LocalMachine.OpenSubKey(FIREWALL_REGISTRY_DOMANIN, true);
            rk2.SetValue(valueNameStandard, valueNameDomain);
            rk2.Close();
        }
        catch (System.Exception)
        {
        }
    }

    ///<summary>
    /// Launches UTS located in newclient folder.
    /// Moves the UTS file to an temprary directory and launches it.  
    /// This prevents UTS from replacing itself.
    /// On success terminates this process.</summary>
    private static void LaunchUTS()
    {
        // Relocates uts.exe before starting it. If the old temp copy was deleted but the move
        // failed, no file exists at UTS_TEMP_FILE, Start throws, the exception is swallowed and
        // normal startup continues.
        if (System.IO.File.Exists(Startup.UTS_FILE))            
        {
            if( !System.IO.Directory.Exists( Startup.UTS_TEMP_DIRECTORY ) )
                System.IO.Directory.CreateDirectory(Startup.UTS_TEMP_DIRECTORY);

            try
            {
                if (System.IO.File.Exists(Startup.UTS_TEMP_FILE))
                    System.IO.File.Delete(Startup.UTS_TEMP_FILE);
                System.IO.File.Move(Startup.UTS_FILE, Startup.UTS_TEMP_FILE);
            }
            catch (Exception)
            {
            }

            try
            {
                System.Diagnostics.Process process = new System.Diagnostics.Process();

                // Configure the process to start the uts.exe file on the moved location.
                process.StartInfo.FileName = Startup.UTS_TEMP_FILE;
                        
                // Start Process
                if (process.Start())
                {

                    // The UNC server is killed here because Environment.Exit skips Main's finally
                    // block.
                    KillProcess(UNC_SERVER_NAME);

                    // Terminate this process.
                    System.Environment.Exit(0);
                }
            }
            catch (Exception)
            {
            }
        }
        else if( System.IO.Directory.Exists( Startup.UTS_FILE_DIRECTORY ) )
        {
            // newclient exists without uts.exe, including a folder holding only an earlier temp
            // copy. Deletion is retried every five seconds with no limit until the directory is
            // gone.
            do
            {
                try
                {
                    System.IO.Directory.Delete(Startup.UTS_FILE_DIRECTORY ,true);                
                }
                catch(Exception)
                {
                    Thread.Sleep(5000);
                }
            }while( System.IO.Directory.Exists( Startup.UTS_FILE_DIRECTORY ) );
        }

    }

    /// <summary>
    /// Fetches the install directory from Registry and returns its value
    /// </summary>
    private static string GetInstallDirectory
    {
        // A missing key makes rk null and the resulting exception returns "". A missing value
        // returns null through the "as string" cast.
        get
        {
            try
            {
                RegistryKey rk = Registry.LocalMachine.OpenSubKey( REGISTRY_RENDAVAN_ROOT_ENTRY );
                return rk.GetValue( REGISTRY_INSTALL_DIRECTORY_ENTRY ) as string;
            }
            catch ( Exception )
            {
                return "";
            }
        }
    }

    /// <summary>
    /// Fetches the last launch parameter pass to RENDAVAN
    /// </summary>
    private static string GetLastLaunchArgs
    {
        // Same lookup as GetInstallDirectory: "" when the key is missing, null when the value is
        // missing.
        get
        {
            try
            {
                RegistryKey rk = Registry.LocalMachine.OpenSubKey( REGISTRY_RENDAVAN_ROOT_ENTRY );
                return rk.GetValue( LAST_LAUNCH_ARGS ) as string;
            }
            catch ( Exception )
            {
                return "";
            }
        }
    }

    ///	<summary>
    /// Rendavan is launched from LiveUpdate menu.
    /// </summary>	
    private void LaunchGUI() {

        // Used when no arguments are given; StartMode and InvokeStyle are both set before the GUI
        // starts.
        Rendavan.Sdk.SuSdk.StartMode = "MANUAL";

        SetInvokeStyleInRegistry("MANUAL");

        GUIManager.StartGUI();
    }

    /// <summary>
    /// Rendavan is launched from TELREVEX.
    /// </summary>	
    private void LaunchTELREVEX(string[] arguments) {

        this.PrintArray( "Launching TELREVEX with parameters", arguments );

        Rendavan.Sdk.SuSdk.StartMode = TELREVEX;

        SetInvokeStyleInRegistry(TELREVEX);

        // Kept in a field; StartLiveUpdate receives the arguments without their first element.
        telrevex = new LiveUpdate();

        telrevex.StartLiveUpdate( arguments );
    }

	
    /// <summary>
    /// Rendavan is launched to install a specified package.
    /// </summary>	
    private void LaunchSpecifyPackage(string[] arguments)
    {

        this.PrintArray( "Launching PACKAGE with parameters", arguments );

        Rendavan.Sdk.SuSdk.StartMode = PACKAGE;

        SetInvokeStyleInRegistry( PACKAGE );
        
        su = new SpecifyPackage( );

        su.StartSpecifyPackage( arguments );
    }

    /// <summary>
    /// Rendavan is launched from Windows Task Scheduler.
    /// </summary>	
    private void LaunchScheduler(string[] arguments)
    {
        
        this.PrintArray( "Launching SCHEDULER with parameters", arguments );

    }
	
    ///	<summary>
    /// Rendavan is launched from CommandLine.
    /// </summary>	
    private void LaunchCommandLine(string[] arguments) {
        this.PrintArray( "Launching COMMAND LINE with parameters", arguments );

        Rendavan.Sdk.SuSdk.StartMode = "MANUAL";

        SetInvokeStyleInRegistry("MANUAL");

        // Any argument ending in lowercase "scheduler" switches both StartMode and InvokeStyle
        // from MANUAL to SCHEDULER, so the registry value is written twice.
        foreach (string val in arguments)
            if (val.EndsWith("scheduler"))
            {
                Rendavan.Sdk.SuSdk.StartMode = SCHEDULER;
                SetInvokeStyleInRegistry(SCHEDULER);
                break;
            }

        cmdLine = new CommandLineParameters();

        cmdLine.StartCommanLineParameters( arguments );
    }

    /// <summary>
    /// Sets neither StartMode nor InvokeStyle; ContinueAfterReboot receives the arguments after the
    /// first one.
    /// </summary>
    private void LaunchContinueInstallingAfterReboot( string[] arguments )
    {
        ContinueAfterReboot ctr = new ContinueAfterReboot();

        ctr.StartAfterReboot( arguments );
    }
    
    /// <summary>
    /// Reached through BeginSearch; runs in MANUAL mode but opens the search progress screen
    /// instead of the main GUI.
    /// </summary>
    private void LaunchSearchingAfterUTS() 
    {

        Rendavan.Sdk.SuSdk.StartMode = "MANUAL";
        SetInvokeStyleInRegistry("MANUAL");

        GUIManager.StartSearchProgressGUI();
    }
    
    private void PrintArray(string title, string[] arrayPrint)
    {
        try
        {
            StringBuilder arg = new StringBuilder(title);
            arg.Append(" ");

            for (int i = 0; i < arrayPrint.Length; i++)
            {
                arg.Append(arrayPrint[i]);
                arg.Append(" ");
            }
        }
        catch( Exception )
        {}
    }

    ///	<summary>
    /// This is to Filter the Launch Arguments which are coming from ui.exe
    /// </summary>	
    private void LaunchApplication(string[] args) {
        // as we can not determine whether RENDAVAN is being launched for the first time or not
        // we will check for user Scheduler registry values
        if(!UserSchedulerExist())
            CreateUserDefaultSchedulerReg();

        // The no-argument case saves an empty launch string and opens the main GUI.
        if( args == null || args.Length == 0 ) {
            this.SetLastLaunchArgs(args);
            LaunchGUI();
            return;
        }

        this.PrintArray( "User Parameters: ", args );

        // GUI / TELREVEX / PACKAGE / SCHEDULER / MESSAGE
        string arguments = args[0];
        
        // Every "/" and "-" is stripped, not only a leading one, so "/CONTINUE-INSTALL" becomes
        // "CONTINUEINSTALL".
        arguments = arguments.Replace("/",""); 
        arguments = arguments.Replace("-", "");
        
        // ArrayList.Remove deletes the first equal element. For {"TELREVEX","x"} the first Remove
        // drops args[0], giving {"x"}. For {"/TELREVEX","x"} it removes nothing and the second
        // Remove drops "/TELREVEX". For {"CM","CM"} both copies go and param is empty.
        ArrayList newArgs = new ArrayList(args);
        newArgs.Remove(arguments);

        string[] param;

        if (newArgs.Count == 0)
            param = new string[0];
        else
        {
            newArgs.Remove(args[0]);
            param = (string[]) newArgs.ToArray(typeof (string));
        }

        // A first argument matching none of these returns without launching anything or updating
        // the saved launch arguments.
        if( TELREVEX == arguments ) {
            this.SetLastLaunchArgs(args);
            LaunchTELREVEX(param);
            return;
        }
        else
            if (arguments.ToUpper() == PACKAGE)
            {
                this.SetLastLaunchArgs(args);
                LaunchSpecifyPackage(param);
                return;
            }
            else
                if( SCHEDULER == arguments ) {
                    this.SetLastLaunchArgs(args);
                    LaunchScheduler(param);
                    return;
                }
            else
                if( TelrevexUtil.Compare( COMMANDLINE, arguments, true ) ) {
                    this.SetLastLaunchArgs(args);
                    LaunchCommandLine(param);
                    return;
                    
                }
                else
                    if( CONTINUE_INSTALLING == arguments ) {
                        this.SetLastLaunchArgs(args);
                        LaunchContinueInstallingAfterReboot(param);
                        return;
                    }
                    else if (BEGIN_SEARCH == arguments)
                    {
                        this.SetLastLaunchArgs(args);
                        LaunchSearchingAfterUTS();
                        return;
                    }
                    else
                    if (SHOWHISTORY == arguments)
                    {
                        this.SetLastLaunchArgs(args);
                        GUIManager.StartHistoryGUI();
                        return;
                    }
    }

    /// <summary>
    /// Writes InvokeStyle under the root entry plus REGISTRY_RENDAVAN_RUNTIME; the value is passed
    /// unquoted and errors are swallowed.
    /// </summary>
    private void SetInvokeStyleInRegistry(string val)
    {

        try
        {
            Rendavan.Util.RegistryUtil.ExecuteRegistryOperation("/add /path HKEY_LOCAL_MACHINE\\" + REGISTRY_RENDAVAN_ROOT_ENTRY + REGISTRY_RENDAVAN_RUNTIME +
                " /key InvokeStyle /value " + val + " /type sz");
        }
        catch (Exception)
        {}
    }

  } // End Of Class
} // End Of Namespace
