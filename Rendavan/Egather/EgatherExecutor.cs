/*
 * Runs the system gatherer ia.exe from the egather folder under the install directory, in a
 * complete or a minimal probe set. It does not start the gatherer itself: it starts a launcher
 * executable and passes the gatherer command, arguments, folder, type and timeout as switches. If
 * a process named IA is already running, it first waits up to 120000 ms for it to exit. An exit
 * code of 0 returns an EgatherParser on the output XML; 1, -1 and other codes each throw a
 * different exception type.
 */
using System;
using Rendavan.Environment;
using Telrevex.Util;
using Rendavan.Egather.Exceptions;
using Rendavan.Util.Log;


namespace Rendavan.Egather
{
	public class EgatherExecutor
	{
		private RendavanLogger rendavanLogger = RendavanLogger.Instance;
		private const string EGATHERFILE = "ia.exe";
		private const string EGATHERFILECOMPLETE = "sysreco";
		private const string EGATHERFILEMIN = "sysrecomin";

		private static string rendavanDirectory = EnvironmentManager.InstallDirectory;
		private static string installDirectory = EnvironmentManager.InstallDirectory;
		/// <summary>
		/// Plain concatenation, so InstallDirectory must end with a path separator.
		/// </summary>
		private static string egatherPath = installDirectory + @"egather\";
		/// <summary>
		/// The -filename value has no extension; ExecuteEgatherComplete passes the same name plus
		/// ".XML" to the parser, so the two must stay in step.
		/// </summary>
		private static string egatherCompleteArgs = "-filename\"" + egatherPath + "sysreco" + "\" -silent -local -section SYSTEM_SUMMARY REGIONAL_SETTINGS SMBIOS_INFORMATION Firmware_Information Installed_Software SMBIOS_INFORMATION DEVICE_DRIVERS_AND_SERVICES IDE_DEVICE_INFORMATION DEVICE_MANAGER_SETTINGS -p device_manager enable_hardwareid";
		private static string egatherMinimalArgs = "-filename\"" + egatherPath + "sysrecomin" + "\" -probes REGIONAL_SETTINGS GATHERER_INFORMATION SYSTEM_SUMMARY -local";

		public EgatherExecutor()
		{
		}

		private const string windowsService = "RendavanCommandLauncher.exe";
		private const string ACTION_PARAM = " /execute ";
		private const string DIRECTORY_PARAM = " /directory ";
		private const string INSTALL_TYPE_PARAM = " /type COMMAND";
		private const string ARGS_PARAM = " /arguments ";
		private const string TIMEOUT = " /timeout 300000";
		private const string SECURITY_CODE = " /securitycode ";

		private int RunAsWindowsService(string directory, string command, string arguments)
		{
			int returnValue = 9;
			try
			{
				// Each double quote becomes three before the value goes on the launcher's command
				// line; example: a"b becomes a"""b.
				directory = directory.Replace("\"","\"\"\"");
				command = command.Replace("\"","\"\"\"");
				arguments = arguments.Replace("\"","\"\"\"");

				System.Diagnostics.Process cmd = new System.Diagnostics.Process();

				// The values are not wrapped in quotes, so the launcher receives them in this
				// fixed switch order.
				string parameters = ACTION_PARAM + command + ARGS_PARAM + arguments + DIRECTORY_PARAM + directory + INSTALL_TYPE_PARAM + TIMEOUT;
				if (System.Environment.OSVersion.Platform == PlatformID.Unix)
					parameters = parameters.Replace("\\", "\\\\"); // Mono splits the line like a shell: keep the backslashes
				// The launcher is found by joining the install directory and its file name.
				System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo(rendavanDirectory+windowsService, parameters);
				startInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
				startInfo.UseShellExecute = false;

				cmd.StartInfo = startInfo;

				rendavanLogger.Info(parameters);
				rendavanLogger.Info("FileName Path: " + cmd.StartInfo.FileName.ToString());

				cmd.Start();

				// WaitForExit without a timeout blocks until exit, so this loop runs once and the
				// launcher's exit code is returned.
				while (!cmd.HasExited)
				{
					cmd.WaitForExit();
				}
				returnValue = cmd.ExitCode;
				cmd.Close();
			}
			catch (Exception e)
			{
				rendavanLogger.Severe("Error executing command.",e);
				// Any failure to start or wait gives -1, which ExecuteEgather turns into
				// EgatherRuntimeException.
				return -1;
			}
			return returnValue;
		}

