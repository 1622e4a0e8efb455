/*
 * Runs an external launcher program from the install directory as a child process and returns its
 * exit code after it finishes. The public entry points pick an InstallationType and go through
 * overloads to one central routine, which checks and escapes the input, builds a single command
 * line and starts the launcher. Except on Unix, it first makes sure the local "SUService" service
 * is running. When a reboot is requested for an MSI or MSU command, it rewrites the restart flags
 * and sets ExitWindows.BNeedReboot. Empty input or any exception gives int.MinValue instead of an
 * exit code.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Runtime.CompilerServices;

using Rendavan.Util;
using Rendavan.Util.Log;
using Rendavan.Environment;

using Telrevex.XmlPackageProcessor;

namespace Rendavan.Engine
{
    /// <summary>
    /// Exception subclass whose three constructors pass their arguments to the matching base
    /// constructors.
    /// </summary>
    public class UserCancelException : Exception
    {
        public UserCancelException() 
            :base() 
        { 
        }

        public UserCancelException(String msg) 
            : base(msg)
        { 
        }

        public UserCancelException(String msg, Exception inner) 
            : base(msg, inner)
        { 
        }
    }

    /// <summary>
    /// This class allows all the part of the application using the Control Panel command,
    /// like installing the hardware or Execute a .MSI the posibility to run in administrator
    /// level
    /// </summary>
    public class WindowsServiceInstaller {

        /// <summary>
        /// The launcher's file name, joined to rendavanDirectory to form the path that is started.
        /// </summary>
        private const string windowsService = "RendavanCommandLauncher.exe";

        /// <summary>
        /// Each switch has spaces on both sides, so plain concatenation keeps the tokens apart;
        /// HIDE_WINDOW has no trailing space because no value follows it.
        /// </summary>
        private const string ACTION_PARAM = " /execute ";
        private const string DIRECTORY_PARAM = " /directory ";
        private const string INSTALL_TYPE_PARAM = " /type ";
        private const string ARGS_PARAM = " /arguments ";
        private const string SECURITY_CODE = " /securitycode ";
        private const string HIDE_WINDOW  = " /hide";

        /// <summary>
        /// Static, so it is read once when the class is initialized and then reused for every
        /// launch.
        /// </summary>
        private static string rendavanDirectory = EnvironmentManager.InstallDirectory;

        private static RendavanLogger logger = RendavanLogger.Instance;

        /// <summary>
        /// The member name is written onto the command line through the implicit ToString, e.g.
        /// "INF_BY_COMPATIBLE_ID".
        /// </summary>
        private enum InstallationType {
            COMMAND,
            SHELL,
            INF,
            INF_BY_COMPATIBLE_ID
        }

        /// <summary>
        /// Private constructor, since every member is static.
        /// </summary>
        private WindowsServiceInstaller() {
        }

        /// <summary>
        /// Calls through this four-argument overload run one at a time, because a synchronized
        /// static method locks on the type; the other overloads carry no such attribute.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.Synchronized)]
        private static int CommonExecutor(String directory, String command, String arguments, InstallationType type) {
            return CommonExecutor(directory, command, arguments, type, false, RebootType.NoBoot);
        }



        private static int CommonExecutor(String directory, String command, String arguments, InstallationType type, bool hideWindow) {
            return CommonExecutor(directory, command, arguments, type, hideWindow, RebootType.NoBoot);
        }

        private static int CommonExecutor(String directory, String command, String arguments, InstallationType type, 
                                          bool hideWindow, RebootType reboot) {
            // Stays int.MinValue on every early return and in the catch block, so callers can tell
            // that the launcher never reported an exit code.
            int result = int.MinValue;

            try {
                ServiceController controller = null;
                if (directory == null || directory =="") {
                    logger.Warning("The directory cannot be empty");
                    
                    return result;
                }
                // Each double quote becomes three, e.g. a"b turns into a"""b; the command and the
                // arguments get the same treatment below.
                directory = directory.Replace("\"", "\"\"\"");


                if (command == null || command == "")
                {
                    logger.Warning("The command or inf file cannot be empty");
                    
                    return result;
                }
                command = command.Replace("\"", "\"\"\"");
                // Null arguments become "" so the concatenation and the IndexOf calls below work.
                if (arguments != null)
                    arguments = arguments.Replace("\"", "\"\"\"");
                else
                    arguments = "";

                logger.Info("I recived this info:\nDirectory: " + directory
                                          + "\nCommand: " + command
                                          + "\nArguments: " + arguments
                                          + "\nInstall type: " + type);
                
                // The service control is missing off Windows: go straight to the launcher
                if (System.Environment.OSVersion.Platform != PlatformID.Unix) {
                // "." means the local machine; WaitForStatus is given no timeout, so a service
                // that never reaches the state blocks this thread.
                controller = new ServiceController("SUService", ".");
                if (controller.Status == ServiceControllerStatus.StopPending) {
                    controller.WaitForStatus(ServiceControllerStatus.Stopped);
                }
                if (controller.Status == ServiceControllerStatus.Stopped) {
                    controller.Start();
                    controller.WaitForStatus(ServiceControllerStatus.Running);
                }
                }

                // The MSI/MSU check ignores case, but the match on "forcerestart" is
                // case-sensitive; otherwise " /norestart " is appended.
                if (reboot == RebootType.Boot) {
                    //Check if it is a MSI
                    if (command.ToUpper().IndexOf(".MSU") > -1 || command.ToUpper().IndexOf(".MSI") > -1) {
                        if (arguments.IndexOf("forcerestart") > -1)
                            arguments = arguments.Replace("forcerestart", "norestart");
                        else
                            arguments += " /norestart ";

                        ExitWindows.BNeedReboot = true;
                    }
                }
                
                System.Diagnostics.Process updateProcess = new System.Diagnostics.Process();
                // E.g. command setup.exe, arguments /q, directory C:\x and type COMMAND give "
                // /execute setup.exe /arguments /q /directory C:\x /type COMMAND".
                String cmd = ACTION_PARAM + command + ARGS_PARAM + arguments + DIRECTORY_PARAM + directory + INSTALL_TYPE_PARAM + type;
                if (hideWindow)
                    cmd += HIDE_WINDOW;
                if (System.Environment.OSVersion.Platform == PlatformID.Unix)
                    cmd = cmd.Replace("\\", "\\\\"); // Mono splits the line like a shell: keep the backslashes

                // The path is plain concatenation, so InstallDirectory must end with a path
                // separator.
                ProcessStartInfo psi = new ProcessStartInfo(rendavanDirectory + windowsService, cmd); 
                // With shell execution off, the launcher file is started directly as a process.
                psi.UseShellExecute = false;
                updateProcess.StartInfo = psi;
                logger.Info("File name path: " + updateProcess.StartInfo.FileName.ToString());
                logger.Info("Arguments: " + cmd);
                updateProcess.Start();

                // ExitCode may only be read once the process has exited, which this loop ensures.
                while (!updateProcess.HasExited) {
                    updateProcess.WaitForExit();
                }
                result = updateProcess.ExitCode;

                updateProcess.Close();
                if (controller != null)
                    controller.Close();
            }
            catch (Exception ex) {
                // Logs the command as it stood when the error happened, which may already have its
                // quotes tripled.
                logger.Severe("Error executing command: " + command, ex);
                return result;
            }
            
            return result;
        }


        /// <summary>
        /// Runs a COMMAND-type launch with a visible window and no reboot handling.
        /// </summary>
        public static int ExecuteCommand(String directory, String command, String arguments) {
            return CommonExecutor(directory, command, arguments, InstallationType.COMMAND);
        }

        public static int ExecuteCommand(String directory, String command, String arguments, RebootType reboot) {
            return CommonExecutor(directory, command, arguments, InstallationType.COMMAND, false, reboot);
        }

        /// <summary>
        /// Same as ExecuteCommand, but the launcher also gets the /hide switch.
        /// </summary>
        public static int ExecuteHideCommand(String directory, String command, String arguments) {
            return CommonExecutor(directory, command, arguments, InstallationType.COMMAND, true);
        }

        /// <summary>
        /// Runs a SHELL-type launch and returns int.MinValue if an exception reaches this level.
        /// </summary>
        public static int ExecuteShell(String directory, String command, String arguments) {
            int result = int.MinValue;
            try {
                result = CommonExecutor(directory, command, arguments, InstallationType.SHELL);
            }
            catch(Exception e) {
                logger.Warning("Error extracting the executable file name", e);
            }

            return result;
        }
 
        /// <summary>
        /// The hardware ID travels in the launcher's /arguments field.
        /// </summary>
        public static int ExecuteInf(String directory, String infFile, String hardwareId) {
            return CommonExecutor(directory, infFile, hardwareId, InstallationType.INF);
        }

        public static int ExecuteInfByCompatibleID(String directory, String infFile, String hardwareId) {
            return CommonExecutor(directory, infFile, hardwareId, InstallationType.INF_BY_COMPATIBLE_ID);
        }

        /// <summary>
        /// Runs one SHELL launch; the call's result replaces the starting value of 1000.
        /// </summary>
        public static void Main() {
            int result = 1000;

            result = WindowsServiceInstaller.ExecuteShell(".", "\\calc.exe", "");
        }
    }
}
