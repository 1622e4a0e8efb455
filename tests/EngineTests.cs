/*
 * End-to-end tests of the update engine through the SuSdk singleton. UpdateServerFixture serves
 * stubs/updateserver over HTTP with python3's http.server on a free loopback port, shared by the
 * whole class as a class fixture. Each EngineTests instance snapshots the registry values under
 * the Preferences keys, clears the session files and the marker folder, and points
 * EnvironmentManager at the server and the local repository. Dispose shuts SuSdk down, cleans up
 * and writes the saved values back. Restart shuts the instance down so the next SuSdk.Instance
 * starts a new run, which is how tests check what a later run reads back. Some tests drive the
 * descriptor, clean-up, ordering and coreq processes directly with Candidate updates.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Win32;
using Rendavan.Beans;
using Rendavan.Coreq;
using Rendavan.Engine;
using Rendavan.Engine.Process;
using Rendavan.Environment;
using Rendavan.Sdk;
using Xunit;

namespace Rendavan.Tests
{
	/// <summary>
	/// The update server stand-in (stubs/updateserver) served on 127.0.0.1 for the engine tests.
	/// </summary>
	public class UpdateServerFixture : IDisposable
	{
		/// <summary>
		/// Repository root; the stubs folders are resolved under it.
		/// </summary>
		public readonly string Root;
		public readonly string Url;
		private readonly Process server;

		public UpdateServerFixture()
		{
			Root = GuiControlsTests.RepositoryRoot();
			// Binding to port 0 lets the OS pick a free port. The listener is stopped right after
			// reading the port, so python can bind it.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			// Serves the stub server folder on that port, bound to loopback only.
			ProcessStartInfo info = new ProcessStartInfo("python3", "-m http.server " + port + " --bind 127.0.0.1 --directory " +
				Path.Combine(Root, "stubs", "updateserver"));
			// Both streams are redirected and drained by empty asynchronous handlers, so the
			// server never blocks on a full output pipe.
			info.UseShellExecute = false;
			info.RedirectStandardError = true;
			info.RedirectStandardOutput = true;
			server = Process.Start(info);
			server.ErrorDataReceived += delegate { };
			server.OutputDataReceived += delegate { };
			server.BeginErrorReadLine();
			server.BeginOutputReadLine();
			// Has no trailing slash; the hello server name below appends one.
			Url = "http://127.0.0.1:" + port;
			// Polls up to 100 times, 100 ms apart, and returns as soon as a TCP connection to the
			// port succeeds.
			for (int i = 0; i < 100; i++)
			{
				try { new TcpClient("127.0.0.1", port).Close(); return; }
				catch (SocketException) { Thread.Sleep(100); }
			}
		}

		public void Dispose()
		{
			// Kills the server and waits for it to exit, so the process and its port are released.
			server.Kill();
			server.WaitForExit();
		}
	}

	/// <summary>
	/// The engine's jobs through SuSdk against the update server stand-in and the local
	/// repository (stubs/localrepo), and the rules they rest on.
	/// </summary>
	[Collection("Settings")]
	public class EngineTests : IClassFixture<UpdateServerFixture>, IDisposable
	{
		/// <summary>
		/// HKEY_LOCAL_MACHINE path; every entry of KEYS is relative to it.
		/// </summary>
		private const string PREFERENCES = @"Software\Evritra\System Update\Preferences\";
		private static readonly string[] KEYS = { @"UCSettings\General", @"UCSettings\HTTPSHelloSettings",
			@"UCSettings\HTTPSPackageSettings", @"UCSettings\RunTime", @"UCSettings\Connection", @"UserSettings\General" };
		/// <summary>
		/// The stub packages' installers leave marker files here, for example srv03.installed
		/// holding "SRV03 2.00". Its absence means nothing was installed.
		/// </summary>
		private const string MARKERS = "/tmp/rendavan-pkgs/";

		/// <summary>
		/// Maps each key of KEYS to a Hashtable of value name to {value, kind}, which Dispose uses
		/// to write the values back.
		/// </summary>
		private readonly Hashtable saved = new Hashtable();
		private readonly UpdateServerFixture server;
		/// <summary>
		/// Session folder of the installation; CleanUp removes the files and package folders the
		/// engine leaves in it.
		/// </summary>
		private readonly string session = EnvironmentManager.InstallDirectory + "session" + Path.DirectorySeparatorChar;
		/// <summary>
		/// Per-test temp folder for Candidate copies and copied repositories.
		/// </summary>
		private readonly string work = Path.Combine(Path.GetTempPath(), "rendavan-engine-" + Guid.NewGuid().ToString("N"));

		public EngineTests(UpdateServerFixture server)
		{
			this.server = server;
			// CreateSubKey opens the key, or creates it when missing, so the snapshot works on a
			// clean machine. An absent key is saved as an empty table.
			foreach (string key in KEYS)
			{
				Hashtable values = new Hashtable();
				using (RegistryKey reg = Registry.LocalMachine.CreateSubKey(PREFERENCES + key))
					foreach (string name in reg.GetValueNames())
						values[name] = new object[] { reg.GetValue(name), reg.GetValueKind(name) };
				saved[key] = values;
			}
			// Cleaning before the test as well means leftovers from an earlier test or run cannot
			// change results.
			CleanUp();
			Directory.CreateDirectory(work);
			EnvironmentManager em = EnvironmentManager.Instance;
			em.SelectionServer = server.Url;
			em.HTTPSPackageServerName = server.Url;
			em.HTTPSHelloServerName = server.Url + "/";
			SetMachine(em);
			// The SUPPORTCENTER entry goes together with the stub local repository folder; tests
			// that replace this list drop the server's packages from their results.
			em.AryStrLocalRepositories = new string[] { "SUPPORTCENTER", Path.Combine(server.Root, "stubs", "localrepo") };
		}

		public void Dispose()
		{
			// Ends the SuSdk run before its session files are removed.
			SuSdk.Instance.ShutDownApplication();
			CleanUp();
			Directory.Delete(work, true);
			// Restore: values not in the snapshot are deleted, then the saved ones are written
			// back with their original kinds.
			foreach (string key in KEYS)
				using (RegistryKey reg = Registry.LocalMachine.CreateSubKey(PREFERENCES + key))
				{
					Hashtable values = (Hashtable)saved[key];
					foreach (string name in reg.GetValueNames())
						if (!values.ContainsKey(name))
							reg.DeleteValue(name);
					foreach (DictionaryEntry value in values)
						reg.SetValue((string)value.Key, ((object[])value.Value)[0], (RegistryValueKind)((object[])value.Value)[1]);
				}
		}

		// The machine type, OS and language the repositories' packages are for
		private static void SetMachine(EnvironmentManager em)
		{
			// Machine type, OS and language that the stub packages are published for; the active
			// update test applies them again.
			em.MTM = "2373MS1";
			em.QOS = "Windows 7";
			em.QOSLang = "en";
		}

		private void CleanUp()
		{
			if (Directory.Exists(MARKERS))
				Directory.Delete(MARKERS, true);
			// The stored data base (updates.ser), the downloaded descriptor and catalog, and the
			// level file the hello test checks. File.Delete does not throw when a file is absent.
			foreach (string file in new string[] { "updates.ser", "2373_Win7_DESC.xml", "catalog.xml", "system/SSClientCommon/3_0.xml" })
				File.Delete(session + file);
			foreach (string dir in new string[] { "temp", "tvsutemp", "loc01", "loc02", "srv01", "srv03" })
				if (Directory.Exists(session + dir))
					Directory.Delete(session + dir, true);
		}

		private static string Ids(Update[] updates)
		{
			// Formats each non-null update as "id version status", for example "srv01 1.00
			// PICK_LIST", sorted and comma-joined, so the order the engine returns does not
			// matter.
			return string.Join(",", updates.Where(u => u != null).Select(u => u.Id + " " + u.Package.Version + " " + u.Status).OrderBy(s => s).ToArray());
		}

		private static Update Find(Update[] updates, string id)
		{
			// First throws when no update has that id, which fails the test.
			return updates.First(u => u.Id == id);
		}

		// Ends this run of the program and starts another on the same installation
		private static SuSdk Restart()
		{
			// The next Instance access starts a fresh run that loads its state from the session
			// folder.
			SuSdk.Instance.ShutDownApplication();
			return SuSdk.Instance;
		}

		[Fact]
		public void HelloDownloadsTheLevelFileAndMapsThisSystem()
		{
			// Asking for the system properties runs the hello step that downloads the level file.
			SystemProperties system = SuSdk.Instance.GetSystemProperties();
			Assert.True(File.Exists(session + "system/SSClientCommon/3_0.xml"));
			Assert.False(string.IsNullOrEmpty(system.Os));
			Assert.Equal("en", system.OsLanguage);
		}

		[Fact]
		public void SearchReturnsExactlyTheUpdatesWhoseRulesHold()
		{
			// srv02's dependency is missing, srv04's checksum is wrong, loc02 is for another machine type,
			// the local repository's SRV01 0.90 is older than the server's
			Assert.Equal("loc01 1.00 PICK_LIST,srv01 1.00 PICK_LIST,srv03 2.00 PICK_LIST", Ids(SuSdk.Instance.GetApplicableUpdates(null, null)));
		}

		[Fact]
		public void SearchScansTheFoldersOfARepositoryOnAnyDrive()
		{
			// Copies three stub folders into a new repository; srv01a holds the local SRV01 0.90.
			string repository = Path.Combine(work, "repository");
			foreach (string folder in new string[] { "loc01", "loc02", "srv01a" })
			{
				Directory.CreateDirectory(Path.Combine(repository, folder));
				foreach (string file in Directory.GetFiles(Path.Combine(server.Root, "stubs", "localrepo", folder)))
					File.Copy(file, Path.Combine(repository, folder, Path.GetFileName(file)));
			}
			// Only the copied repository is listed now, with the %ANYDRV% prefix and no
			// SUPPORTCENTER entry. The result therefore has no srv03 and keeps srv01 at 0.90.
			EnvironmentManager.Instance.AryStrLocalRepositories = new string[] { "%ANYDRV%" + repository };
			Assert.Equal("loc01 1.00 PICK_LIST,loc02 1.00 PICK_LIST,srv01 0.90 PICK_LIST", Ids(SuSdk.Instance.GetApplicableUpdates(null, null)));
		}

		[Fact]
		public void SearchReadsARepositoryOnANetworkShareThroughUNCServer()
		{
			// \\host\share\repo served by the UNC server stand-in from a copy of the local repository
			string root = Path.Combine(work, "shares"), local = Path.Combine(server.Root, "stubs", "localrepo");
			// Copies the whole local repository tree, keeping relative paths, under
			// root/host/share/repo.
			foreach (string file in Directory.GetFiles(local, "*", SearchOption.AllDirectories))
			{
				string copy = Path.Combine(root, "host", "share", "repo") + file.Substring(local.Length);
				Directory.CreateDirectory(Path.GetDirectoryName(copy));
				File.Copy(file, copy);
			}
			// An authenticator is made and shut down before the share root is set, and again in
			// finally, around the search below.
			Telrevex.UNC_Authenticator.UNCAuthenticator unc = new Telrevex.UNC_Authenticator.UNCAuthenticator("TVSUAPPLICATION", "//build");
			unc.Shutdown();
			// The UNC server resolves \\host\share against this folder, where the copy was laid
			// out as host/share.
			System.Environment.SetEnvironmentVariable("UNCSERVER_SHARE_ROOT", root);
			EnvironmentManager.Instance.AryStrLocalRepositories = new string[] { @"\\host\share\repo" };
			try
			{
				Assert.Equal("loc01 1.00 PICK_LIST,srv01 0.90 PICK_LIST", Ids(SuSdk.Instance.GetApplicableUpdates(null, null)));
				// the UNC server ended from outside (as the program ends it at exit): the next search starts it again
				Process uncServer = (Process)typeof(Telrevex.UNC_Authenticator.UNCAuthenticator).GetField("uncServer",
					System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
				uncServer.Kill();
				uncServer.WaitForExit();
				// The same result after the kill shows the search starts the UNC server again.
				Assert.Equal("loc01 1.00 PICK_LIST,srv01 0.90 PICK_LIST", Ids(SuSdk.Instance.GetApplicableUpdates(null, null)));
				// A share with no folder under the root fails to connect, with this message.
				Exception e = Assert.Throws<Telrevex.UNC_Authenticator.ConnectionFailureException>(
					delegate () { new Rendavan.UNC_Authenticator.RendavanUNCAuthenticator().Connect(@"\\host\missing"); });
				Assert.Equal("Unable to access local repository", e.Message);
			}
			finally
			{
				unc.Shutdown();
				// Setting the variable to null removes it, so later tests see no share root.
				System.Environment.SetEnvironmentVariable("UNCSERVER_SHARE_ROOT", null);
			}
		}

		[Fact]
		public void InstallRunsTheInstallersAndAnotherRunSeesTheOutcome()
		{
			Update[] found = SuSdk.Instance.GetApplicableUpdates(null, null);
			// Installs all three found updates; each installer leaves its marker file.
			Update[] installed = SuSdk.Instance.InstallUpdates(found, null, null);
			Assert.Equal("loc01 1.00 INSTALL_SUCCESSFUL,srv01 1.00 INSTALL_SUCCESSFUL,srv03 2.00 INSTALL_SUCCESSFUL", Ids(installed));
			Assert.Equal("SRV03 2.00\n", File.ReadAllText(MARKERS + "srv03.installed"));
			// After a restart the stored data base still holds the three successful installs, and
			// a new search finds nothing left to install.
			Assert.Equal(3, Restart().GetUpdatesByStatus(UpdateStatus.INSTALL_SUCCESSFUL).Length);
			Assert.Empty(SuSdk.Instance.GetApplicableUpdates(null, null));

			// a session file holding a type that the data base does not store is not loaded
			SuSdk.Instance.ShutDownApplication();
			// Replaces updates.ser with a BinaryFormatter payload: an array of two Hashtables, the
			// first holding a NotStored object.
			using (FileStream file = File.Create(session + "updates.ser"))
				new BinaryFormatter().Serialize(file, new Hashtable[] { new Hashtable { { "x", new NotStored() } }, new Hashtable() });
			Assert.Empty(SuSdk.Instance.GetUpdatesByStatus(UpdateStatus.INSTALL_SUCCESSFUL));
			// Built stays false, so the loader rejected the payload before any NotStored object
			// was deserialized.
			Assert.False(NotStored.Built);
		}

		[Serializable]
		private class NotStored
		{
			/// <summary>
			/// Set only by the OnDeserialized callback, which runs only if a NotStored object is
			/// deserialized.
			/// </summary>
			public static bool Built;

			[OnDeserialized]
			private void Deserialized(StreamingContext context)
			{
				Built = true;
			}
		}

		[Fact]
		public void DownloadOnlyDefersAndALaterRunInstallsTheDeferred()
		{
			// The found updates are passed as the second argument and null as the first, which
			// downloads them and marks them DEFERRED.
			Update[] deferred = SuSdk.Instance.InstallUpdates(null, SuSdk.Instance.GetApplicableUpdates(null, null), null);
			Assert.Equal("loc01 1.00 DEFERRED,srv01 1.00 DEFERRED,srv03 2.00 DEFERRED", Ids(deferred));
			Assert.False(Directory.Exists(MARKERS));
			// The payload is fully downloaded even though nothing was installed.
			Assert.Equal(65536, new FileInfo(session + "tvsutemp/srv01/payload.bin").Length);

			// A later run reads the deferred updates back, and a new search reports them as
			// DEFERRED rather than PICK_LIST.
			Update[] stored = Restart().GetUpdatesByStatus(UpdateStatus.DEFERRED);
			Assert.Equal("loc01 1.00 DEFERRED,srv01 1.00 DEFERRED,srv03 2.00 DEFERRED", Ids(SuSdk.Instance.GetApplicableUpdates(null, null)));
			Assert.Equal("loc01 1.00 INSTALL_SUCCESSFUL,srv01 1.00 INSTALL_SUCCESSFUL,srv03 2.00 INSTALL_SUCCESSFUL",
				Ids(SuSdk.Instance.InstallDeferredUpdates(stored)));
			Assert.True(File.Exists(MARKERS + "loc01.installed"));
		}

		[Fact]
		public void ReadmeAndLicenceAreFetchedToLocalFiles()
		{
			Update[] found = SuSdk.Instance.GetApplicableUpdates(null, null);
			// Both calls return local file paths; the texts are checked by their opening words.
			Assert.StartsWith("Test driver package one (SRV01 1.00)", File.ReadAllText(SuSdk.Instance.GetReadme(Find(found, "srv01"))));
			Assert.StartsWith("Licence of LOC01 1.00", File.ReadAllText(SuSdk.Instance.GetLicense(Find(found, "loc01"))));
		}

		// What /CM -search A -action INSTALL installs: SuSdk's search through the command line's filters
		private static Update[] CommandLineInstall()
		{
			// Reaches private members of the command line class by reflection: it validates the
			// arguments, sets the static updates field (hence the null target) to the search
			// result, runs FilterUpdates, then installs what remains.
			const System.Reflection.BindingFlags ANY = System.Reflection.BindingFlags.NonPublic |
				System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static;
			Rendavan.CommandLine.CommandLineParameters cmd = new Rendavan.CommandLine.CommandLineParameters();
			Assert.True((bool)cmd.GetType().GetMethod("ValidateArguments", ANY).Invoke(cmd, new object[] { "-search A -action INSTALL -noicon".Split(' ') }));
			System.Reflection.FieldInfo updates = cmd.GetType().GetField("updates", ANY);
			updates.SetValue(null, SuSdk.Instance.GetApplicableUpdates(null, null));
			cmd.GetType().GetMethod("FilterUpdates", ANY).Invoke(cmd, null);
			return SuSdk.Instance.InstallUpdates((Update[])updates.GetValue(null), null, null);
		}

		[Fact]
		public void HiddenUpdateIsNotInstalledByLaterRunsUntilRestored()
		{
			// Declining is stored, so it must survive the restarts below.
			SuSdk.Instance.DeclineUpdate(Find(SuSdk.Instance.GetApplicableUpdates(null, null), "loc01"));
			// the install of the others cleans up the session's package folders
			Restart();
			// With loc01 declined, the command line installs only the other two.
			Assert.Equal("srv01 1.00 INSTALL_SUCCESSFUL,srv03 2.00 INSTALL_SUCCESSFUL", Ids(CommandLineInstall()));
			Update[] declined = Restart().GetUpdatesByStatus(UpdateStatus.DECLINED);
			Assert.Equal("loc01 1.00 DECLINED", Ids(declined));
			// Nothing is left: srv01 and srv03 are installed and loc01 is declined.
			Assert.Empty(CommandLineInstall());
			// Restored updates become eligible again in the next run.
			SuSdk.Instance.RestoreDeclinedUpdates(declined);
			Restart();
			Assert.Equal("loc01 1.00 INSTALL_SUCCESSFUL", Ids(CommandLineInstall()));
			Assert.True(File.Exists(MARKERS + "loc01.installed"));
		}

		[Fact]
		public void CancelStopsTheDownloadBeforeAnythingIsInstalled()
		{
			Update[] found = SuSdk.Instance.GetApplicableUpdates(null, null);
			// The progress callback cancels on its first call, during the download.
			SuSdk.Instance.InstallUpdates(found, null, delegate(long bytes) { SuSdk.Instance.CancelCurrentTask(); });
			Assert.False(Directory.Exists(MARKERS));
			// Neither markers nor the downloaded payload remain after the cancel.
			Assert.False(File.Exists(session + "tvsutemp/srv01/payload.bin"));
		}

		[Fact]
		public void PauseHoldsTheDownloadAndResumeFinishesTheInstall()
		{
			Update[] found = SuSdk.Instance.GetApplicableUpdates(null, null);
			ManualResetEvent downloading = new ManualResetEvent(false);
			Update[] installed = null;
			// The callback signals the first progress and sleeps 30 ms on each call, which slows
			// the download enough to pause it in mid-run.
			Thread install = new Thread(() => installed = SuSdk.Instance.InstallUpdates(found, null,
				delegate(long bytes) { downloading.Set(); Thread.Sleep(30); }));
			install.Start();
			downloading.WaitOne();
			// Pausing succeeds while the downloader group is the current task.
			Assert.True(SuSdk.Instance.PauseCurrentTask(true));
			Assert.Equal("DownloaderGroup", SuSdk.Instance.getCurrentTaskProgress().Event.GroupProcessName);
			// After half a second the install thread is still running and nothing has been
			// installed.
			Thread.Sleep(500);
			Assert.True(install.IsAlive);
			Assert.False(Directory.Exists(MARKERS));
			// Resuming lets the same InstallUpdates call finish with all three installs.
			Assert.True(SuSdk.Instance.PauseCurrentTask(false));
			install.Join();
			Assert.Equal("loc01 1.00 INSTALL_SUCCESSFUL,srv01 1.00 INSTALL_SUCCESSFUL,srv03 2.00 INSTALL_SUCCESSFUL", Ids(installed));
		}

		[Fact]
		public void ActiveUpdatesAreFoundDownloadedAndInstalled()
		{
			SuSdk sdk = SuSdk.Instance;
			Assert.Equal("en", sdk.GetMTMProperties().OsLanguage);
			// The machine settings are applied again after reading the MTM properties, before the
			// active search.
			SetMachine(EnvironmentManager.Instance);
			Update[] downloaded = sdk.DownloadActiveUpdates(sdk.GetApplicableActiveUpdates(null, null), null);
			// The srv03 installer was downloaded to the session folder before installing.
			Assert.Equal(197, new FileInfo(session + "tvsutemp/srv03/setup.exe").Length);
			Assert.Equal("loc01 1.00 INSTALL_SUCCESSFUL,srv01 1.00 INSTALL_SUCCESSFUL,srv03 2.00 INSTALL_SUCCESSFUL", Ids(sdk.InstallActiveUpdates(downloaded)));
		}

		// A candidate of the repository package folder, as the descriptor loader makes it
		private Update Candidate(string folder, string version)
		{
			// Folder names contain slashes, so "updateserver/pkgs/srv01" with "0.90" becomes
			// work/updateserver/pkgs/srv010.90/.
			string path = Path.Combine(work, folder + version) + Path.DirectorySeparatorChar;
			Directory.CreateDirectory(path);
			string source = Directory.GetFiles(Path.Combine(server.Root, "stubs", folder)).First(f => f.EndsWith(".xml"));
			// The regex keeps "<Package ... version=\"" and swaps the value, for example
			// version="1.00" becomes version="0.90".
			File.WriteAllText(path + Path.GetFileName(source), Regex.Replace(File.ReadAllText(source), "(<Package [^>]* version=\")[^\"]*", "${1}" + version));
			Update update = new Update(path + Path.GetFileName(source));
			update.LocalPath = path;
			update.FileName = Path.GetFileName(source);
			// Marks the candidate as coming from the SUPPORTCENTER repository.
			update.RepositoryLocation = "SUPPORTCENTER";
			return update;
		}

		[Fact]
		public void DescriminatorDropsAnOlderDeferredVersionAndKeepsTheSameOneDeferred()
		{
			SuSdk sdk = SuSdk.Instance;
			DataBase db = DataBase.Instance;
			Update old = Candidate("updateserver/pkgs/srv01", "0.90"), same = Candidate("localrepo/loc01", "1.00");
			// The data base holds srv01 0.90 and loc01 1.00 as DEFERRED.
			db.Add(old);
			db.Add(same);
			db.ChangeStatus(old, UpdateStatus.DEFERRED);
			db.ChangeStatus(same, UpdateStatus.DEFERRED);
			PackageDescriminatorProcess process = new PackageDescriminatorProcess();
			process.session = new Session();
			process.session.UpdateRequest = new ArrayList(new Update[] { Candidate("updateserver/pkgs/srv01", "1.00"), Candidate("localrepo/loc01", "1.00") });
			process.session.UpdateResponse = new ArrayList();
			// The request brings srv01 1.00, newer than the stored one, and loc01 1.00, the same
			// version.
			process.Start();
			process.PostProcess();
			// The stored loc01 at the same version stays DEFERRED, while the newer srv01 stays a
			// plain CANDIDATE.
			Assert.Equal("loc01 1.00 DEFERRED,srv01 1.00 CANDIDATE", Ids(process.session.UpdateResponse.Cast<Update>().ToArray()));
			// The older deferred srv01 0.90 is marked NOT_SUPPORTED in the data base.
			Assert.Equal("srv01 0.90 NOT_SUPPORTED", Ids(sdk.GetUpdatesByStatus(UpdateStatus.NOT_SUPPORTED)));
		}

		[Fact]
		public void CleanUpKeepsTheHighestVersionOfEachPackage()
		{
			CleanUpProcess process = new CleanUpProcess();
			process.session = new Session();
			process.session.UpdateRequest = new ArrayList(new Update[] { Candidate("updateserver/pkgs/srv01", "0.90"),
				Candidate("localrepo/loc01", "1.00"), Candidate("updateserver/pkgs/srv01", "1.10"), Candidate("updateserver/pkgs/srv01", "1.05") });
			// Called without Start. Of srv01 0.90, 1.10 and 1.05 only 1.10 remains, and the single
			// loc01 passes through.
			process.PostProcess();
			Assert.Equal("loc01 1.00 CANDIDATE,srv01 1.10 CANDIDATE", Ids(process.session.UpdateResponse.Cast<Update>().ToArray()));
		}

		[Fact]
		public void InstallOrderPutsACoreqBeforeThePackageNeedingIt()
		{
			// Given srv03 first, the order processor still puts srv01 ahead of it.
			Update[] ordered = new OrderOfInstallProcessor().ProcessUpdates(new Update[] {
				Candidate("updateserver/pkgs/srv03", "2.00"), Candidate("updateserver/pkgs/srv01", "1.00") });
			Assert.Equal(new string[] { "srv01", "srv03" }, ordered.Select(u => u.Id).ToArray());

			// srv01 and srv03 need each other, srv03 needs loc01 too: each comes once, after loc01
			Update loc01 = Candidate("localrepo/loc01", "1.00"), srv01 = Candidate("updateserver/pkgs/srv01", "1.00"),
				srv03 = Candidate("updateserver/pkgs/srv03", "2.00");
			string srv01File = srv01.LocalPath + srv01.FileName, srv03File = srv03.LocalPath + srv03.FileName;
			// Appends a _Coreq on SRV03 to srv01's descriptor and one on LOC01 to srv03's.
			File.WriteAllText(srv01File, File.ReadAllText(srv01File).Replace("</Package>", "<_Coreq name=\"SRV03\"/></Package>"));
			File.WriteAllText(srv03File, File.ReadAllText(srv03File).Replace("</Package>", "<_Coreq name=\"LOC01\"/></Package>"));
			// Despite the cycle, each update appears exactly once, with loc01 first.
			ordered = new LoadCoreqsProcessor().ProcessUpdates(new Update[] { srv03, srv01, loc01 });
			Assert.Equal(new string[] { "loc01", "srv01", "srv03" }, ordered.Select(u => u.Id).ToArray());
		}

		[Fact]
		public void DeferredUpdatesExpireAfterTheValidTimeSpanAndAreDeleted()
		{
			DataBase db = DataBase.Instance;
			Update expiring = Candidate("updateserver/pkgs/srv01", "1.00"), recent = Candidate("updateserver/pkgs/srv03", "2.00");
			// deferred today and saved with that date
			Update today = Candidate("localrepo/loc01", "1.00");
			db.Add(expiring);
			db.Add(recent);
			db.Add(today);
			// ChangeStatus stamps today's date, which loc01 keeps.
			db.ChangeStatus(expiring, UpdateStatus.DEFERRED);
			db.ChangeStatus(recent, UpdateStatus.DEFERRED);
			db.ChangeStatus(today, UpdateStatus.DEFERRED);
			// Moved back 31 and 29 days after the status change; after the restart only the
			// 31-day-old one is EXPIRED.
			expiring.DeferredDate = DateTime.Now.AddDays(-31).Ticks;
			recent.DeferredDate = DateTime.Now.AddDays(-29).Ticks;
			SuSdk sdk = Restart();
			Assert.Equal("srv01 1.00 EXPIRED", Ids(sdk.GetUpdatesByStatus(UpdateStatus.EXPIRED)));
			Assert.Equal("loc01 1.00 DEFERRED,srv03 2.00 DEFERRED", Ids(sdk.GetUpdatesByStatus(UpdateStatus.DEFERRED)));
			// Removes the expired update, so none remains in that status.
			sdk.DeleteExpiredAndNotSupportedUpdates();
			Assert.Empty(sdk.GetUpdatesByStatus(UpdateStatus.EXPIRED));
		}
	}
}
