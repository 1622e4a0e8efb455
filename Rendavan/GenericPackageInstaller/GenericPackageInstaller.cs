using System;
using System.IO;

using Rendavan.Beans;
using Rendavan.Engine;
using Rendavan.Util.Log;

using Telrevex.Util.Log;
using Telrevex.Util;

namespace Rendavan.GenericPackageInstaller
{
	/// <summary>
	/// Base of the package installers: keeps the update being installed, its progress
	/// and the helpers to split and run the commands of the package.
	/// </summary>
	public abstract class GenericPackageInstaller : IUpdateInstaller
	{
		/// <summary>
		/// A missing command file is returned as a failed install.
		/// </summary>
		protected const bool FILE_NOT_FOUND = false;

		protected static RendavanLogger logger = RendavanLogger.Instance;

		protected Update update = null;
		protected bool isAdiminstrator = false;
		protected int progress = 0;

		/// <summary>
		/// Filled by GetCmdArgs and kept across the steps of one install.
		/// </summary>
		protected string cmd = "";
		protected string args = "";

		public GenericPackageInstaller(Update update)
		{
			this.update = update;
			// Read once here; the subclasses refuse User Context installs when it is false.
			this.isAdiminstrator = EnvironmentUtilities.IsAdministrator;
		}

		/// <summary>
		/// Install progress of the current update (0 - 100)
		/// </summary>
		public int Progress
		{
			get { return progress; }
		}

		public abstract bool InstallUpdate();

		/// <summary>
		/// Runs the extract command of the package in its local path
		/// </summary>
		/// <param name="extractCommand">The extract command (already expanded)</param>
		protected void ExtractFiles(string extractCommand)
		{
			string extractCmd = "";
			string extractArgs = "";

			if(extractCommand == null || extractCommand.Trim() == "")
				return;

			GetCmdArgs(extractCommand, ref extractCmd, ref extractArgs);

			// A missing extract file is only logged; the command is still run.
			if(!FileExist(extractCmd))
				logger.Logger.Log(Level.WARNING, string.Format("Extract file {0} of update {1} does not exist", extractCmd, update.Title));

			// The return code is logged but does not decide the result.
			int result = WindowsServiceInstaller.ExecuteCommand(update.LocalPath, extractCmd, extractArgs);
			logger.Logger.Log(Level.INFORM, string.Format("Update {0} extracted with return code {1}", update.Title, result));

			progress = 50;
		}

		/// <summary>
		/// Checks if a file exists (relative paths are taken from the current directory)
		/// </summary>
		public static bool FileExist(string file)
		{
			if(file == null || file.Trim() == "")
				return false;

			// A relative name resolves against the process current directory, which InfInstaller
			// changes for PRELOAD updates.
			return File.Exists(file.Trim());
		}

		/// <summary>
		/// Splits a command line in the file to run and its arguments. A quoted file name
		/// ends at the closing quote; otherwise the file name is the shortest part of the
		/// line (cut at a blank) that names an existing file, or the first word.
		/// </summary>
		/// <param name="commandLine">The command line</param>
		/// <param name="command">The file to run</param>
		/// <param name="arguments">The arguments</param>
		protected void GetCmdArgs(string commandLine, ref string command, ref string arguments)
		{
			command = "";
			arguments = "";

			if(commandLine == null)
				return;

			commandLine = commandLine.Trim();

			if(commandLine.StartsWith("\""))
			{
				// With no closing quote, the whole rest of the line is the command and there are
				// no arguments.
				int end = commandLine.IndexOf('"', 1);
				if(end < 0)
				{
					command = commandLine.Substring(1);
					return;
				}
				command = commandLine.Substring(1, end - 1);
				arguments = commandLine.Substring(end + 1).Trim();
				return;
			}

			int blank = commandLine.IndexOf(' ');
			// Grows the candidate blank by blank. Example: with C:\Program missing and C:\Program
			// Files\a.exe present, "C:\Program Files\a.exe /q" gives command C:\Program
			// Files\a.exe and argument /q.
			while(blank > 0)
			{
				if(FileExist(commandLine.Substring(0, blank)))
					break;
				blank = commandLine.IndexOf(' ', blank + 1);
			}

			// No prefix named a file, so the command is the first word.
			if(blank < 0)
				blank = commandLine.IndexOf(' ');

			if(blank < 0)
				command = commandLine;
			else
			{
				command = commandLine.Substring(0, blank);
				arguments = commandLine.Substring(blank + 1).Trim();
			}
		}
	}
}
