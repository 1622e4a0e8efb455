// Stands in for susetsched.exe, the product's setter of its task in the Windows Task Scheduler, which the
// program runs through RendavanCommandLauncher.exe (working directory: the install directory):
//   susetsched update task=NAME trigger=T action=A triggertype=monthly time=YYYY-MM-DDTHH:MM:SS day=N
//              actiontype=exe path=0 user=local argument=1..4    creates or replaces the task
//   susetsched deleteschedulerbyservice                            removes the task
//   susetsched randomschedulerbyservice                            creates the task at a random day and time
// The task is kept as NAME.task (name=value lines) in the working directory, where a later run finds it. The
// random day and time are also stored as the user's RunOn and RunAt, where the program reads its schedule.
// Exit codes: 0 done, 1 bad arguments, 2 the task file could not be written or removed.
using System;
using System.Collections;
using System.IO;
using System.Text;
using Microsoft.Win32;

namespace Rendavan.SetSched
{
	public class SetSched
	{
		private const string DEFAULT_TASK = "RENDAVANUpdateTask";
		private const string USER_SCHEDULER = @"SOFTWARE\Evritra\System Update\Preferences\UserSettings\Scheduler\";

		public static int Main(string[] args)
		{
			// the launcher hands the arguments over in quotes; take the words of all of them
			string line = String.Join(" ", args).Replace("\"", " ");
			string[] words = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
				return Usage();

			string command = words[0].ToLower();
			SortedList values = new SortedList();
			for (int i = 1; i < words.Length; i++)
			{
				int equal = words[i].IndexOf('=');
				if (equal <= 0)
					return Usage();
				values[words[i].Substring(0, equal).ToLower()] = words[i].Substring(equal + 1);
			}
			string task = values.ContainsKey("task") ? (string)values["task"] : DEFAULT_TASK;
			string file = Path.Combine(Environment.CurrentDirectory, task + ".task");

			try
			{
				switch (command)
				{
					case "update":
						if (!values.ContainsKey("time") || !values.ContainsKey("day") || !values.ContainsKey("argument"))
							return Usage();
						Write(file, values);
						break;
					case "randomschedulerbyservice":
						Random r = new Random();
						values["task"] = task;
						values["triggertype"] = "monthly";
						values["day"] = r.Next(1, 29).ToString();
						values["time"] = DateTime.Today.ToString("yyyy-MM-dd") + "T" + r.Next(1, 24).ToString("00") + ":" + r.Next(1, 60).ToString("00") + ":" + r.Next(1, 60).ToString("00");
						values["argument"] = "1";
						Write(file, values);
						using (RegistryKey user = Registry.LocalMachine.CreateSubKey(USER_SCHEDULER + Environment.UserName))
						{
							user.SetValue("RunOn", values["day"]);
							user.SetValue("RunAt", ((string)values["time"]).Substring(11));
						}
						break;
					case "deleteschedulerbyservice":
						if (File.Exists(file))
							File.Delete(file);
						break;
					default:
						return Usage();
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("susetsched: " + e.Message);
				return 2;
			}
			return 0;
		}

		private static void Write(string file, SortedList values)
		{
			StringBuilder text = new StringBuilder();
			foreach (DictionaryEntry value in values)
				text.Append(value.Key).Append('=').Append(value.Value).Append('\n');
			File.WriteAllText(file, text.ToString());
		}

		private static int Usage()
		{
			Console.Error.WriteLine("usage: susetsched update task=NAME ... time=YYYY-MM-DDTHH:MM:SS day=N argument=N | deleteschedulerbyservice | randomschedulerbyservice");
			return 1;
		}
	}
}