		/// <summary>
		/// Starts a command directly in a normal window and waits for it. On an exception it
		/// returns the initial value 9 rather than -1.
		/// </summary>
		private int RunCmd(string cmd, string sArgs)
		{
			int returnValue = 9;
			try
			{
				System.Diagnostics.Process p = new System.Diagnostics.Process();
				System.Diagnostics.ProcessStartInfo startInfo;
				if ( null == sArgs || sArgs == "")
					startInfo = new System.Diagnostics.ProcessStartInfo(cmd);
				else
					startInfo = new System.Diagnostics.ProcessStartInfo(cmd, sArgs);

				startInfo.WindowStyle =  System.Diagnostics.ProcessWindowStyle.Normal;

				p.StartInfo = startInfo ;

				rendavanLogger.Info("\nFileName Path: {0}\n" + p.StartInfo.FileName.ToString());

				p.Start();
				
				while (!p.HasExited)
				{
					p.WaitForExit();
				}

				returnValue = p.ExitCode;
				p.Close();

			}
			catch (Exception e)
			{
				rendavanLogger.Warning("eGatherer recognition proccess was interrupted");
				rendavanLogger.Warning("Exception: {0}", e);
				return returnValue;
			}
			return returnValue;
		}


		/// <summary>
		/// Executes Rendavan applet program
		/// </summary>
		/// <param name="fileOutput">output path and filename to be used by RENDAVAN EGATHER</param>
		/// <param name="args">arguments passed to the gatherer</param>
		private EgatherParser ExecuteEgather(string fileOutput, string args)
		{
			int returnValue = 9;

			try{
				// Only the first matching process is waited for. Failures while listing or waiting
				// are logged and the run goes ahead.
				System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcesses();
				foreach(System.Diagnostics.Process p in processes)
				{
					if(StringUtilities.Compare(p.ProcessName, "IA", true))
					{
						p.WaitForExit(120000);
						break;
					}
				}
			}catch(Exception e)
			{
				rendavanLogger.Severe("An error occurred while checking if IA is running.");
			}

			returnValue = RunAsWindowsService(egatherPath, EGATHERFILE, args);

			rendavanLogger.Info("RC eGatherer: " + returnValue);

			// 0 is success; 1 throws EgatherIOException, -1 throws EgatherRuntimeException, and
			// any other code throws EgatherGeneralException.
			if (returnValue != 0)
			{
				if (returnValue == 1)
				{
					rendavanLogger.Severe("Failed to open or write the output file -> " + args );
					throw new EgatherIOException("Failed to open or write the output file");
				}
				if (returnValue == -1)
				{
					rendavanLogger.Severe("Failed to execute TVIA program.");
					throw new EgatherRuntimeException("Failed to execute TVIA program");
					
				}
				rendavanLogger.Severe("Internal error " + returnValue + ", program abort.");
				throw new EgatherGeneralException("internal error " + returnValue +", program abort()");
			}
			return new EgatherParser(fileOutput);
		}


		public EgatherParser ExecuteEgatherComplete()
		{
			// For example, with egatherPath "X\egather\" this reads "X\egather\sysreco.XML", the
			// file named in egatherCompleteArgs.
			return ExecuteEgather(egatherPath + EGATHERFILECOMPLETE + ".XML" , egatherCompleteArgs);
		}


		public EgatherParser ExecuteEgatherMinimal()
		{
			return ExecuteEgather(egatherPath + EGATHERFILEMIN + ".XML" , egatherMinimalArgs);
		}
	}
}
