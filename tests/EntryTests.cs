/*
 * Exercises the entry points that run without the main window by calling their private members
 * through reflection, then checking the registry values, files and message boxes they leave
 * behind. Tests that write under HKLM first snapshot each key they touch with SaveKey. Dispose
 * deletes the temporary directory and restores each snapshot: the key's values come back, or the
 * key stays deleted when it was absent before. Package writes a small package descriptor into the
 * temporary directory, so the filter tests can vary severity, reboot type and licence. The
 * self-update test runs the program as a separate mono process against a registry folder of its
 * own.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Rendavan.Beans;
using Rendavan.CommandLine;
using Rendavan.Commonscheduler;
using Rendavan.Environment;
using Rendavan.Gui.FlowScreens;
using Rendavan.Liveupdate;
using Rendavan.Util;
using Xunit;
using ResourceManager = Rendavan.Gui.Util.ResourceManager;

namespace Rendavan.Tests
{
	/// <summary>
	/// The entry points other than the main window: the /CM command line (arguments and filters),
	/// /PACKAGE, CONTINUEINSTALL, the schedule save and the message of a second start.
	/// </summary>
	[Collection("Settings")]
	public class EntryTests : IDisposable
	{
		/// <summary>
		/// Windows reads this Run key to start programs at logon; the continue-after-reboot test
		/// plants its value here.
		/// </summary>
		private const string RUN_KEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
		/// <summary>
		/// The key that SchedulerManager.Save writes the mode, day, time, task path and task
		/// parameters to.
		/// </summary>
		private const string COMMON_SCHEDULER_KEY = @"SOFTWARE\Evritra\Common Scheduler\System Update";
		/// <summary>
		/// Without NonPublic and Static, GetMethod and GetField would return null for the private
		/// members under test, and Invoke or GetValue would then throw NullReferenceException.
		/// </summary>
		private const BindingFlags ANY = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

		/// <summary>
		/// A GUID name, so each test instance gets a directory of its own for package files, the
		/// compiled executable and its marker file.
		/// </summary>
		private readonly string dir = Path.Combine(Path.GetTempPath(), "rendavan-entry-" + Guid.NewGuid().ToString("N"));
		// registry keys changed by a test: key -> (value name -> value), null when the key was absent
		private readonly Hashtable saved = new Hashtable();

		public EntryTests()
		{
			// Must exist before Package or the self-update test writes into it.
			Directory.CreateDirectory(dir);
		}

		public void Dispose()
		{
			// The recursive delete takes everything the test wrote here; the registry is then put
			// back key by key.
			Directory.Delete(dir, true);
			foreach (DictionaryEntry entry in saved)
			{
				string key = (string)entry.Key;
				// The whole key is removed first, so values a test added do not survive. With
				// throwOnMissing false, an absent key is not an error. A null snapshot means the
				// key did not exist, so it is not recreated.
				Registry.LocalMachine.DeleteSubKeyTree(key, false);
				if (entry.Value != null)
					using (RegistryKey reg = Registry.LocalMachine.CreateSubKey(key))
						foreach (DictionaryEntry value in (Hashtable)entry.Value)
							reg.SetValue((string)value.Key, value.Value);
			}
		}

		/// <summary>
		/// The first snapshot of a key wins. A second call, made after the test has already changed
		/// the key, returns early and cannot overwrite the original values.
		/// </summary>
		private void SaveKey(string key)
		{
			if (saved.ContainsKey(key))
				return;
			using (RegistryKey reg = Registry.LocalMachine.OpenSubKey(key))
			{
				// Stays null when the key is absent, which Dispose reads as "delete and do not
				// recreate".
				Hashtable values = null;
				if (reg != null)
				{
					values = new Hashtable();
					foreach (string name in reg.GetValueNames())
						values[name] = reg.GetValue(name);
				}
				saved[key] = values;
			}
		}

		/// <summary>
		/// Returns null both for a missing key and for a missing value, so one Assert.Null covers
		/// both cases.
		/// </summary>
		private static object Value(string key, string name)
		{
			using (RegistryKey reg = Registry.LocalMachine.OpenSubKey(key))
				return reg == null ? null : reg.GetValue(name);
		}

		private static object Call(object target, string method, params object[] args)
		{
			// args is spread over the method's parameters, so a caller passing a single array
			// argument must wrap it in an object[] itself.
			return target.GetType().GetMethod(method, ANY).Invoke(target, args);
		}

		/// <summary>
		/// Reads instance or static fields by name, private ones included, for asserting parser
		/// state.
		/// </summary>
		private static object Field(object target, string name)
		{
			return target.GetType().GetField(name, ANY).GetValue(target);
		}

		/// <summary>
		/// Severity and reboot are written verbatim into the type attributes; license adds a
		/// License file entry under Files. The descriptor's name attribute is the id in upper case.
		/// </summary>
		private Update Package(string id, int severity, int reboot, bool license)
		{
			string path = Path.Combine(dir, id + ".xml");
			File.WriteAllText(path,
				"<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<?pcdDescriptor version=\"0230\"?>\n" +
				"<Package name=\"" + id.ToUpper() + "\" id=\"" + id + "\" version=\"1.00\" hide=\"false\">" +
				"<Title default=\"EN\"><Desc id=\"EN\">" + id + "</Desc></Title>" +
				"<Severity type=\"" + severity + "\"/><Reboot type=\"" + reboot + "\"/>" +
				"<Install rc=\"0\" type=\"cmd\" default=\"EN\"><Cmdline id=\"EN\">setup.sh</Cmdline></Install>" +
				"<DetectInstall><_FileExists>/opt/" + id + "</_FileExists></DetectInstall>" +
				"<Files>" + (license ? "<License default=\"EN\"><File id=\"EN\"><Name>license.txt</Name>" +
				"<CRC>DA39A3EE5E6B4B0D3255BFEF95601890AFD80709</CRC><Size>0</Size></File></License>" : "") + "</Files>" +
				"<PublishingInfo><MTMs><MTM>2373</MTM></MTMs><OSs><OS>WIN7</OS></OSs><OSLangs><OSLang>EN</OSLang></OSLangs></PublishingInfo>" +
				"</Package>");
			// The Update is read back from the file just written.
			Update u = new Update(path);
			// Support-center repository with its licence shown: the setting under which the filter
			// test expects a package without a License entry to be refused for DOWNLOAD.
			u.RepositoryType = RepositoryTypes.SUPPORTCENTER;
			u.DisplayLicense = true;
			u.Status = UpdateStatus.PICK_LIST;
			return u;
		}

		/// <summary>
		/// Each row gives the '|'-separated arguments, whether ValidateArguments accepts them, and
		/// the stored search letter, action and reboot-type names. For example,
		/// "-includerebootpackages 1,3" stores RebootForced and RebootRequired, and a lower-case
		/// "a" is stored as "A". Rejected rows: -action with no value, search letter X, action
		/// REMOVE, an unknown switch, and reboot type 2.
		/// </summary>
		[Theory]
		[InlineData("-search|a|-action|list", true, "A", "LIST", "")]
		[InlineData("-search|C|-action|INSTALL|-includerebootpackages|1,3|-noreboot|-noicon", true, "C", "INSTALL", "RebootForced RebootRequired")]
		[InlineData("-search|R|-action|DOWNLOAD|-scheduler", true, "R", "DOWNLOAD", "")]
		[InlineData("-search|A|-action", false, null, null, null)]
		[InlineData("-search|X|-action|LIST", false, null, null, null)]
		[InlineData("-search|A|-action|REMOVE", false, null, null, null)]
		[InlineData("-search|A|-action|LIST|-bogus", false, null, null, null)]
		[InlineData("-search|A|-action|INSTALL|-includerebootpackages|2", false, null, null, null)]
		public void CommandLineTakesOnlyItsOwnSyntax(string line, bool valid, string search, string action, string rebootTypes)
		{
			CommandLineParameters cmd = new CommandLineParameters();
			// The string[] is wrapped in an object[] so it reaches ValidateArguments as its one
			// argument, not as separate arguments.
			Assert.Equal(valid, (bool)Call(cmd, "ValidateArguments", new object[] { line.Split('|') }));
			// The parser's fields are only checked for accepted lines.
			if (!valid)
				return;
			Assert.Equal(search, Field(cmd, "searchMode"));
			Assert.Equal(action, Field(cmd, "notifyMethod"));
			// The reboot-type names are joined with spaces; an empty list gives "", which the rows
			// without -includerebootpackages expect.
			Assert.Equal(rebootTypes, String.Join(" ", (string[])((ArrayList)Field(cmd, "arrRebootType")).ToArray(typeof(string))));
			// -noreboot only holds together with -includerebootpackages
			Assert.Equal(line.Contains("-noreboot"), (bool)Field(cmd, "noreboot"));
		}

		[Fact]
		public void CommandLineFiltersBySeverityRebootTypeAndLicence()
		{
			// Severity 1, 3 and 2 with no reboot, then reboot types 3 and 4, then a package with
			// no licence file.
			Update critical = Package("entcrit", 1, 0, true);
			Update optional = Package("entopt", 3, 0, true);
			Update rebootRequired = Package("entreq", 2, 3, true);
			Update shutdown = Package("entshut", 2, 4, true);
			Update noLicense = Package("entnolic", 2, 0, false);

			// A fresh parser for each check, so no state carries over between lines. The line is
			// first asserted valid, so a false result means the filter dropped the update and not
			// that the arguments were rejected.
			Func<string, Update, bool> passes = delegate(string line, Update u)
			{
				CommandLineParameters cmd = new CommandLineParameters();
				Assert.True((bool)Call(cmd, "ValidateArguments", new object[] { line.Split(' ') }));
				return (bool)Call(cmd, "FilterUpdatebySeverity", u);
			};

			// severity: C keeps only critical updates, R drops the optional ones
			Assert.True(passes("-search C -action LIST", critical));
			Assert.False(passes("-search C -action LIST", optional));
			Assert.False(passes("-search R -action LIST", optional));
			Assert.True(passes("-search A -action LIST", optional));
			// reboot types: installs only packages without reboot unless their type is included
			Assert.True(passes("-search A -action INSTALL", critical));
			// Type 3 is left out under INSTALL when no -includerebootpackages is given.
			Assert.False(passes("-search A -action INSTALL", rebootRequired));
			Assert.True(passes("-search A -action INSTALL -includerebootpackages 3", rebootRequired));
			// The shutdown package has reboot type 4, which the list 1,3 does not include.
			Assert.False(passes("-search A -action INSTALL -includerebootpackages 1,3", shutdown));
			Assert.True(passes("-search A -action INSTALL -includerebootpackages 1,3,4", shutdown));
			// licence: a server package without licence is listed but neither downloaded nor installed
			Assert.True(passes("-search A -action LIST", noLicense));
			// Only the package built without a License entry fails for DOWNLOAD; the same action
			// passes for a licensed one.
			Assert.False(passes("-search A -action DOWNLOAD", noLicense));
			Assert.True(passes("-search A -action DOWNLOAD", critical));
		}

		[Fact]
		public void SpecifiedPackagesAreTheOnlyOnesKeptAndHiddenOnesAreShown()
		{
			// The wanted id is added straight to the private list in lower case, while the package
			// id is "EntSpec", so the match ignores case.
			SpecifyPackage sp = new SpecifyPackage();
			ArrayList ids = (ArrayList)Field(sp, "packageIds");
			ids.Add("entspec");
			Update asked = Package("EntSpec", 2, 0, true);
			// A status other than PICK_LIST, which the check still accepts.
			asked.Status = UpdateStatus.DEFERRED;
			Update other = Package("entother", 2, 0, true);

			Assert.True((bool)Call(sp, "IsSpecifiedPackage", asked));
			// The check also sets IsSpecified on the update as a side effect.
			Assert.True(asked.IsSpecified);
			Assert.False((bool)Call(sp, "IsSpecifiedPackage", other));
			Assert.False(other.IsSpecified);
		}

		// /TELREVEX: the request file names the application whose updates are wanted (srv01 of the update server)
		[Fact]
		public void ActiveUpdateKeepsOnlyTheTargetApplicationsUpdates()
		{
			// The request names the target application and a process list of one executable.
			string xml = Path.Combine(dir, "request.xml");
			File.WriteAllText(xml, "<?xml version=\"1.0\"?>\n<package><TargetApp>Evritra Companion</TargetApp>" +
				"<ProcessList><P>companion.exe</P></ProcessList></package>");
			LiveUpdate lu = new LiveUpdate();
			// Parsing fills ProcessList and the target application that IsTargetAppUpdate compares
			// against.
			Call(lu, "ParseDocument", xml);
			// Package descriptors kept under the repository root.
			string pkgs = Path.Combine(GuiControlsTests.RepositoryRoot(), "stubs", "updateserver", "pkgs");
			Update target = new Update(Path.Combine(pkgs, "srv01", "srv01.xml"));
			target.Status = UpdateStatus.DEFERRED;

			Assert.Equal(new string[] { "companion.exe" }, lu.ProcessList);
			// srv01 matches the target application and gets IsSpecified set; srv03 does not match.
			Assert.True((bool)Call(lu, "IsTargetAppUpdate", target));
			Assert.True(target.IsSpecified);
			Assert.False((bool)Call(lu, "IsTargetAppUpdate", new Update(Path.Combine(pkgs, "srv03", "srv03.xml"))));
		}

		[Fact]
		public void ContinueAfterRebootRemovesItsRunValue()
		{
			// Snapshot before writing, so Dispose restores the Run key as it was.
			SaveKey(RUN_KEY);
			using (RegistryKey reg = Registry.LocalMachine.CreateSubKey(RUN_KEY))
				reg.SetValue("ContinueAfterReboot", EnvironmentManager.InstallDirectory + "Rendavan.exe CONTINUEINSTALL");

			// Called with no arguments, which is enough to remove the Run value.
			new ContinueAfterReboot().StartAfterReboot(new string[0]);

			Assert.Null(Value(RUN_KEY, "ContinueAfterReboot"));
		}

		[Fact]
		public void ScheduleIsStoredForTheCommonScheduler()
		{
			// The per-user scheduler settings key ends with the logon user name; both keys are
			// snapshotted before Save writes them.
			string user = @"SOFTWARE\Evritra\System Update\Preferences\UserSettings\Scheduler" + RegistryUtil.GetLogonUserName();
			SaveKey(user);
			SaveKey(COMMON_SCHEDULER_KEY);
			EnvironmentManager em = EnvironmentManager.Instance;
			em.SchedulerAbility = "YES";
			em.SchedulerFrecuency = "WEEKLY";
			em.SchedulerRunOn = "TUESDAY";
			em.SchedulerRunAt = "07:45:30";
			em.SchedulerSearchMode = "CRITICAL";
			em.SchedulerNotifyOptions = "DOWNLOADANDINSTALL -INCLUDEREBOOT";

			SchedulerManager.Instance.Save();

			// Worked values: WEEKLY gives Mode 4, TUESDAY gives DayOfWeek 2, a weekly schedule
			// keeps DayOfMonth 0, and "07:45:30" gives Hour "07" and Minute "45" with the seconds
			// dropped. CRITICAL becomes -search C, and DOWNLOADANDINSTALL -INCLUDEREBOOT becomes
			// -action INSTALL -includerebootpackages 1,3,4.
			Assert.Equal("4", Value(COMMON_SCHEDULER_KEY, "Mode"));
			Assert.Equal("2", Value(COMMON_SCHEDULER_KEY, "DayOfWeek"));
			Assert.Equal("0", Value(COMMON_SCHEDULER_KEY, "DayOfMonth"));
			Assert.Equal("07", Value(COMMON_SCHEDULER_KEY, "Hour"));
			Assert.Equal("45", Value(COMMON_SCHEDULER_KEY, "Minute"));
			Assert.Equal(EnvironmentManager.InstallDirectory + "rendavan.exe", Value(COMMON_SCHEDULER_KEY, "Task"));
			Assert.Equal("/CM -search C -action INSTALL -includerebootpackages 1,3,4 -scheduler", Value(COMMON_SCHEDULER_KEY, "TaskParameters"));

			// a value out of range is not stored
			em.SchedulerFrecuency = "MONTHLY";
			// A monthly schedule on day 31 is refused.
			em.SchedulerRunOn = "31";
			Assert.Throws<Telrevex.Commonscheduler.SchedulerException>(() => SchedulerManager.Instance.Save());
			// Mode still holds the weekly value written earlier.
			Assert.Equal("4", Value(COMMON_SCHEDULER_KEY, "Mode"));

			// the schedule screen's values: a notify option out of range puts the search mode back to recommended
			em.SchedulerNotifyOptions = "LATER";
			// Building the schedule screen's model reads the settings, and it resets both the
			// screen's key and the stored search mode.
			Assert.Equal("RECOMMENDED", new Rendavan.Gui.GUIModel(Rendavan.Gui.Util.ScreenNames.SCHEDULE_UPDATES).SchedulerInfo.TypeOfUpdatesKey);
			Assert.Equal("RECOMMENDED", em.SchedulerSearchMode);
		}

		[Fact]
		public void SelfUpdateStartsTheNewClientOrRemovesItsFolder()
		{
			// a private installation, in a registry of its own, whose newclient\uts.exe leaves a mark when it runs
			string install = Path.Combine(dir, "install") + "/";
			// MONO_REGISTRY_PATH later points the child process here, and values.xml under the
			// key's folder holds that key's values.
			string registry = Path.Combine(dir, "registry");
			string values = Path.Combine(registry, "LocalMachine/software/evritra/system update");
			Directory.CreateDirectory(install + "newclient");
			Directory.CreateDirectory(values);
			// InstallationDir makes the child treat the private folder as its installation.
			File.WriteAllText(Path.Combine(values, "values.xml"),
				"<values><value name=\"InstallationDir\" type=\"string\">" + install + "</value></values>");
			System.CodeDom.Compiler.CompilerParameters exe = new System.CodeDom.Compiler.CompilerParameters();
			exe.GenerateExecutable = true;
			exe.OutputAssembly = install + "newclient/uts.exe";
			// Compiles an executable whose only effect is to create uts-ran in the test directory,
			// so the test can tell that it ran.
			Assert.False(new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(exe, "class Uts { static void Main() { " +
				"System.IO.File.WriteAllText(@\"" + dir + "/uts-ran\", \"\"); } }").Errors.HasErrors);

			// the program moves uts.exe to newclient\temp\, starts it and ends
			System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo("mono", "\"" + new Uri(typeof(Startup).Assembly.CodeBase).LocalPath + "\"");
			info.UseShellExecute = false;
			info.RedirectStandardError = info.RedirectStandardOutput = true;
			info.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
			// HOME and TMPDIR are redirected too, so the child's per-user and temporary files land
			// in the directory Dispose deletes.
			info.EnvironmentVariables["HOME"] = dir;
			info.EnvironmentVariables["TMPDIR"] = dir;
			using (System.Diagnostics.Process program = System.Diagnostics.Process.Start(info))
			{
				// Gives the child up to 60 seconds before killing it.
				if (!program.WaitForExit(60000))
					program.Kill();
				Assert.True(program.ExitCode == 0, program.StandardError.ReadToEnd() + program.StandardOutput.ReadToEnd());
			}
			Assert.False(File.Exists(install + "newclient/uts.exe"));
			Assert.True(File.Exists(install + "newclient/temp/uts.exe"));
			// The started uts.exe runs on its own, so this polls for its mark for up to 100 × 100
			// ms = 10 seconds.
			for (int i = 0; i < 100 && !File.Exists(dir + "/uts-ran"); i++)
				System.Threading.Thread.Sleep(100);
			Assert.True(File.Exists(dir + "/uts-ran"));

			// without a new uts.exe, newclient\ is removed
			FieldInfo folder = typeof(Startup).GetField("UTS_FILE_DIRECTORY", ANY), file = typeof(Startup).GetField("UTS_FILE", ANY);
			object folderBefore = folder.GetValue(null), fileBefore = file.GetValue(null);
			// uts.exe has already been moved away, so nothing exists at the UTS_FILE set here, and
			// LaunchUTS takes the path that removes the folder.
			folder.SetValue(null, install + "newclient");
			file.SetValue(null, install + @"newclient\uts.exe");
			try
			{
				typeof(Startup).GetMethod("LaunchUTS", ANY).Invoke(null, null);
			}
			finally
			{
				// Restored in finally, so later tests see the original paths even when LaunchUTS
				// throws.
				folder.SetValue(null, folderBefore);
				file.SetValue(null, fileBefore);
			}
			Assert.False(Directory.Exists(install + "newclient"));
		}

		[Theory]
		[InlineData("/TELREVEX", "", "AU_SU_CLOSE_MESSAGE")]
		[InlineData("/TELREVEX", "/CM -search R -action LIST -scheduler", "AU_SCHEDULER_IS_RUNNING_MESSAGE")]
		[InlineData("/PACKAGE", "", "MSG_PREVIOUS_INSTANCE_RUNNING")]
		[InlineData("/CM", "", null)]
		public void SecondStartShowsTheMessageForWhatTheFirstIsDoing(string mode, string lastLaunched, string key)
		{
			// The arguments the first instance is taken to be running with; each row sets its own
			// value and restores the old one afterwards.
			FieldInfo launchArgs = typeof(Startup).GetField("LAUNCH_ARGS", ANY);
			object before = launchArgs.GetValue(null);
			launchArgs.SetValue(null, lastLaunched);
			ArrayList shown = new ArrayList();
			// A Windows Forms timer ticks on the UI thread inside the message box's modal loop. It
			// records the label of the first Messages form and closes it, which lets the blocking
			// call return.
			Timer timer = new Timer();
			timer.Interval = 200;
			timer.Tick += delegate
			{
				foreach (Form f in Application.OpenForms)
					if (f is Messages)
					{
						shown.Add(((Control)typeof(Messages).GetField("textlabel", ANY).GetValue(f)).Text);
						f.Close();
						return;
					}
			};
			timer.Start();
			try
			{
				// The mode, followed by one more argument. For /CM no message box appears, so
				// shown stays empty.
				typeof(Startup).GetMethod("ShowSingletonMessage", ANY).Invoke(null, new object[] { new string[] { mode, "x" } });
			}
			finally
			{
				timer.Dispose();
				launchArgs.SetValue(null, before);
			}
			if (key == null)
				Assert.Empty(shown);
			else
				Assert.Equal(new object[] { ResourceManager.GetString(key) }, shown.ToArray());
		}
	}
}
