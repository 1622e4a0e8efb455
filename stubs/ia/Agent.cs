// Stands in for ia.exe ("TVIA"), the egather hardware and software inventory agent that the
// client runs through the command launcher from <InstallDir>egather\.
// Usage: ia -filename"<path>" [-silent] [-local] [-section S ...] [-probes S ...] [-p ...]
// Writes <path>.XML in the egather format (SECTION/TABLE/ROW/ASC|STR cells) with the facts of
// this machine: /sys/class/dmi/id (vendor, model, BIOS, EC), the OS release and CPU width,
// /sys/bus/pci and /sys/bus/usb devices as PnP hardware and compatible IDs, /sys/module and the
// drivers recorded by the launcher's INF installs, /sys/block disks, the installed dpkg packages.
// A machine without a DMI table (no /sys/class/dmi/id, e.g. a container) has its DMI fields read
// from files of the same names (product_name, sys_vendor, bios_version, ...) in the folder dmi
// beside ia.exe.
// Exit codes: 0 written, 1 the output file could not be written, 2 internal error.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;

namespace Rendavan.Egather.Agent
{
	public class Agent
	{
		private const int OK = 0;
		private const int IO_ERROR = 1;
		private const int INTERNAL_ERROR = 2;

		private static readonly string[] ALL_SECTIONS = {
			"SYSTEM_SUMMARY", "REGIONAL_SETTINGS", "GATHERER_INFORMATION", "SMBIOS_INFORMATION", "FIRMWARE_INFORMATION",
			"INSTALLED_SOFTWARE", "DEVICE_DRIVERS_AND_SERVICES", "IDE_DEVICE_INFORMATION", "DEVICE_MANAGER_SETTINGS" };

		private XmlWriter writer;

