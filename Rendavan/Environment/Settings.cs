/*
 * Reads and writes registry values of string, multi-string, DWORD and binary type, and moves
 * registry content to and from .reg files by running regedit. Each getter makes a first attempt
 * through Rendavan.Gur.Wow64RegistryKey with Rendavan.Gur.Wow64 redirection disabled, but only
 * when EnvironmentManager.RegSwitch is set. It then retries with redirection enabled and throws
 * when neither attempt opens the value, except that the string getter throws only for one
 * preferences path. The string and multi-string setters check MatchingTable.WriteOrNot first. A
 * process that is neither administrator nor on Vista appends entries to the .reg file RegFile;
 * otherwise those setters, like the DWORD and binary setters, write through the Microsoft.Win32
 * hive key that getRegistryKey returns. BackupUserSettings exports a preferences subtree to
 * usersettings.reg, and RestoreUserSettings imports it back through ImportRegFile and then deletes
 * the file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Rendavan.Util.Log;
using Microsoft.Win32;

namespace Rendavan.Environment
{
    /// <summary>
    /// Instances only carry path; every registry and .reg helper below is static and is called
    /// without an instance.
    /// </summary>
    public class Settings
    {
        private static RendavanLogger logger = RendavanLogger.Instance;
        /// <summary>
        /// Result slot shared by getRegistryValueSZ, which returns it, and getRegistryValueSZM,
        /// which stores its decoded text here; each call overwrites it.
        /// </summary>
        private static String val = "";
        /// <summary>
        /// Array returned by getRegistryValueSZM; a call that throws leaves the previous array in
        /// place.
        /// </summary>
        private static String[] val1;

        /// <summary>
        /// Path to the settings file
        /// </summary>

        protected String path;

        public Settings()
        {
            path = "";
        }

        public Settings(string filepath)
        {
            path = filepath;
        }


        #region Registry
        /// <summary>
        /// root tree's handler
        /// </summary>
        /// <param name="root">tree's name</param>
        /// <returns></returns>
        public static RegistryKey getRegistryKey(string root)
        {
            RegistryKey reg = null;
            // Matching is exact and case-sensitive on full hive names, so an abbreviation such as
            // HKLM or a lower-case name leaves reg null, and the setters then skip the write.
            switch(root)
            {
                case "HKEY_CLASSES_ROOT": reg = Registry.ClassesRoot;  break;
                case "HKEY_CURRENT_USER":reg = Registry.CurrentUser;   break;
                case "HKEY_LOCAL_MACHINE":reg = Registry.LocalMachine; break;
                case "HKEY_USERS":reg = Registry.Users;                break;
                case "HKEY_CURRENT_CONFIG":reg = Registry.CurrentConfig;break;

            }
            return reg;
        }

        /// <summary>
        /// Returns the string at root\key\field with trailing NUL characters removed, or null when
        /// it cannot be opened or read; only under the HKEY_LOCAL_MACHINE preferences path tested
        /// below does a miss throw instead.
        /// </summary>
        public static string getRegistryValueSZ(string root, string key, string field)
        {
            // Reset first because val is shared static state, so a failed lookup returns null
            // rather than an earlier caller's result.
            val = null;
            bool returnBool = false;

            try
            {
                Rendavan.Gur.Wow64.DisableRedirection();
                // When RegSwitch is off, returnBool stays false and control goes straight to the
                // second attempt with redirection enabled.
                if (EnvironmentManager.RegSwitch == true)
                    returnBool = Rendavan.Gur.Wow64RegistryKey.OpenRegKey(root, key, field);

                if (returnBool == true)
                {
                    byte[] val1 = Rendavan.Gur.Wow64RegistryKey.QueryRegValue(root, key, field, Rendavan.Gur.RegType.STRING);
                    // Redirection is switched back on right after the query, so both branches
                    // continue with it enabled.
                    Rendavan.Gur.Wow64.EnableRedirection();
                    if (val1 != null)
                    {
                        // Bytes are decoded with Encoding.Default and trailing NULs trimmed; for
                        // example bytes 61 62 00 become "ab".
                        val = System.Text.Encoding.Default.GetString(val1).TrimEnd(new char[] { '\0' });
                        MatchingTable.GetLevel(root, key, field);
                    }
                    else
                    {
                        returnBool = false;
                    }

                }
                else
                {
                    Rendavan.Gur.Wow64.EnableRedirection();
                    // Second attempt, reached when RegSwitch is off or the first OpenRegKey
                    // returned false.
                    returnBool = Rendavan.Gur.Wow64RegistryKey.OpenRegKey(root, key, field);
                    if (returnBool != false)
                    {
                        byte[] val1 = Rendavan.Gur.Wow64RegistryKey.QueryRegValue(root, key, field, Rendavan.Gur.RegType.STRING);
                        if (val1 != null)
                        {
                            val = System.Text.Encoding.Default.GetString(val1).TrimEnd(new char[] { '\0' });
                            MatchingTable.GetLevel(root, key, field);
                        }
                        else
                        {
                            // A null query result counts as a miss, so the value is reported as
                            // not found rather than empty.
                            returnBool = false;
                        }
                    }

                }

                if (returnBool == false)
                {
                    // A miss anywhere else returns null; this StartsWith test is case-sensitive,
                    // so a key spelled with other casing also returns null.
                    if ((root == "HKEY_LOCAL_MACHINE") && key.StartsWith(@"Software\Evritra\System Update\Preferences"))
                        throw new Exception("Key not found");
                }
            }

            catch (Exception e)
            {
                // Every failure, including the deliberate one above and any from the Gur calls, is
                // logged at Fine level and passed on to the caller.
                logger.Fine("getRegistryValueSZ exception occured: " + e.Message);
                throw e;
            }

            return val;



        }

        #region import reg file to registry
        /// <summary>
        /// Merges a .reg file into the registry silently by running regedit /s through
        /// RendavanCommandLauncher.exe in the install directory, waits for that process to exit,
        /// then deletes the file when delete is true; a missing file makes the call do nothing.
        /// </summary>
        public static void ImportRegFile(string file, bool delete)
        {
            if (File.Exists(file))
            {
                string cmd_dir = System.Environment.GetEnvironmentVariable("windir");
                string local_dir = EnvironmentManager.InstallDirectory;

                Process p = new Process();
                ProcessStartInfo pf = new ProcessStartInfo();
                // InstallDirectory is concatenated without a separator, so it must end with a
                // backslash for the launcher path to resolve.
                pf.FileName = EnvironmentManager.InstallDirectory + @"RendavanCommandLauncher.exe";

                string installdirectory = EnvironmentManager.InstallDirectory;

                string args = "/execute regedit /arguments ";
                string regpathname = file;
                string regpara = " /directory " + cmd_dir;
                string paratype = " /type COMMAND";
                string _args;

                // With windir C:\Windows and file C:\x\a.reg the arguments become: /execute
                // regedit /arguments /s """C:\x\a.reg""" /directory C:\Windows /type COMMAND.
                _args = args + "/s " + "\"\"\"" + regpathname + "\"\"\"" + regpara + paratype;
                pf.Arguments = _args;

                pf.CreateNoWindow = true;
                p.StartInfo = pf;
                p.Start();

                // Blocks the caller until the launcher process has exited, so the file is deleted
                // only after that.
                while (!p.HasExited)
                {
                    p.WaitForExit();
                }
                p.Close();

                if (delete && File.Exists(file))
                {
                    File.Delete(file);
                }
                logger.Fine(file + " was imported and deleted");
            }
        }
        #endregion

        #region Back up and Restore rigistry file

        /// <summary>
        /// Both paths are fixed once, when the Settings type is first initialized, from
        /// InstallDirectory, which must already end with a backslash. RegFile collects the entries
        /// the string setters append when they do not write the registry directly.
        /// </summary>
        public static string RegFile = EnvironmentManager.InstallDirectory + "session\\su.reg";
        private static string UserSettingsRegFile = EnvironmentManager.InstallDirectory + "usersettings.reg";
        /// <summary>
        /// Exports the UserSettings subtree of the HKEY_LOCAL_MACHINE preferences key to
        /// usersettings.reg with regedit /e and waits for regedit to exit; any failure is logged as
        /// Severe and swallowed, so callers cannot tell whether a backup exists.
        /// </summary>
        public static void BackupUserSettings()
        {
            try
            {
                string cmd_dir = System.Environment.GetEnvironmentVariable("windir");
                string local_dir = EnvironmentManager.InstallDirectory;

                Process p = new Process();
                ProcessStartInfo pf = new ProcessStartInfo();

                pf.FileName = @System.IO.Path.Combine(System.Environment.GetEnvironmentVariable("windir"), "regedit.exe");
                pf.CreateNoWindow = true;
                pf.Arguments = "/e \"" + UserSettingsRegFile + "\" \"HKEY_LOCAL_MACHINE\\SOFTWARE\\EVRITRA\\System update\\preferences\\UserSettings\\\"";
                p.StartInfo = pf;
                p.Start();

                while (!p.HasExited)
                {
                    p.WaitForExit();
                }

                p.Close();
                logger.Fine("User Settings are backuped.");

            }
            catch (Exception e)
            {
                logger.Severe("An exception occurs when backup UserSettings.", e);
            }
        }

        /// <summary>
        /// Imports usersettings.reg and deletes it, so each backup can be restored once; without a
        /// prior backup the file is absent and nothing happens.
        /// </summary>
        public static void RestoreUserSettings() { ImportRegFile(UserSettingsRegFile, true); }

        #endregion

        /// <summary>
        /// write Value SZ to reg file 
        /// </summary>
        /// <param name="root">root path </param>
        /// <param name="key">key </param>
        /// <param name="field">field </param>
        /// <param name="val">val</param>
        public static void setRegistryValueSZ(string root, string key, string field, string val)
        {
            // A null value is stored as an empty string in both the .reg file and the registry.
            if (val == null)
            {
                val = "";
            }
            // MatchingTable.WriteOrNot decides per path whether anything is written; when it
            // returns false the call has no effect.
            if (MatchingTable.WriteOrNot(root, key, field))
            {
                // Errors in this .reg branch are logged and swallowed, whereas errors in the
                // direct registry branch below reach the caller.
                if (!Telrevex.Util.EnvironmentUtilities.IsAdministrator && !Telrevex.Util.EnvironmentUtilities.IsWindowsVista)
                {
                    try
                    {
                        // OpenOrCreate creates an empty RegFile on first use; the first line is
                        // read only to decide whether to append the UTF-16 header line, which
                        // happens when the file is empty or that line is not the header.
                        FileStream fs_read = new FileStream(RegFile, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                        StreamReader sr_read = new StreamReader(fs_read, Encoding.Unicode);
                        String str_readline = sr_read.ReadLine();

                        if (str_readline == null)
                        {
                            sr_read.Close();
                            fs_read.Close();

                            StreamWriter wr_reg = new StreamWriter(RegFile, true, Encoding.Unicode);
                            wr_reg.WriteLine("Windows Registry Editor Version 5.00");
                            wr_reg.Close();
                        }
                        else if ("Windows Registry Editor Version 5.00" != str_readline.Trim())
                        {
                            sr_read.Close();
                            StreamWriter wr_reg = new StreamWriter(RegFile, true, Encoding.Unicode);
                            wr_reg.WriteLine("Windows Registry Editor Version 5.00");
                            wr_reg.Close();
                        }
                        else
                            sr_read.Close();

                        // Each call appends its own [root\key] section with one value line, so two
                        // fields under the same key give two sections.
                        StreamWriter sw_reg = new StreamWriter(RegFile, true, Encoding.Unicode);
                        sw_reg.WriteLine("[" + root + "\\" + key + "]");
                        // Backslashes are doubled before quotes are escaped, so the backslash
                        // added for a quote is not doubled again; the value C:\a"b is written as
                        // "C:\\a\"b".
                        sw_reg.WriteLine("\"" + field + "\"=\"" + val.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"");
                        sw_reg.Close();
                        fs_read.Close();
                        logger.Info("writting:" + field + "to reg file");
                    }
                    catch (Exception e)
                    {
                        logger.Fine("exception occurs:" + e.Message);
                    }
                }
                else
                {
                    // Direct branch: the subkey is created when missing and then reopened
                    // writable; a root that getRegistryKey does not recognise turns the call into
                    // a no-op.
                    RegistryKey reg = getRegistryKey(root);
                    if (reg != null)
                    {
                        if (null != reg.OpenSubKey(key))
                        {
                            // SetValue with a string argument stores a REG_SZ value.
                            reg.OpenSubKey(key, true).SetValue(field, val);
                        }
                        else
                        {
                            reg.CreateSubKey(key);
                            reg.OpenSubKey(key, true).SetValue(field, val);
                        }
                        logger.Fine("writting:" + key + "to reg file");
                        reg.Close();
                    }
                }
            }
        }



        /// <summary>
        /// Reads a multi-string value and splits it into its entries; unlike getRegistryValueSZ, a
        /// value that cannot be opened throws "Field doesn't exist" for every path.
        /// </summary>
        public static string[] getRegistryValueSZM(string root, string key, string field)
        {
            bool returnBool = false;
            try
            {
                Rendavan.Gur.Wow64.DisableRedirection();
                if (EnvironmentManager.RegSwitch == true)
                    returnBool = Rendavan.Gur.Wow64RegistryKey.OpenRegKey(root, key, field);

                if (returnBool == true)
                {

                    byte[] val2 = Rendavan.Gur.Wow64RegistryKey.QueryRegValue(root, key, field, Rendavan.Gur.RegType.STRINGARRAY);
                    Rendavan.Gur.Wow64.EnableRedirection();
                    // A null query result makes GetString throw; that exception is logged and
                    // rethrown by the catch below.
                    val = System.Text.Encoding.Default.GetString(val2);
                    string val1up = val.TrimEnd(new char[] { '\0' });
                    // Trailing NULs are trimmed before splitting so the terminators yield no empty
                    // entries: text a NUL b NUL NUL trims to a NUL b and splits into ["a", "b"].
                    val1 = val1up.Split(new char[] { '\0' });
                }
                else
                {
                    Rendavan.Gur.Wow64.EnableRedirection();
                    returnBool = Rendavan.Gur.Wow64RegistryKey.OpenRegKey(root, key, field);
                    if (returnBool != false)
                    {
                        byte[] val2 = Rendavan.Gur.Wow64RegistryKey.QueryRegValue(root, key, field, Rendavan.Gur.RegType.STRINGARRAY);
                        val = System.Text.Encoding.Default.GetString(val2);
                        string val1up = val.TrimEnd(new char[] { '\0' });
                        val1 = val1up.Split(new char[] { '\0' });
                    }
                }
                if (returnBool == false)
                    throw new Exception("Field doesn't exist");

            }


            catch (Exception e)
            {
                logger.Fine("getRegistryValueSZM exception occured: " + e.Message);
                throw e;
            }

            return val1;


        }





        /// <summary>
        /// write Value SZm to reg file 
        /// </summary>
        /// <param name="root">root path </param>
        /// <param name="key"> key </param>
        /// <param name="field">field </param>
        /// <param name="val">val</param>
        public static void setRegistryValueSZM(string root, string key, string field, string[] val)
        {
            // Single empty entry used by the direct branch in place of a null or empty array; the
            // .reg branch does not use it.
            String[] t = { "" };
            if (MatchingTable.WriteOrNot(root, key, field))
            {
                // Same split as setRegistryValueSZ: a non-administrator outside Vista appends to
                // RegFile, everyone else writes the registry directly.
                if (!Telrevex.Util.EnvironmentUtilities.IsAdministrator && !Telrevex.Util.EnvironmentUtilities.IsWindowsVista)
                {
                    try
                    {
                        FileStream fs_read = new FileStream(RegFile, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                        StreamReader sr_read = new StreamReader(fs_read, Encoding.Unicode);
                        String str_readline = sr_read.ReadLine();

                        if (str_readline == null)
                        {
                            sr_read.Close();
                            fs_read.Close();

                            StreamWriter wr_reg = new StreamWriter(RegFile, true, Encoding.Unicode);
                            wr_reg.WriteLine("Windows Registry Editor Version 5.00");
                            wr_reg.Close();
                        }
                        else if ("Windows Registry Editor Version 5.00" != str_readline.Trim())
                        {
                            sr_read.Close();
                            StreamWriter wr_reg = new StreamWriter(RegFile, true, Encoding.Unicode);
                            wr_reg.WriteLine("Windows Registry Editor Version 5.00");
                            wr_reg.Close();
                        }
                        else
                            sr_read.Close();

                        StreamWriter sw_reg = new StreamWriter(RegFile, true, Encoding.Unicode);
                        sw_reg.WriteLine("[" + root + "\\" + key + "]");
                        string hexstr1, val1, val2;
                        val1 = ""; val2 = "";

                        // Builds regedit's hex(7) text: each ASCII byte becomes its hex digits
                        // followed by a 00 high byte, and each string ends with 00,00. For ["ab"]:
                        // 61,00,62,00, then 00,00, and the trailing comma is dropped, giving
                        // 61,00,62,00,00,00.
                        for (int i = 0; i < val.Length; i++)
                        {
                            byte[] ASCII = System.Text.Encoding.ASCII.GetBytes(val[i]);
                            for (int j = 0; j < ASCII.Length; j++)
                            {
                                // ToString("X") prints the byte in upper-case hex without zero
                                // padding, so 0x61 becomes 61.
                                hexstr1 = Convert.ToInt32(ASCII[j].ToString()).ToString("X");
                                hexstr1 += ",00,";
                                val1 += hexstr1;
                            }
                            val1 += "00,00,";
                            // val2 holds the text so far minus its trailing comma; with an empty
                            // array the loop never runs and the line is written as hex(7): with no
                            // data.
                            val2 = val1.Remove(val1.Length - 1, 1);
                        }

                        sw_reg.WriteLine("\"" + field + "\"=hex(7):" + val2);
                        sw_reg.Close();
                        fs_read.Close();
                    }
                    catch (Exception e)
                    {
                        logger.Fine("exception occurs:" + e.Message);
                    }

                }
                else
                {
                    RegistryKey reg = getRegistryKey(root);
                    if (reg != null)
                    {
                        if (val == null || (val.Length < 1))
                            val = t;
                        if (null != reg.OpenSubKey(key))
                        {
                            // SetValue with a string array stores a REG_MULTI_SZ value.
                            reg.OpenSubKey(key, true).SetValue(field, val);
                        }
                        else
                        {
                            reg.CreateSubKey(key);
                            reg.OpenSubKey(key, true).SetValue(field, val);
                        }

                        reg.Close();
                    }
                }
            }
        }

        /// <summary>
        /// get Value DWORD from registry
        /// </summary>
        /// <param name="root">root path </param>
        /// <param name="key">key</param>
        /// <param name="field">field</param>
        /// <returns></returns>
        public static int getRegistryValueDWord(string root, string key, string field)
        {
            // Reads a 32-bit value; any failure while querying or converting is replaced by an
            // exception reading " The convert is not exist", and a value that cannot be opened
            // throws "Key doesn't exist".
            int val = 0;
            bool returnBool = false;

            try
            {
                Rendavan.Gur.Wow64.DisableRedirection();
                if (EnvironmentManager.RegSwitch == true)
                    returnBool = Rendavan.Gur.Wow64RegistryKey.OpenRegKey(root, key, field);

                if (returnBool == true)
                {
                    // Unlike the string getters, redirection is re-enabled here before the query
                    // rather than after it.
                    Rendavan.Gur.Wow64.EnableRedirection();

                    try
                    {

                        // BitConverter reads the first four bytes in machine byte order, so on
                        // little-endian hardware bytes 01 00 00 00 give 1; a null or shorter
                        // buffer throws and is rewrapped below.
                        val = BitConverter.ToInt32(Rendavan.Gur.Wow64RegistryKey.QueryRegValue(root, key, field, Rendavan.Gur.RegType.INT32), 0);
                    }
                    catch (Exception)
                    {
                        throw new Exception(" The convert is not exist");
                    }
                }
                else
                {
                    Rendavan.Gur.Wow64.EnableRedirection();
                    returnBool = Rendavan.Gur.Wow64RegistryKey.OpenRegKey(root, key, field);
                    if (returnBool == true)
                    {
                        try
                        {
                            val = BitConverter.ToInt32(Rendavan.Gur.Wow64RegistryKey.QueryRegValue(root, key, field, Rendavan.Gur.RegType.INT32), 0);
                        }

                        catch (Exception)
                        {
                            throw new Exception(" The convert is not exist");
                        }
                    }
                }

                if (returnBool == false)
                    throw new Exception("Key doesn't exist");
            }

            catch (Exception e)
            {
                logger.Fine("getRegistryValueDWord exception occured: " + e.Message);
                throw e;
            }

            return val;
        }


        /// <summary>
        /// write Value DWORD to rigistry
        /// </summary>
        /// <param name="root">root path </param>
        /// <param name="key">key</param>
        /// <param name="field">field</param>
        /// <param name="val">val</param>
        public static void setRegistryValueDWord(string root, string key, string field, int val)
        {
            // Writes straight to the registry with no MatchingTable check and no RegFile branch;
            // an int passed to SetValue is stored as REG_DWORD, the subkey is created when absent,
            // and an unknown root makes the call do nothing.
            RegistryKey reg = getRegistryKey(root);

            if (reg != null)
            {
                if (null != reg.OpenSubKey(key))
                {
                    if (val.Equals(null))
                    {
                        val = 0;
                    }
                    reg.OpenSubKey(key, true).SetValue(field, val);
                }
                else
                {
                    reg.CreateSubKey(key);
                    if (val.Equals(null))
                    {
                        val = 0;
                    }
                    reg.OpenSubKey(key, true).SetValue(field, val);
                }
                reg.Close();
            }
        }


        /// <summary>
        /// get binary rigistry
        /// </summary>
        /// <param name="root">root path </param>
        /// <param name="key">key</param>
        /// <param name="field">field</param>
        /// <returns></returns>
        public static byte[] getRegistryValueBinary(string root, string key, string field)
        {
            // Returns the raw bytes exactly as queried, using the same two-attempt lookup; a value
            // that cannot be opened throws "Field doesn't exist".
            byte[] val = null;

            bool returnBool = false;
            try
            {
                Rendavan.Gur.Wow64.DisableRedirection();
                if (EnvironmentManager.RegSwitch == true)
                    returnBool = Rendavan.Gur.Wow64RegistryKey.OpenRegKey(root, key, field);

                if (returnBool == true)
                {
                    val = Rendavan.Gur.Wow64RegistryKey.QueryRegValue(root, key, field, Rendavan.Gur.RegType.BYTEARRAY);
                    Rendavan.Gur.Wow64.EnableRedirection();
                }
                else
                {
                    Rendavan.Gur.Wow64.EnableRedirection();
                    returnBool = Rendavan.Gur.Wow64RegistryKey.OpenRegKey(root, key, field);
                    if (returnBool == true)
                        val = Rendavan.Gur.Wow64RegistryKey.QueryRegValue(root, key, field, Rendavan.Gur.RegType.BYTEARRAY);

                }
                if (returnBool == false)
                    throw new Exception("Field doesn't exist");
            }
            catch (Exception e)
            {
                logger.Fine("getRegistryValueBinary exception occured: " + e.Message);
                throw e;
            }
            return val;
        }


        /// <summary>
        /// write binary regishtry
        /// </summary>
        /// <param name="root">root path </param>
        /// <param name="key">key</param>
        /// <param name="field">field</param>
        /// <param name="val">val</param>

        public static void setRegistryValueBinary(string root, string key, string field, byte[] val)
        {
            // Like setRegistryValueDWord it bypasses MatchingTable and RegFile; a byte array
            // passed to SetValue is stored as REG_BINARY, and the subkey is created when absent.
            RegistryKey reg = getRegistryKey(root);
            if (reg != null)
            {
                if (null != reg.OpenSubKey(key))
                {
                    if (val.Equals(null))
                    {
                        val[0] = 0;
                    }
                    reg.OpenSubKey(key, true).SetValue(field, val);
                }
                else
                {
                    reg.CreateSubKey(key);
                    if (val.Equals(null))
                    {
                        val[0] = 0;
                    }
                    reg.OpenSubKey(key, true).SetValue(field, val);
                }
                reg.Close();
            }
        }


        #endregion

    }


}
