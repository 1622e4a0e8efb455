// Stands in for EnumCD.exe, the optical drive enumerator that the client runs (through the
// command launcher, from the installation folder) for the _OpticalDriveDetection rule.
// Usage: EnumCD [-n "NAME1,NAME2,..."]
// Exit code: the kinds of media the optical drives of this machine handle, OR-ed:
//   CD-ROM 1, CD-R 2, CD-RW 4, DVD-ROM 8, DVD-R 16, DVD-RAM 32, BD-ROM 64, BD-RW 128, HD-DVD 256,
// plus 0x10000 << i when a drive's name (vendor and model) contains the i-th NAME (case ignored).
// 0 when the machine has no optical drive.
// The drives are those of /proc/sys/dev/cdrom/info (the CD and DVD capabilities the kernel
// reports for each), their names /sys/block/<drive>/device/vendor and model; Blu-ray and HD DVD
// come from the udev properties of the drive (/run/udev/data/b<major>:<minor>, ID_CDROM_BD...).
// Off Windows an exit code keeps only its low 8 bits: HD-DVD and the name bits are lost on the way.
using System;
using System.Collections;
using System.IO;

namespace Rendavan.EnumCD
{
	public class EnumCD
	{
		private const int CD_ROM = 1, CD_R = 2, CD_RW = 4, DVD_ROM = 8, DVD_R = 16, DVD_RAM = 32, BD_ROM = 64, BD_RW = 128, HD_DVD = 256;
		private const int FIRST_NAME = 0x10000;
		private const int MAX_NAMES = 15;
		private const string CDROM_INFO = "/proc/sys/dev/cdrom/info";

		public static int Main(string[] args)
		{
			string[] names = new string[0];
			for (int i = 0; i < args.Length; i++)
				if (string.Compare(args[i], "-n", true) == 0 && i + 1 < args.Length)
					names = string.Join(" ", args, i + 1, args.Length - i - 1).Trim().Trim('"').Split(',');

			int result = 0;
			Hashtable drives = Drives();
			foreach (DictionaryEntry drive in drives)
			{
				string name = DriveName((string)drive.Key);
				result |= (int)drive.Value;
				for (int i = 0; i < names.Length && i < MAX_NAMES; i++)
					if (names[i].Trim() != "" && name.ToUpper().IndexOf(names[i].Trim().ToUpper()) >= 0)
						result |= FIRST_NAME << i;
			}
			return result;
		}

		// drive name (sr0, ...) -> the media bits of the drive
		private static Hashtable Drives()
		{
			Hashtable drives = new Hashtable();
			if (!File.Exists(CDROM_INFO))
				return drives;

			string[] drivesInOrder = new string[0];
			foreach (string line in File.ReadAllLines(CDROM_INFO))
			{
				int colon = line.IndexOf(':');
				if (colon < 0)
					continue;
				string key = line.Substring(0, colon).Trim();
				string[] values = line.Substring(colon + 1).Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				if (key == "drive name")
				{
					drivesInOrder = values;
					foreach (string drive in values)
						drives[drive] = CD_ROM | Udev(drive);
					continue;
				}
				int bit = 0;
				switch (key)
				{
					case "Can write CD-R": bit = CD_R; break;
					case "Can write CD-RW": bit = CD_RW; break;
					case "Can read DVD": bit = DVD_ROM; break;
					case "Can write DVD-R": bit = DVD_R; break;
					case "Can write DVD-RAM": bit = DVD_RAM; break;
				}
				if (bit != 0)
					for (int i = 0; i < values.Length && i < drivesInOrder.Length; i++)
						if (values[i] == "1")
							drives[drivesInOrder[i]] = (int)drives[drivesInOrder[i]] | bit;
			}
			return drives;
		}

		// Blu-ray and HD DVD, as udev recorded them for the drive
		private static int Udev(string drive)
		{
			int bits = 0;
			string dev = Read("/sys/block/" + drive + "/dev").Trim();
			foreach (string line in Read("/run/udev/data/b" + dev).Split('\n'))
			{
				if (line == "E:ID_CDROM_BD=1")
					bits |= BD_ROM;
				else if (line == "E:ID_CDROM_BD_R=1" || line == "E:ID_CDROM_BD_RE=1")
					bits |= BD_RW;
				else if (line == "E:ID_CDROM_HDDVD=1")
					bits |= HD_DVD;
			}
			return bits;
		}

		private static string DriveName(string drive)
		{
			return (Read("/sys/block/" + drive + "/device/vendor").Trim() + " " +
				Read("/sys/block/" + drive + "/device/model").Trim()).Trim();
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
	}
}
