// Stands in for RendavanCommandLauncher.exe, the product's elevation launcher (a Windows service
// front end that runs package commands, INF driver installs and tools as administrator).
// Usage: /execute X /arguments A /directory D /type COMMAND|SHELL|INF|INF_BY_COMPATIBLE_ID
//        [/hide] [/timeout ms] [/securitycode CODE VistaAdmin]
// COMMAND and SHELL run X with the arguments A in the directory D and return X's exit code
// (managed .exe files run under Mono, .sh/.bat/.cmd scripts through /bin/sh off Windows).
// INF and INF_BY_COMPATIBLE_ID stand in for the Windows driver installer: the INF file X is
// installed for the device A when it exists and names that device (or its shorter ids); the install is recorded in
// InstalledDrivers.txt beside this program and 1 is returned (0 when it does not apply).
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Rendavan.Launcher
{
	public class Launcher
	{
		private const int CANNOT_RUN = -1;
		private const int WAIT_TIMEOUT = 258;
		private const string DRIVERS_FILE = "InstalledDrivers.txt";

		private static readonly string[] SWITCHES = { "/execute", "/arguments", "/directory", "/type", "/hide", "/timeout", "/securitycode" };

		public static int Main(string[] args)
		{
			Hashtable switches = ParseSwitches(args);
			string command = UnixPath((string)switches["/execute"]);
			string arguments = (string)switches["/arguments"];
			string directory = UnixPath((string)switches["/directory"]);
			string type = ((string)switches["/type"] ?? "COMMAND").ToUpper();
			int timeout = -1;
			if (switches["/timeout"] != null)
				int.TryParse((string)switches["/timeout"], out timeout);

			if (command == null || command == "")
			{
				Console.Error.WriteLine("RendavanCommandLauncher: no /execute given");
				return CANNOT_RUN;
			}
			if (directory == null || directory == "" || !Directory.Exists(directory))
				directory = Environment.CurrentDirectory;

			try
			{
				switch (type)
				{
					case "INF":
					case "INF_BY_COMPATIBLE_ID":
						return InstallInf(directory, command, arguments ?? "", type);
					default:
						return Run(directory, command, arguments ?? "", timeout);
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("RendavanCommandLauncher: " + e.Message);
				return CANNOT_RUN;
			}
		}

		// The words of the command line between one switch and the next, joined again by blanks;
		// a word that held blanks (it was quoted) is quoted again.
		private static Hashtable ParseSwitches(string[] args)
		{
			Hashtable switches = new Hashtable();
			string current = null;
			StringBuilder value = new StringBuilder();
			foreach (string arg in args)
			{
				if (Array.IndexOf(SWITCHES, arg.ToLower()) >= 0)
				{
					if (current != null)
						switches[current] = value.ToString();
					current = arg.ToLower();
					value.Length = 0;
					if (current == "/hide")
						switches[current] = "";
					continue;
				}
				if (current == null)
					continue;
				if (value.Length > 0)
					value.Append(' ');
				value.Append(arg.IndexOf(' ') >= 0 ? "\"" + arg + "\"" : arg);
			}
			if (current != null && current != "/hide")
				switches[current] = value.ToString();
			if (switches["/directory"] != null)
				switches["/directory"] = ((string)switches["/directory"]).Trim('"');
			if (switches["/execute"] != null)
				switches["/execute"] = ((string)switches["/execute"]).Trim('"');
			if (switches["/timeout"] != null)
				switches["/timeout"] = ((string)switches["/timeout"]).Trim('"');
			return switches;
		}

		private static bool OffWindows
		{
			get { return Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX; }
		}

		private static string UnixPath(string path)
		{
			if (path == null || !OffWindows)
				return path;
			path = path.Replace('\\', '/');
			while (path.IndexOf("//") >= 0)
				path = path.Replace("//", "/");
			if (path.Length > 1 && path.EndsWith("/"))
				path = path.Substring(0, path.Length - 1);
			return path;
		}

		// Finds the program: as given, in the working directory, then on the PATH;
		// a name without extension also tries .exe, .sh, .bat and .cmd.
		private static string FindProgram(string directory, string command)
		{
			string[] extensions = Path.HasExtension(command) ? new string[] { "" } : new string[] { "", ".exe", ".sh", ".bat", ".cmd" };
			ArrayList folders = new ArrayList();
			if (Path.IsPathRooted(command))
				folders.Add("");
			else
			{
				folders.Add(directory);
				string path = Environment.GetEnvironmentVariable("PATH");
				if (path != null)
					folders.AddRange(path.Split(Path.PathSeparator));
			}
			foreach (string folder in folders)
				foreach (string extension in extensions)
				{
					string file = folder == "" ? command + extension : Path.Combine(folder, command + extension);
					if (File.Exists(file))
						return Path.GetFullPath(file);
				}
			return null;
		}

		private static bool IsManagedAssembly(string file)
		{
			try
			{
				System.Reflection.AssemblyName.GetAssemblyName(file);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		// Mono splits a command line like a shell does: a backslash escapes the next character.
		private static string ForCommandLine(string arguments)
		{
			return OffWindows ? arguments.Replace("\\", "\\\\") : arguments;
		}

		private static int Run(string directory, string command, string arguments, int timeout)
		{
			string program = FindProgram(directory, command);
			if (program == null)
			{
				Console.Error.WriteLine("RendavanCommandLauncher: cannot find " + command);
				return CANNOT_RUN;
			}

			ProcessStartInfo info;
			string extension = Path.GetExtension(program).ToLower();
			if (!OffWindows)
				info = new ProcessStartInfo(program, arguments);
			else if (extension == ".sh" || extension == ".bat" || extension == ".cmd")
				info = new ProcessStartInfo("/bin/sh", "\"" + program + "\" " + ForCommandLine(arguments));
			else if (extension == ".exe" || extension == ".dll")
			{
				if (!IsManagedAssembly(program))
				{
					Console.Error.WriteLine("RendavanCommandLauncher: " + program + " is not a program this system can run");
					return CANNOT_RUN;
				}
				info = new ProcessStartInfo("mono", "\"" + program + "\" " + ForCommandLine(arguments));
			}
			else
				info = new ProcessStartInfo(program, ForCommandLine(arguments));

			info.WorkingDirectory = directory;
			info.UseShellExecute = false;
			info.CreateNoWindow = true;

			using (Process process = Process.Start(info))
			{
				if (timeout > 0)
				{
					if (!process.WaitForExit(timeout))
					{
						process.Kill();
						return WAIT_TIMEOUT;
					}
				}
				process.WaitForExit();
				return process.ExitCode;
			}
		}

		// The INF applies when it exists and one of its model lines names the device: the hardware id
		// of the device, or a less specific id of it (the id without its SUBSYS and REV parts).
		private static int InstallInf(string directory, string infFile, string hardwareId, string type)
		{
			string inf = Path.IsPathRooted(infFile) ? infFile : Path.Combine(directory, infFile);
			hardwareId = hardwareId.Trim().Trim('"');
			if (!File.Exists(inf) || hardwareId == "")
				return 0;

			string service = Path.GetFileNameWithoutExtension(inf);
			string version = "";
			bool named = false;
			foreach (string rawLine in File.ReadAllLines(inf))
			{
				string line = rawLine;
				int comment = line.IndexOf(';');
				if (comment >= 0)
					line = line.Substring(0, comment);
				string[] parts = line.Split(new char[] { '=' }, 2);
				if (parts.Length < 2)
					continue;
				string key = parts[0].Trim();
				string[] values = parts[1].Split(',');
				if (string.Compare(key, "DriverVer", true) == 0 && values.Length > 1)
					version = values[1].Trim();
				else if (string.Compare(key, "AddService", true) == 0)
					service = values[0].Trim();
				else if (key.StartsWith("%"))
					for (int i = 1; i < values.Length; i++)
						if (values[i].Trim() != "" && hardwareId.StartsWith(values[i].Trim(), StringComparison.OrdinalIgnoreCase))
							named = true;
			}
			if (!named)
				return 0;

			string record = hardwareId + "\t" + Path.GetFullPath(inf) + "\t" + service + "\t" + version + "\t" +
				DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss") + "\t" + type;
			string drivers = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DRIVERS_FILE);
			File.AppendAllText(drivers, record + Environment.NewLine);
			return 1;
		}
	}
}
