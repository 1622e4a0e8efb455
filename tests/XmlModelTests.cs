/*
 * Exercises the package descriptor model. The tests load XML descriptors through PackageProcessor
 * and Update, validate them against the schema files shipped beside the test assembly, save and
 * reload them, and check how the version processing instruction changes which elements are read.
 * Each test instance gets its own temporary directory, created in the constructor and deleted with
 * its contents in Dispose. Write places files in that directory. Variant descriptors are made by
 * string replacement on one shared constant.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Rendavan.Beans;
using Telrevex.XmlPackageProcessor;
using Xunit;

namespace Rendavan.Tests
{
	public class XmlModelTests : IDisposable
	{
		/// <summary>
		/// One package with version instruction "0230", an install return-code list, and a
		/// dependency tree: an And of an address-width check, an Or of two file checks, and a Not.
		/// The tests derive variants with Replace, so every replaced fragment must stay in this
		/// text.
		/// </summary>
		private const string Descriptor =
			"<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
			"<?pcdDescriptor version=\"0230\"?>\n" +
			"<Package name=\"TESTPKG01\" id=\"testpkg01\" version=\"1.00\" hide=\"false\">" +
			"<Title default=\"EN\"><Desc id=\"EN\">Test driver package</Desc></Title>" +
			"<Summary default=\"EN\"><Desc id=\"EN\">Installs a test file.</Desc></Summary>" +
			"<Severity type=\"2\"/><Vendor>Acme</Vendor><ReleaseDate>2024-01-15</ReleaseDate>" +
			"<DiskSpaceNeeded>1048576</DiskSpaceNeeded><Reboot type=\"3\"/>" +
			"<Install rc=\"0,3010\" type=\"cmd\" default=\"EN\"><Cmdline id=\"EN\">setup.sh -s</Cmdline></Install>" +
			"<Uninstall type=\"cmd\" rc=\"0\"><Cmdline id=\"EN\">remove.sh</Cmdline></Uninstall>" +
			"<DetectInstall><_FileExists>/opt/testpkg01/installed</_FileExists></DetectInstall>" +
			"<Dependencies><And><_CPUAddressWidth><AddressWidth>64</AddressWidth></_CPUAddressWidth>" +
			"<Or><_FileExists>/opt/a</_FileExists><_FileExists>/opt/b</_FileExists></Or>" +
			"<Not><_FileExists>/opt/testpkg01/never</_FileExists></Not></And></Dependencies>" +
			"<Files><Installer><File><Name>setup.sh</Name><CRC>DA39A3EE5E6B4B0D3255BFEF95601890AFD80709</CRC><Size>0</Size></File></Installer>" +
			"<Readme default=\"EN\"><File id=\"EN\"><Name>readme.txt</Name><CRC>DA39A3EE5E6B4B0D3255BFEF95601890AFD80709</CRC><Size>0</Size></File></Readme></Files>" +
			"<PublishingInfo><MTMs><MTM>1234</MTM></MTMs><OSs><OS>WIN10</OS></OSs><OSLangs><OSLang>EN</OSLang></OSLangs></PublishingInfo>" +
			"</Package>";

		/// <summary>
		/// The "N" format gives a GUID without hyphens, so each instance gets a distinct directory
		/// and tests do not collide.
		/// </summary>
		private readonly string dir = Path.Combine(Path.GetTempPath(), "rendavan-xmlmodel-" + Guid.NewGuid().ToString("N"));

		public XmlModelTests()
		{
			Directory.CreateDirectory(dir);
		}

		public void Dispose()
		{
			Directory.Delete(dir, true);
		}

		private string Write(string name, string xml)
		{
			string path = Path.Combine(dir, name);
			File.WriteAllText(path, xml);
			return path;
		}

		/// <summary>
		/// File has to be set before LoadFromFile, and Package is read only after loading.
		/// </summary>
		private static PackageElement Load(string path)
		{
			PackageProcessor processor = new PackageProcessor();
			processor.File = path;
			processor.LoadFromFile();
			return processor.Package;
		}

		/// <summary>
		/// Schema names resolve against the test's base directory, where the shipped schema files
		/// are expected.
		/// </summary>
		private static string Schema(string name)
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
		}

		[Fact]
		public void UpdateLoadsDescriptorFromSlashPathAndSurvivesSerialization()
		{
			string path = Write("testpkg01.xml", Descriptor);
			Update update = new Update(path);

			// The path is split into the directory, with a trailing slash, and the bare file name.
			Assert.Equal(dir + "/", update.LocalPath);
			Assert.Equal("testpkg01.xml", update.FileName);
			// The instruction's "0230" is read back without its leading zero, as "230".
			Assert.Equal("230", update.Package.PCDDescriptorVersion);
			Assert.Equal("testpkg01", update.Package.Id);
			Assert.Equal("Installs a test file.", update.Package.Summary.Descs[0].Desc);
			Assert.Equal(ReturnCodeType.retwithrc, update.Package.Install.ReturnType);
			Assert.Equal("0,3010", update.Package.Install.RC);
			Assert.Equal(RebootType.RebootRequired, update.Package.Reboot.Type);
			Assert.Equal(RuleType.Boolean, update.Package.Dependencies.Rule.RuleType);
			// The And node holds exactly the three rules written in the descriptor.
			Assert.Equal(3, ((AndElement)update.Package.Dependencies.Rule).Rules.Count);
			Assert.Equal("setup.sh", update.Package.Files.Installers[0].Name);

			// updates.ser keeps the descriptor checksum
			update.XMLSHA256 = "ABCDEF";
			// An in-memory binary round trip must keep both the checksum and the loaded package.
			BinaryFormatter formatter = new BinaryFormatter();
			MemoryStream stream = new MemoryStream();
			formatter.Serialize(stream, update);
			stream.Position = 0;
			Update copy = (Update)formatter.Deserialize(stream);
			Assert.Equal("ABCDEF", copy.XMLSHA256);
			Assert.Equal("testpkg01", copy.Package.Id);
		}

		[Fact]
		public void ShippedSchemasAcceptDescriptorsAndRejectBrokenOnes()
		{
			string good = Write("good.xml", Descriptor);
			// The variants are a missing required id, a different root element, and an unclosed
			// Title that makes the XML malformed.
			string noId = Write("noid.xml", Descriptor.Replace(" id=\"testpkg01\"", ""));
			string otherRoot = Write("root.xml", Descriptor.Replace("<Package ", "<Pkg ").Replace("</Package>", "</Pkg>"));
			string notXml = Write("broken.xml", Descriptor.Replace("</Title>", ""));

			// All three shipped schemas accept the good descriptor; the schema name is the
			// assertion message, so a failure shows which schema failed.
			foreach (string xsd in new string[] { "PCDSchema2_29.xsd", "PCDSchema2_30.xsd", "PCDSchema2_30X.xsd" })
				Assert.True(PackageProcessor.ValidateDescriptor(good, Schema(xsd)), xsd);
			Assert.False(PackageProcessor.ValidateDescriptor(noId, Schema("PCDSchema2_30.xsd")));
			Assert.False(PackageProcessor.ValidateDescriptor(otherRoot, Schema("PCDSchema2_30.xsd")));
			Assert.False(PackageProcessor.ValidateDescriptor(notXml, Schema("PCDSchema2_30.xsd")));

			// the model written back as text validates as well
			PackageProcessor processor = new PackageProcessor();
			processor.File = good;
			processor.LoadFromFile();
			// Schema is set after loading, so Valid checks the loaded model rather than the file.
			processor.Schema = Schema("PCDSchema2_30.xsd");
			Assert.True(processor.Valid);
			Assert.True(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "session/system/SSClientCommon/MappingInterface.xml")));
		}

		[Fact]
		public void SavedDescriptorReloadsWithVersionRulesReturnCodesAndFiles()
		{
			PackageElement original = Load(Write("in.xml", Descriptor));
			string saved = Write("out.xml", Descriptor);
			PackageProcessor processor = new PackageProcessor();
			processor.File = saved;
			processor.Package = original;
			// The original model is saved over a copy of the descriptor, and the saved text is
			// what the next checks read.
			processor.SaveToFile();

			string text = File.ReadAllText(saved);
			Assert.Contains("<?pcdDescriptor version=\"0230\"?>", text);
			Assert.Contains("rc=\"0,3010\"", text);
			// Only the attributes present in the model are written, so no rcfailure attribute
			// appears.
			Assert.DoesNotContain("rcfailure", text);
			Assert.Contains("<Installer>", text);

			PackageElement reloaded = Load(saved);
			Assert.Equal("230", reloaded.PCDDescriptorVersion);
			Assert.NotNull(reloaded.Summary);
			// Assert.Equal uses PackageElement's equality, so the model must survive the
			// save-and-load round trip unchanged.
			Assert.Equal(original, reloaded);
			RuleList rules = ((AndElement)reloaded.Dependencies.Rule).Rules;
			Assert.IsType<OrElement>(rules[1]);
			Assert.Equal(2, ((OrElement)rules[1]).Rules.Count);
			Assert.IsType<NotElement>(rules[2]);
			Assert.Equal(1, reloaded.Files.Installers.Count);
			Assert.Equal("remove.sh", reloaded.Uninstall.Cmdline[0].Commad);
		}

		[Fact]
		public void DescriptorVersionDecidesWhatIsRead()
		{
			// Without the instruction the version is "229": Summary is not read, but Install still
			// is.
			PackageElement noVersion = Load(Write("v229.xml", Descriptor.Replace("<?pcdDescriptor version=\"0230\"?>", "")));
			Assert.Equal("229", noVersion.PCDDescriptorVersion);
			Assert.Null(noVersion.Summary);
			Assert.NotNull(noVersion.Install);

			// With "0230X", Summary is read but Install is not.
			PackageElement extras = Load(Write("v230x.xml", Descriptor.Replace("0230", "0230X")));
			Assert.Equal("230X", extras.PCDDescriptorVersion);
			Assert.NotNull(extras.Summary);
			Assert.Null(extras.Install);

			// A second processing instruction before Package makes the version "InvalidVersion".
			PackageElement twoInstructions = Load(Write("invalid.xml", Descriptor.Replace("<Package ", "<?xml-stylesheet href=\"a.xsl\"?><Package ")));
			Assert.Equal("InvalidVersion", twoInstructions.PCDDescriptorVersion);
		}

		[Fact]
		public void AliasedEnumValuesAreWrittenByTheirDescriptorNames()
		{
			// The enum members are written under their descriptor names: Full as "inf", DWORD as
			// "REG_DWORD", and each uninstall command as a Command element.
			InstallElement install = new InstallElement();
			install.Type = InstallType.Full;
			install.Cmdline = new CmdlineElement[0];
			Assert.Contains("type=\"inf\"", install.ToString());

			_RegistryKeyValueElement value = new _RegistryKeyValueElement();
			value.Type = KeyType.DWORD;
			value.Key = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Test";
			value.KeyName = "Version";
			value.KeyValue = "1";
			Assert.Contains("type=\"REG_DWORD\"", value.ToString());

			UninstallElement uninstall = new UninstallElement();
			uninstall.Command = new string[] { "Test package" };
			uninstall.Type = UninstallType.arp;
			Assert.Contains("<Command>Test package</Command>", uninstall.ToString());
		}
	}
}
