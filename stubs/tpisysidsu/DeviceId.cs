// Stands in for tpisysidsu.exe, the system device identification tool that the client runs
// (through the command launcher, from the installation folder) for the _Ioctl rule.
// Usage: tpisysidsu TYPE INDEX PARAMETER [TYPE INDEX PARAMETER ...]
//   TYPE       GWWAN, TOSA, KARAFUTO, AKITA, APS, UB, BDCB or SATAPM
//   INDEX      which device of that type (0 the first, ...), -1 any of them
//   PARAMETER  the text of the rule's Device element (may be empty)
// Exit code: bit i set when the device of the i-th triple is present on this machine (0 none),
// -1 when the arguments name no device.
// The devices are looked up in what Linux shows of this machine:
//   GWWAN   wireless WAN modems: network interfaces of type wwan, /sys/class/wwan/wwanN
//   APS     the Active Protection System accelerometer: /sys/devices/platform/hdaps or lis3lv02d
//   UB      the UltraBay: docks of type ata_bay (/sys/devices/platform/dock.N), /proc/acpi/ibm/bay
//   BDCB    the Bluetooth daughter card: /sys/class/bluetooth/hciN
//   SATAPM  SATA links with power management: /sys/class/scsi_host/hostN/link_power_management_policy
//   TOSA, KARAFUTO, AKITA are read from the embedded controller of the models that have them,
//   which Linux does not show: they are reported absent.
using System;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;

namespace Rendavan.DeviceId
{
	public class DeviceId
	{
		private const int INNER_ERROR = -1;

		private static readonly string[] TYPES = { "GWWAN", "TOSA", "KARAFUTO", "AKITA", "APS", "UB", "BDCB", "SATAPM" };

		public static int Main(string[] args)
		{
			// the words come as TYPE INDEX PARAMETER triples; an empty parameter leaves no word
			ArrayList types = new ArrayList();
			ArrayList indexes = new ArrayList();
			for (int i = 0; i < args.Length; i++)
			{
				string type = args[i].Trim('"');
				int index = -1;
				if (i + 1 < args.Length && int.TryParse(args[i + 1].Trim('"'), out index))
					i++;
				else
					index = -1;
				if (i + 1 < args.Length && !IsType(args[i + 1].Trim('"')))
					i++;
				types.Add(type.ToUpper());
				indexes.Add(index);
			}
			if (types.Count == 0)
			{
				Console.Error.WriteLine("tpisysidsu: no device given");
				return INNER_ERROR;
			}

			int found = 0;
			for (int i = 0; i < types.Count && i < 31; i++)
			{
				ArrayList devices = Devices((string)types[i]);
				int index = (int)indexes[i];
				bool present = index < 0 ? devices.Count > 0 : devices.Count > index;
				if (present)
					found |= 1 << i;
			}
			return found;
		}

		private static bool IsType(string word)
		{
			foreach (string type in TYPES)
				if (string.Compare(type, word, true) == 0)
					return true;
			return false;
		}

		// The devices of one type on this machine, one path each
		private static ArrayList Devices(string type)
		{
			ArrayList devices = new ArrayList();
			switch (type)
			{
				case "GWWAN":
					foreach (string net in Entries("/sys/class/net", "*"))
						if (Read(Path.Combine(net, "uevent")).IndexOf("DEVTYPE=wwan") >= 0)
							devices.Add(net);
					foreach (string wwan in Entries("/sys/class/wwan", "wwan*"))
						if (Regex.IsMatch(Path.GetFileName(wwan), "^wwan[0-9]+$"))
							devices.Add(wwan);
					break;
				case "APS":
					foreach (string name in new string[] { "hdaps", "lis3lv02d" })
						if (Directory.Exists("/sys/devices/platform/" + name))
							devices.Add("/sys/devices/platform/" + name);
					break;
				case "UB":
					foreach (string dock in Entries("/sys/devices/platform", "dock.*"))
						if (Read(Path.Combine(dock, "type")).Trim() == "ata_bay")
							devices.Add(dock);
					if (File.Exists("/proc/acpi/ibm/bay"))
						devices.Add("/proc/acpi/ibm/bay");
					break;
				case "BDCB":
					foreach (string hci in Entries("/sys/class/bluetooth", "hci*"))
						if (Path.GetFileName(hci).IndexOf(':') < 0)
							devices.Add(hci);
					break;
				case "SATAPM":
					foreach (string host in Entries("/sys/class/scsi_host", "host*"))
						if (File.Exists(Path.Combine(host, "link_power_management_policy")))
							devices.Add(host);
					break;
			}
			return devices;
		}

		private static string[] Entries(string folder, string pattern)
		{
			if (!Directory.Exists(folder))
				return new string[0];
			string[] entries = Directory.GetFileSystemEntries(folder, pattern);
			Array.Sort(entries, new NaturalOrder());
			return entries;
		}

		private static string Read(string file)
		{
			try
			{
				return File.ReadAllText(file);
			}
			catch (Exception)
			{
				return "";
			}
		}

		// host2 before host10
		private class NaturalOrder : IComparer
		{
			public int Compare(object a, object b)
			{
				string x = (string)a, y = (string)b;
				if (x.Length != y.Length)
					return x.Length - y.Length;
				return string.CompareOrdinal(x, y);
			}
		}
	}
}