		public static int Main(string[] args)
		{
			string fileName = null;
			ArrayList sections = new ArrayList();
			bool listing = false;
			for (int i = 0; i < args.Length; i++)
			{
				string arg = args[i];
				if (arg.ToLower().StartsWith("-filename"))
				{
					fileName = arg.Substring(9).Trim('"');
					if (fileName == "" && i + 1 < args.Length)
						fileName = args[++i].Trim('"');
					listing = false;
				}
				else if (arg.ToLower() == "-section" || arg.ToLower() == "-probes")
					listing = true;
				else if (arg.StartsWith("-"))
					listing = false;
				else if (listing)
					sections.Add(arg.ToUpper());
			}
			if (fileName == null || fileName == "")
			{
				Console.Error.WriteLine("ia: -filename is missing");
				return INTERNAL_ERROR;
			}
			if (sections.Count == 0)
				sections.AddRange(ALL_SECTIONS);
			if (Path.DirectorySeparatorChar == '/')
				fileName = fileName.Replace('\\', '/');

			try
			{
				using (MemoryStream buffer = new MemoryStream())
				{
					new Agent().Write(buffer, sections);
					try
					{
						File.WriteAllBytes(fileName + ".XML", buffer.ToArray());
					}
					catch (Exception e)
					{
						Console.Error.WriteLine("ia: " + e.Message);
						return IO_ERROR;
					}
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("ia: " + e);
				return INTERNAL_ERROR;
			}
			return OK;
		}

		private void Write(Stream output, ArrayList sections)
		{
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			settings.Encoding = new UTF8Encoding(false);
			writer = XmlWriter.Create(output, settings);
			writer.WriteStartElement("EGATHER");
			if (sections.Contains("SYSTEM_SUMMARY")) SystemSummary();
			if (sections.Contains("REGIONAL_SETTINGS")) RegionalSettings();
			if (sections.Contains("GATHERER_INFORMATION")) GathererInformation();
			if (sections.Contains("SMBIOS_INFORMATION")) SmbiosInformation();
			if (sections.Contains("FIRMWARE_INFORMATION")) FirmwareInformation();
			if (sections.Contains("INSTALLED_SOFTWARE")) InstalledSoftware();
			if (sections.Contains("DEVICE_DRIVERS_AND_SERVICES")) DeviceDrivers();
			if (sections.Contains("IDE_DEVICE_INFORMATION")) IdeDevices();
			if (sections.Contains("DEVICE_MANAGER_SETTINGS")) DeviceManager();
			writer.WriteEndElement();
			writer.Flush();
		}

		#region Writing

		private void Section(string id) { writer.WriteStartElement("SECTION"); writer.WriteAttributeString("ID", id); }
		private void Table(string id) { writer.WriteStartElement("TABLE"); writer.WriteAttributeString("ID", id); }
		private void Row(string id) { writer.WriteStartElement("ROW"); writer.WriteAttributeString("ID", id); }
		private void End() { writer.WriteEndElement(); }

		private void Cell(string type, string id, string value)
		{
			writer.WriteStartElement(type);
			writer.WriteAttributeString("ID", id);
			writer.WriteString(value ?? "");
			writer.WriteEndElement();
		}

		#endregion

		#region Facts of this machine

		private static string Read(string file)
		{
			try
			{
				return File.Exists(file) ? File.ReadAllText(file).Trim().Trim('\0') : null;
			}
			catch (Exception)
			{
				return null;
			}
		}

		private static string Dmi(string name)
		{
			string table = Directory.Exists("/sys/class/dmi/id") ? "/sys/class/dmi/id" :
				Path.Combine(Path.GetDirectoryName(Path.GetFullPath(typeof(Agent).Assembly.Location)), "dmi");
			return Read(Path.Combine(table, name));
		}

		private static Hashtable OsRelease()
		{
			Hashtable release = new Hashtable();
			string text = Read("/etc/os-release");
			if (text != null)
				foreach (string line in text.Split('\n'))
				{
					int equal = line.IndexOf('=');
					if (equal > 0)
						release[line.Substring(0, equal).Trim()] = line.Substring(equal + 1).Trim().Trim('"');
				}
			return release;
		}

		private static string[] Sorted(string[] folders)
		{
			Array.Sort(folders, StringComparer.Ordinal);
			return folders;
		}

		private static string Hex4(string value)
		{
			if (value == null)
				return "0000";
			value = value.Trim().ToUpper();
			if (value.StartsWith("0X"))
				value = value.Substring(2);
			return value.PadLeft(4, '0');
		}

		#endregion

		#region Sections

		private void SystemSummary()
		{
			Section("SYSTEM SUMMARY");
			Table("System Summary"); Row("");
			string vendor = Dmi("sys_vendor");
			string model = Dmi("product_name");
			if (model == null)
				model = Read("/proc/device-tree/model");
			if (vendor != null) Cell("ASC", "System Vendor", vendor);
			if (model != null) Cell("ASC", "System Model", model);
			Cell("ASC", "Computer Name", Environment.MachineName);
			End(); End();

			// The OS string in the egather style <system>-<edition>.<level>, e.g. LNX-DEBIAN.12
			Hashtable release = OsRelease();
			string id = ((string)release["ID"] ?? Environment.OSVersion.Platform.ToString()).ToUpper();
			string version = (string)release["VERSION_ID"] ?? Environment.OSVersion.Version.ToString();
			string os = Environment.OSVersion.Platform == PlatformID.Unix ? "LNX-" + id + "." + version : Environment.OSVersion.VersionString;
			Table("Operating System"); Row("");
			Cell("ASC", "OS", os.ToUpper());
			Cell("ASC", "Name", (string)release["PRETTY_NAME"] ?? Environment.OSVersion.VersionString);
			Cell("ASC", "Service Level", version);
			Cell("ASC", "Kernel", Environment.OSVersion.Version.ToString());
			Cell("ASC", "CPU Address Width", Environment.Is64BitOperatingSystem ? "64" : "32");
			Cell("ASC", "CPU Architecture", CpuArchitecture());
			End(); End();
			End();
		}

		private static string CpuArchitecture()
		{
			switch (RuntimeInformation.OSArchitecture)
			{
				case Architecture.X64: return "x64";
				case Architecture.X86: return "x86";
				case Architecture.Arm64: return "ARM64";
				default: return RuntimeInformation.OSArchitecture.ToString();
			}
		}

		private void RegionalSettings()
		{
			Section("REGIONAL SETTINGS");
			Table("Regional Settings"); Row("");
			Cell("ASC", "Locale", CultureInfo.CurrentCulture.Name);
			Cell("ASC", "Language", CultureInfo.CurrentUICulture.ThreeLetterWindowsLanguageName);
			End(); End();
			End();
		}

		private void GathererInformation()
		{
			Section("GATHERER INFORMATION");
			Table("Gatherer Information"); Row("");
			Cell("ASC", "Version", typeof(Agent).Assembly.GetName().Version.ToString());
			Cell("ASC", "Date", DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture));
			End(); End();
			End();
		}

