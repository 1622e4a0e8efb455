/*
 * Tests that the GUR2 rule engine judges descriptor rules against a canned egather XML file, the
 * live machine, the registry, the file system and candidate updates, and that a shell install is
 * judged by its exit code. Each test gets a fresh temp folder holding sysreco.XML. Descriptor
 * writes a package descriptor into a subfolder of it, and Gur pairs a GUR2 holding that descriptor
 * with an EgatherParser over the same file. Dispose clears the static GUR2.CandidateUpdates, the
 * test registry key and the folder, because the coreq test sets that shared static list.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Rendavan.Beans;
using Rendavan.Egather;
using Rendavan.GenericPackageInstaller;
using Rendavan.Gur;
using Xunit;

namespace Rendavan.Tests
{
	/// <summary>
	/// xUnit builds a new instance for each test, so the constructor and Dispose bracket every
	/// single test.
	/// </summary>
	public class DetectionTests : IDisposable
	{
		/// <summary>
		/// Subkey of HKEY_CURRENT_USER that the registry rule test creates and Dispose removes.
		/// </summary>
		private const string REGISTRY_KEY = @"Software\RendavanDetectionTest";

		// egather output of a machine: PnP ids, a driver, BIOS, vendor, OS and CPU width
		private const string EGATHER =
			"<EGATHER>" +
			"<SECTION ID=\"SYSTEM SUMMARY\">" +
			"<TABLE ID=\"System Summary\"><ROW ID=\"\"><ASC ID=\"System Vendor\">LENOVO</ASC><ASC ID=\"System Model\">2345ABC</ASC></ROW></TABLE>" +
			"<TABLE ID=\"Operating System\"><ROW ID=\"\"><ASC ID=\"OS\">WIN7-PRO.SP1</ASC><ASC ID=\"CPU Address Width\">64</ASC><ASC ID=\"CPU Architecture\">x64</ASC></ROW></TABLE></SECTION>" +
			"<SECTION ID=\"SMBIOS INFORMATION\"><TABLE ID=\"BIOS Information\"><ROW ID=\"\"><ASC ID=\"Version\">8DET69WW (1.39 )</ASC><ASC ID=\"Release Date\">07/18/2013</ASC></ROW></TABLE></SECTION>" +
			"<SECTION ID=\"DEVICE DRIVERS AND SERVICES\"><TABLE ID=\"Device Drivers\"><ROW ID=\"1\"><STR ID=\"Service\">e1express</STR><STR ID=\"Version\">12.6.45.0</STR>" +
			"<STR ID=\"Path\">C:\\Windows\\system32\\DRIVERS\\x.sys</STR><STR ID=\"Timestamp\">03/14/2013 10:00:00</STR></ROW></TABLE></SECTION>" +
			"<SECTION ID=\"DEVICE MANAGER SETTINGS\"><TABLE ID=\"Device Manager Hardware IDs\"><ROW ID=\"1\">" +
			"<STR ID=\"HardwareID\">PCI\\VEN_8086&amp;DEV_1502&amp;SUBSYS_21F317AA,PCI\\VEN_8086&amp;DEV_1502</STR><STR ID=\"CompatibleIDs\">PCI\\CC_020000</STR></ROW></TABLE></SECTION>" +
			"</EGATHER>";

		/// <summary>
		/// Ends with a directory separator, so every path below is built by plain concatenation.
		/// </summary>
		private readonly string dir;

		public DetectionTests()
		{
			// The "N" format gives the GUID's hex digits without hyphens, so repeated or parallel
			// runs never share a folder.
			dir = Path.Combine(Path.GetTempPath(), "rendavan-detect-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
			Directory.CreateDirectory(dir);
			// Both Gur and the debug trace test read the egather data back under this exact name.
			File.WriteAllText(dir + "sysreco.XML", EGATHER);
		}

		public void Dispose()
		{
			// Static list searched by _Coreq rules; resetting it keeps one test's candidates out
			// of the next test.
			GUR2.CandidateUpdates = null;
			// With false, no exception is thrown when the key was never created, which is the case
			// in most tests.
			Registry.CurrentUser.DeleteSubKeyTree(REGISTRY_KEY, false);
			Directory.Delete(dir, true);
		}

		// A descriptor with the given rules (and install command) in its own folder of the test folder
		private Update Descriptor(string name, string rules, string install)
		{
			// Each descriptor lives in a folder named after it, as NAME/NAME.xml.
			string folder = dir + name + Path.DirectorySeparatorChar;
			Directory.CreateDirectory(folder);
			// The package id is the name lower-cased, for example COREQ becomes coreq. A null
			// install gives a default cmd install running setup.sh, and the rules go right after
			// the Install element.
			File.WriteAllText(folder + name + ".xml",
				"<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<?pcdDescriptor version=\"0230\"?>\n" +
				"<Package name=\"" + name + "\" id=\"" + name.ToLower() + "\" version=\"1.00\" hide=\"false\">" +
				"<Title default=\"EN\"><Desc id=\"EN\">" + name + "</Desc></Title><Summary default=\"EN\"><Desc id=\"EN\">test</Desc></Summary>" +
				"<Severity type=\"2\"/><Vendor>Acme</Vendor><ReleaseDate>2024-01-15</ReleaseDate><DiskSpaceNeeded>1024</DiskSpaceNeeded><Reboot type=\"0\"/>" +
				(install ?? "<Install rc=\"0\" type=\"cmd\" default=\"EN\"><Cmdline id=\"EN\">setup.sh</Cmdline></Install>") + rules +
				"<Files><Installer><File><Name>setup.sh</Name><CRC>DA39A3EE5E6B4B0D3255BFEF95601890AFD80709</CRC><Size>0</Size></File></Installer></Files>" +
				"<PublishingInfo><MTMs><MTM>2345</MTM></MTMs><OSs><OS>WIN7</OS></OSs><OSLangs><OSLang>EN</OSLang></OSLangs></PublishingInfo></Package>");
			// The Update is built from the descriptor path just written.
			return new Update(folder + name + ".xml");
		}

		// The rules of a descriptor judged against the egather output above
		private GUR2 Gur(string rules)
		{
			GUR2 gur = new GUR2();
			// The descriptor is always named RULES, so the debug trace test can reopen it at
			// RULES/RULES.xml.
			gur.SetXmlDescriptor(Descriptor("RULES", rules, null));
			// Rules that read egather facts are judged against the canned file, not against this
			// machine.
			gur.EGatherParser = new EgatherParser(dir + "sysreco.XML");
			return gur;
		}

		[Fact]
		public void SearchJudgesDescriptorAgainstThisMachine()
		{
			// Taken from the running OS, so the CPU width rule holds wherever the test runs.
			string width = System.Environment.Is64BitOperatingSystem ? "64" : "32";
			// DetectInstall holds once the file "installed" exists. Dependencies is an And of this
			// machine's CPU width, an OS matching LNX-*, and a Not of a file that is never
			// created. The expected true result shows these rules are judged against the live
			// machine, since the canned file reports WIN7.
			Update update = Descriptor("THISPC",
				"<DetectInstall><_FileExists>" + dir + "installed</_FileExists></DetectInstall>" +
				"<Dependencies><And><_CPUAddressWidth><AddressWidth>" + width + "</AddressWidth></_CPUAddressWidth>" +
				"<_OS><OS>LNX-*</OS></_OS><Not><_FileExists>" + dir + "never</_FileExists></Not></And></Dependencies>", null);

			// Invalidates the shared egather data before the detector is loaded.
			EgatherManager.InvalidateEgather();
			// Loading the detector runs the rules; the results are then read from the Detector
			// properties.
			update.LoadUpdateDetector();
			Assert.False(update.Detector.DetectInstalled);
			Assert.True(update.Detector.DetectDependence);

			// DetectInstalled only changes after the detector is loaded again, as the false result
			// before this step shows.
			File.WriteAllText(dir + "installed", "");
			update.LoadUpdateDetector();
			Assert.True(update.Detector.DetectInstalled);
		}

		[Theory]
		[InlineData("<And><_PnPID>PCI\\VEN_8086&amp;DEV_1502</_PnPID><_Driver><ServiceName>e1express</ServiceName><Version>12.6^</Version></_Driver></And>", true)]
		[InlineData("<And><_PnPID>PCI\\VEN_8086&amp;DEV_1503</_PnPID><_Bios><Level>8DET*</Level></_Bios></And>", false)]
		[InlineData("<Or><_SystemVendor><Name>OTHER</Name></_SystemVendor><_Bios><Level>8DET*</Level></_Bios></Or>", true)]
		[InlineData("<Or><_OS><OS>WXP-*</OS></_OS><_Driver><ServiceName>e1express</ServiceName><Version>12.7^</Version></_Driver></Or>", false)]
		[InlineData("<Not><_OS><OS>WIN7-PRO.*</OS></_OS><_OS><OS>WXP-*</OS></_OS></Not>", false)]
		[InlineData("<Not><_CPUAddressWidth><AddressWidth>32</AddressWidth></_CPUAddressWidth></Not>", true)]
		public void RulesCombineEgatherFacts(string rule, bool expected)
		{
			// With false, a _Coreq rule passes without an applicable candidate; the coreq test
			// shows that true requires one.
			Assert.Equal(expected, Gur("<Dependencies>" + rule + "</Dependencies>").EvaluateDependencies(false));
		}

		[Fact]
		public void DebugTraceJudgesTheRulesAsTheSearchDoes()
		{
			GUR2 gur = Gur("<Dependencies><_SystemVendor><Name>LENOVO</Name></_SystemVendor></Dependencies>");
			Assert.True(gur.EvaluateDependencies(false));

			// the applicability rules trace of debug mode, as GUR2 runs it
			GurDebugger debugger = new GurDebugger(new EgatherParser(dir + "sysreco.XML"));
			// Opens the descriptor file that Gur wrote under the RULES folder.
			debugger.Start(dir + "RULES" + Path.DirectorySeparatorChar + "RULES.xml");
			// Picks the Dependencies child of the descriptor's root node, the same element GUR2
			// evaluated.
			Node dependencies = Array.Find(debugger.root.GetSons(), n => n.Type == "Dependencies");
			debugger.EvaluateNode(dependencies, true);
			// The node's Status carries the trace's verdict, which must agree with GUR2's true
			// above.
			Assert.True(dependencies.Status);
		}

		[Fact]
		public void MissingRulesMeanNotInstalledApplicableAndNoOverride()
		{
			// Empty rules mean no DetectInstall, no Dependencies and no severity override element.
			// They evaluate to not installed, applicable even with coreq checking on, and no
			// override.
			GUR2 gur = Gur("");
			Assert.False(gur.EvaluateDetectInstall());
			Assert.True(gur.EvaluateDependencies(true));
			Assert.False(gur.EvaluateSeverityOverride());
		}

		[Theory]
		[InlineData("<KeyValue>2.5b</KeyValue>", true)]
		[InlineData("<KeyValue>2.5</KeyValue>", false)]
		[InlineData("<Version>2.4^</Version>", true)]
		[InlineData("<Level>3.*</Level>", false)]
		public void RegistryRuleReadsTheValue(string match, bool expected)
		{
			// Stores the REG_SZ value "2.5b". The using block disposes the key before the rule
			// reads it.
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(REGISTRY_KEY))
				key.SetValue("Version", "2.5b");

			// The Key path is the hive name plus REGISTRY_KEY. Traced cases: KeyValue 2.5b matches
			// exactly, while 2.5 does not, so the comparison is exact rather than a prefix.
			// Version 2.4^ holds because 2.5b is at or above 2.4. Level 3.* does not match 2.5b.
			Assert.Equal(expected, Gur("<Dependencies><_RegistryKeyValue type=\"REG_SZ\"><Key>HKEY_CURRENT_USER\\" + REGISTRY_KEY +
				"</Key><KeyName>Version</KeyName>" + match + "</_RegistryKeyValue></Dependencies>").EvaluateDependencies(false));
		}

		[Fact]
		public void CoreqRuleNeedsAnApplicableCandidate()
		{
			// The COREQ descriptor, with id coreq, is applicable only while the file coreq-ok
			// exists.
			Update coreq = Descriptor("COREQ", "<Dependencies><_FileExists>" + dir + "coreq-ok</_FileExists></Dependencies>", null);
			// _Coreq rules look their partner up in this static list; Dispose clears it.
			GUR2.CandidateUpdates = new Update[] { coreq };
			// The name matches the candidate's lower-cased id, and 1.0^ is satisfied by the
			// descriptor's version 1.00.
			string rule = "<Dependencies><_Coreq name=\"coreq\"><Version>1.0^</Version></_Coreq></Dependencies>";

			EgatherManager.InvalidateEgather();
			// Loaded before coreq-ok exists, so the candidate is judged not applicable.
			coreq.LoadUpdateDetector();
			GUR2 gur = Gur(rule);
			// With coreq checking on, the rule fails; with it off, the rule passes but no coreq
			// update is recorded.
			Assert.False(gur.EvaluateDependencies(true));
			Assert.True(gur.EvaluateDependencies(false));
			Assert.Null(gur.CoreqUpdates);

			File.WriteAllText(dir + "coreq-ok", "");
			// Reloading the candidate's detector after the file exists makes it applicable.
			coreq.LoadUpdateDetector();
			Assert.True(gur.EvaluateDependencies(true));
			// The very candidate object from CandidateUpdates is recorded as the coreq.
			Assert.Same(coreq, gur.CoreqUpdates[0]);
		}

		// This machine (a container, like CI's) has no WWAN modem, accelerometer, UltraBay, SATA link
		// or optical drive: the device tools find none (a tool that could not run would count as found)
		[Fact]
		public void IoctlRuleAsksTheDeviceToolForEachDevice()
		{
			// The Device entries differ in form: an index attribute, a text value, or neither.
			// None of the four devices is present here, so the rule is false.
			Assert.False(Gur("<Dependencies><_Ioctl><Device type=\"GWWAN\" index=\"0\"/><Device type=\"APS\">1</Device>" +
				"<Device type=\"UB\"/><Device type=\"SATAPM\" index=\"1\"/></_Ioctl></Dependencies>").EvaluateDependencies(false));
		}

		[Fact]
		public void OpticalDriveRuleAsksTheDriveEnumerator()
		{
			// Two accepted drive types and a device name; with no optical drive present, the rule
			// is false.
			Assert.False(Gur("<Dependencies><_OpticalDriveDetection><Type>CD-ROM</Type><Type>DVD-RAM</Type>" +
				"<DeviceName>HL-DT-ST</DeviceName></_OpticalDriveDetection></Dependencies>").EvaluateDependencies(false));
		}

		[Theory]
		[InlineData(7, true)]
		[InlineData(5, false)]
		public void ShellInstallIsJudgedByItsReturnCode(int exitCode, bool expected)
		{
			// rc="0,7" makes exit codes 0 and 7 count as success, so 7 gives true and 5, which is
			// not listed, gives false. %PACKAGEPATH% is expanded in the command line, and the exit
			// code is passed as the script's argument.
			Update update = Descriptor("SHELL", "", "<Install rc=\"0,7\" type=\"cmd\" default=\"EN\"><Cmdline id=\"EN\">%PACKAGEPATH%\\setup.sh " +
				exitCode + "</Cmdline></Install>");
			// The script writes its argument to ran.txt and exits with it, so one value drives
			// both the outcome and the trace.
			File.WriteAllText(update.LocalPath + "setup.sh", "echo $1 > ran.txt\nexit $1\n");
			update.RepositoryType = RepositoryTypes.LOCAL;

			string current = System.Environment.CurrentDirectory;
			// ran.txt is written relative to the working directory, and the check below reads it
			// from the package folder.
			System.Environment.CurrentDirectory = update.LocalPath;
			try
			{
				GenericPackageInstaller.GenericPackageInstaller installer = GenericPackageInstallerFactory.GetInstaller(update);
				// A cmd install is handled by the shell installer.
				Assert.IsType<ShellInstaller>(installer);
				Assert.Equal(expected, installer.InstallUpdate());
			}
			finally
			{
				// Restored in finally, so a failed assertion does not leave the process inside a
				// folder that Dispose deletes.
				System.Environment.CurrentDirectory = current;
			}
			// Shows that the script really ran with its argument, even in the failing case.
			Assert.Equal(exitCode.ToString(), File.ReadAllText(update.LocalPath + "ran.txt").Trim());
		}
	}
}
