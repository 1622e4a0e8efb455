using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Telrevex.Util;

namespace Rendavan.Util
{
    /// <summary>
    /// Reads the installed version of a package from this machine: the version
    /// of a file, of the driver of a device or a registry value.
    /// </summary>
    public class VersionUtilities
    {
        private VersionUtilities()
        {
        }

        /// <summary>
        /// Gets the version of a file on a 64 bit OS, in the 32 bit (redirected) or the 64 bit view.
        /// </summary>
        public static bool GetVersionByFile64(bool is64, string path, StringBuilder ver)
        {
            // Without is64 the path is passed through Wow6432.driverRedirection and then
            // Wow6432.programRedirection before the file is read.
            if (!is64)
                path = Wow6432.programRedirection(Wow6432.driverRedirection(path));
            return GetVersionByFile32(path, ver);
        }

        /// <summary>
        /// Gets the version of a file.
        /// </summary>
        public static bool GetVersionByFile32(string path, StringBuilder ver)
        {
            if (path == null || !File.Exists(path))
                return false;
            // The version text is kept as the file states it, trimmed but not normalized.
            string version = FileVersionInfo.GetVersionInfo(path).FileVersion;
            if (version == null || version.Trim().Length == 0)
                return false;
            // The version is appended to whatever ver already holds.
            ver.Append(version.Trim());
            return true;
        }

        /// <summary>
        /// Gets the version of the driver of the device with the given PnP ID (e.g. PCI\VEN_8086&amp;DEV_1234).
        /// </summary>
        public static bool GetVersionByPnPID(string pnpId, StringBuilder ver)
        {
            if (pnpId == null)
                return false;
            string version = null;
            if (System.Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // The Driver value names a key under Control\Class, a class GUID followed by an
                // instance number. That key holds DriverVersion.
                string driver = ReadRegistry(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Enum\" + pnpId.Trim(), "Driver", RegistryView.Default);
                if (driver != null)
                    version = ReadRegistry(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Control\Class\" + driver, "DriverVersion", RegistryView.Default);
            }
            else
                version = GetSysfsDriverVersion(pnpId);
            if (version == null || version.Length == 0)
                return false;
            ver.Append(version);
            return true;
        }

        /// <summary>
        /// Gets a registry value, in the 32 bit or the 64 bit view of the registry.
        /// </summary>
        public static bool GetVersionByReg(string key, string valueName, bool is64, StringBuilder ver)
        {
            if (key == null)
                return false;
            int sep = key.IndexOf('\\');
            RegistryKey root = GetRoot(sep < 0 ? key : key.Substring(0, sep));
            if (root == null)
                return false;
            // A key without a backslash reads a value of the root key itself.
            string version = ReadRegistry(root, sep < 0 ? "" : key.Substring(sep + 1), valueName, is64 ? RegistryView.Registry64 : RegistryView.Registry32);
            if (version == null || version.Length == 0)
                return false;
            ver.Append(version);
            return true;
        }

        private static RegistryKey GetRoot(string name)
        {
            switch (name.ToUpper())
            {
                case "HKEY_LOCAL_MACHINE":
                case "HKLM":
                    return Registry.LocalMachine;
                case "HKEY_CURRENT_USER":
                case "HKCU":
                    return Registry.CurrentUser;
                case "HKEY_CLASSES_ROOT":
                case "HKCR":
                    return Registry.ClassesRoot;
                case "HKEY_USERS":
                case "HKU":
                    return Registry.Users;
                case "HKEY_CURRENT_CONFIG":
                    // Only the long name is accepted for this root.
                    return Registry.CurrentConfig;
            }
            return null;
        }

        private static string ReadRegistry(RegistryKey root, string subKey, string valueName, RegistryView view)
        {
            try
            {
                RegistryKey baseKey = root;
                // Example: "HKEY_LOCAL_MACHINE" becomes "LOCAL_MACHINE" and then "LOCALMACHINE",
                // which parses case-insensitively to RegistryHive.LocalMachine. The Default view
                // reads the given root as it is.
                if (view != RegistryView.Default && System.Environment.OSVersion.Platform == PlatformID.Win32NT)
                    baseKey = RegistryKey.OpenBaseKey((RegistryHive)Enum.Parse(typeof(RegistryHive), root.Name.Replace("HKEY_", "").Replace("_", ""), true), view);
                using (RegistryKey k = baseKey.OpenSubKey(subKey))
                {
                    // A missing subkey or value reads as null.
                    object value = k == null ? null : k.GetValue(valueName);
                    return value == null ? null : value.ToString().Trim();
                }
            }
            catch (Exception)
            {
                // Any failure here counts as "no value", so the callers return false.
                return null;
            }
        }

        /// <summary>
        /// Off Windows: the PCI device with the vendor and device id of the PnP ID, and the
        /// version of the kernel module bound to it (the kernel release for built-in drivers).
        /// </summary>
        private static string GetSysfsDriverVersion(string pnpId)
        {
            // Example: "PCI\VEN_8086&DEV_1234" captures 8086 and 1234. These are compared below
            // with sysfs's "0x8086" and "0x1234", ignoring case.
            Match m = Regex.Match(pnpId, @"VEN_([0-9A-F]{4}).*DEV_([0-9A-F]{4})", RegexOptions.IgnoreCase);
            const string devices = "/sys/bus/pci/devices";
            if (!m.Success || !Directory.Exists(devices))
                return null;
            foreach (string dir in Directory.GetDirectories(devices))
            {
                try
                {
                    string vendor = File.ReadAllText(Path.Combine(dir, "vendor")).Trim();
                    string device = File.ReadAllText(Path.Combine(dir, "device")).Trim();
                    if (String.Compare(vendor, "0x" + m.Groups[1].Value, true) != 0 || String.Compare(device, "0x" + m.Groups[2].Value, true) != 0)
                        continue;
                    string address = Path.GetFileName(dir);
                    string driver = null;
                    // A driver is bound when its directory holds an entry named by the device
                    // address. The last matching driver wins.
                    foreach (string driverDir in Directory.GetDirectories("/sys/bus/pci/drivers"))
                        if (Directory.Exists(Path.Combine(driverDir, address)))
                            driver = Path.GetFileName(driverDir);
                    // The first device that matches but has no bound driver ends the search with
                    // no version.
                    if (driver == null)
                        return null;
                    // Module names use underscores where driver names may use hyphens.
                    string versionFile = "/sys/module/" + driver.Replace('-', '_') + "/version";
                    if (File.Exists(versionFile))
                        return File.ReadAllText(versionFile).Trim();
                    // When the module has no version file, the kernel release is returned.
                    return System.Environment.OSVersion.Version.ToString();
                }
                catch (Exception)
                {
                }
            }
            return null;
        }
    }
}