		private void SmbiosInformation()
		{
			Section("SMBIOS INFORMATION");
			Table("BIOS Information"); Row("");
			string version = Dmi("bios_version");
			string date = Dmi("bios_date");
			if (version != null) Cell("ASC", "Version", version);
			if (date != null) Cell("ASC", "Release Date", date);
			string vendor = Dmi("bios_vendor");
			if (vendor != null) Cell("ASC", "Vendor", vendor);
			End(); End();
			End();
		}

		private void FirmwareInformation()
		{
			Section("Firmware Information");
			Table("Firmware Information");
			string ec = Dmi("ec_firmware_release");
			if (ec != null)
			{
				Row("EC"); Cell("STR", "Version", ec); End();
			}
			End();
			End();
		}

		// Installed packages (dpkg status database)
		private void InstalledSoftware()
		{
			Section("Installed Software");
			Table("Software shown by Add/Remove Programs");
			string status = Read("/var/lib/dpkg/status");
			int row = 1;
			if (status != null)
				foreach (string paragraph in status.Replace("\r", "").Split(new string[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries))
				{
					string name = null, version = null, state = null;
					foreach (string line in paragraph.Split('\n'))
					{
						if (line.StartsWith("Package: ")) name = line.Substring(9).Trim();
						else if (line.StartsWith("Version: ")) version = line.Substring(9).Trim();
						else if (line.StartsWith("Status: ")) state = line.Substring(8).Trim();
					}
					if (name == null || state == null || !state.EndsWith(" installed"))
						continue;
					Row((row++).ToString());
					Cell("STR", "Product Code", name);
					Cell("STR", "Name", name);
					Cell("STR", "Version", version);
					End();
				}
			End();
			End();
		}

		// Kernel modules and built-in drivers (/sys/module), then the drivers installed from INF files
		// by the command launcher (InstalledDrivers.txt in the install directory, the parent of egather).
		private void DeviceDrivers()
		{
			Section("DEVICE DRIVERS AND SERVICES");
			Table("Device Drivers");
			int row = 1;
			string kernel = Environment.OSVersion.Version.ToString();
			if (Directory.Exists("/sys/module"))
			{
				string[] modules = Directory.GetDirectories("/sys/module");
				Array.Sort(modules);
				foreach (string module in modules)
				{
					string version = Read(Path.Combine(module, "version")) ?? kernel;
					Row((row++).ToString());
					Cell("STR", "Service", Path.GetFileName(module));
					Cell("STR", "Version", version);
					Cell("STR", "Path", module);
					Cell("STR", "Timestamp", Directory.GetLastWriteTime(module).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture));
					End();
				}
			}
			string installed = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Path.GetFullPath(typeof(Agent).Assembly.Location))), "InstalledDrivers.txt");
			string records = Read(installed);
			if (records != null)
				foreach (string line in records.Split('\n'))
				{
					// hardware id, INF file, service, version, timestamp, install type
					string[] fields = line.TrimEnd('\r').Split('\t');
					if (fields.Length < 5)
						continue;
					Row((row++).ToString());
					Cell("STR", "Service", fields[2]);
					Cell("STR", "Version", fields[3]);
					Cell("STR", "Path", fields[1]);
					Cell("STR", "Timestamp", fields[4]);
					End();
				}
			End();
			End();
		}

		private void IdeDevices()
		{
			Section("IDE DEVICE INFORMATION");
			Table("IDE SMART Devices");
			int row = 1;
			if (Directory.Exists("/sys/block"))
				foreach (string disk in Directory.GetDirectories("/sys/block"))
				{
					string model = Read(Path.Combine(disk, "device/model"));
					if (model == null)
						continue;
					string firmware = Read(Path.Combine(disk, "device/rev")) ?? Read(Path.Combine(disk, "device/firmware_rev")) ?? "";
					Row((row++).ToString());
					Cell("ASC", "Model", model);
					Cell("ASC", "Firmware", firmware);
					End();
				}
			End();
			End();
		}

		// PnP ids in the Windows form: PCI\VEN_v&DEV_d&SUBSYS_sd sv&REV_r ... and USB\VID_v&PID_p&REV_r
		private void DeviceManager()
		{
			Section("DEVICE MANAGER SETTINGS");
			Table("Device Manager Hardware IDs");
			int row = 1;
			if (Directory.Exists("/sys/bus/pci/devices"))
				foreach (string device in Sorted(Directory.GetDirectories("/sys/bus/pci/devices")))
				{
					string ven = Hex4(Read(Path.Combine(device, "vendor")));
					string dev = Hex4(Read(Path.Combine(device, "device")));
					string subsys = Hex4(Read(Path.Combine(device, "subsystem_device"))) + Hex4(Read(Path.Combine(device, "subsystem_vendor")));
					string cls = (Read(Path.Combine(device, "class")) ?? "0x000000").Substring(2).ToUpper().PadLeft(6, '0');
					string rev = (Read(Path.Combine(device, "revision")) ?? "0x00").Substring(2).ToUpper().PadLeft(2, '0');
					string id = "PCI\\VEN_" + ven + "&DEV_" + dev;
					Row((row++).ToString());
					Cell("STR", "HardwareID", id + "&SUBSYS_" + subsys + "&REV_" + rev + "," + id + "&SUBSYS_" + subsys + "," +
						id + "&CC_" + cls + "," + id + "&CC_" + cls.Substring(0, 4));
					Cell("STR", "CompatibleIDs", id + "&REV_" + rev + "," + id + ",PCI\\VEN_" + ven + "&CC_" + cls + ",PCI\\VEN_" + ven +
						"&CC_" + cls.Substring(0, 4) + ",PCI\\VEN_" + ven + ",PCI\\CC_" + cls + ",PCI\\CC_" + cls.Substring(0, 4));
					End();
				}
			if (Directory.Exists("/sys/bus/usb/devices"))
				foreach (string device in Sorted(Directory.GetDirectories("/sys/bus/usb/devices")))
				{
					string vid = Read(Path.Combine(device, "idVendor"));
					string pid = Read(Path.Combine(device, "idProduct"));
					if (vid == null || pid == null)
						continue;
					string rev = Hex4(Read(Path.Combine(device, "bcdDevice")));
					string id = "USB\\VID_" + Hex4(vid) + "&PID_" + Hex4(pid);
					Row((row++).ToString());
					Cell("STR", "HardwareID", id + "&REV_" + rev + "," + id);
					Cell("STR", "CompatibleIDs", "USB\\Class_" + (Read(Path.Combine(device, "bDeviceClass")) ?? "00").ToUpper());
					End();
				}
			End();
			End();
		}

		#endregion
	}
}
