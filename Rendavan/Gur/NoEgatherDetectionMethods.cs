/*
 * Evaluates single detection conditions, each as a static method that returns true or false. The
 * conditions are: run a command and match its exit code, compare a file's date or version, test
 * that files exist, look for a co-requisite package among GUR2.CandidateUpdates, compare free disk
 * space or installed memory, and run helper programs from the install directory whose exit codes
 * encode which devices were found. The methods share only the static logger and the static name
 * and bitmask fields, and need no call order. evalOpticalDrive turns drive-type names into a
 * bitmask and tests it against the EnumCD.exe exit code.
 */
using System;
using System.IO;
using System.Diagnostics;
using Rendavan.Util.Log;
using Telrevex.Util;
using Telrevex.Util.Log;
using Rendavan.Engine;
using Rendavan.Environment;
using System.Management;
using Telrevex.XmlPackageProcessor;


namespace Rendavan.Gur
{

    
    /// <summary>
    /// Every member is static, so callers use the eval methods directly and never need an instance.
    /// </summary>
    public class NoEgatherDetectionMethods
    {
        /// <summary>
        /// One logger instance shared by every method; each evaluation writes its inputs and result
        /// here.
        /// </summary>
        private static RendavanLogger logger = RendavanLogger.Instance;

        /// <summary>
        /// Names paired one-to-one with the bitmask fields below. Each mask is a distinct power of
        /// two, so several can be ORed together and tested with AND.
        /// </summary>
        public static string GWWAN = "GWWAN";
        public static string TOSA = "TOSA";
        public static string KARAFUTO = "KARAFUTO";
        public static string AKITA = "AKITA";
        public static string APS = "APS";
        public static string UB = "UB";
        public static string BDCB = "BDCB";
        public static string SATAPM = "SATAPM";

        /// <summary>
        /// Single-bit masks 1 through 128 matching the names above, one bit each, so a combined
        /// value such as 1|8 = 9 holds two of them.
        /// </summary>
        public static int GWWAN_BITMASK = 1;
        public static int TOSA_BITMASK = 2;
        public static int KARAFUTO_BITMASK = 4;
        public static int AKITA_BITMASK = 8;
        public static int APS_BITMASK = 16;
        public static int UB_BITMASK = 32;
        public static int BDCB_BITMASK = 64;
        public static int SATAPM_BITMASK = 128;

        /// <summary>
        /// Drive-type names matched case-insensitively by evalOpticalDrive against its type array;
        /// each maps to the bitmask field of the same prefix.
        /// </summary>
        public static string CD_ROM = "CD-ROM";
        public static string CD_R = "CD-R";
        public static string CD_RW = "CD-RW";
        public static string DVD_ROM = "DVD-ROM";
        public static string DVD_R = "DVD-R";
        public static string DVD_RAM = "DVD-RAM";
        public static string BD_ROM = "BD-ROM";
        public static string BD_RW = "BD-RW";
        public static string HD_DVD = "HD-DVD";

        /// <summary>
        /// One bit per drive type in the low nine bits (1 to 256). evalOpticalDrive ANDs the OR of
        /// the requested masks with the EnumCD.exe exit code.
        /// </summary>
        public static int CD_ROM_BITMASK = 1;
        public static int CD_R_BITMASK = 2;
        public static int CD_RW_BITMASK = 4;
        public static int DVD_ROM_BITMASK = 8;
        public static int DVD_R_BITMASK = 16;
        public static int DVD_RAM_BITMASK = 32;
        public static int BD_ROM_BITMASK = 64;
        public static int BD_RW_BITMASK = 128;
        public static int HD_DVD_BITMASK = 256;
        

        #region external detection check

		/// <summary>
		/// Runs exeFile and returns true when its exit code is one of the codes listed in
		/// expectedReturnCode. The command line is first path-expanded, then split into program and
		/// arguments by GetCmdArgs.
		/// </summary>
		public static bool evalExternalDetection(
			string exeFile,
			string expectedReturnCode)
		{
			// A null or empty command line fails the condition before anything is expanded or run.
			if (exeFile == null) return false;
			if (exeFile.Equals("")) return false;


			exeFile = PathExpander.getExpandedPath(exeFile);

			// separate cmd and arguments
			String cmd = "";
			String args = "";
			// cmd and args are filled by reference. args may come back null, or with a leading
			// space, depending on where the program path ends.
			GetCmdArgs(exeFile, ref cmd, ref args);

			long returnCode = 0;
			bool result = false;
            try
            {
                // Step1: Check the expected return code
                bool validFormat = StringUtilities.ValidateReturnCode(expectedReturnCode);
                
                if (!validFormat)
                {
                    result = true;
                    logger.Logger.Log(Level.ERROR, "Error format of ReturnCode");
                }
                else
                {
                    // Runs the command hidden, with the current directory as working directory,
                    // and blocks until it returns its exit code.
                    returnCode = WindowsServiceInstaller.ExecuteHideCommand(System.Environment.CurrentDirectory, cmd, args);
                    
                    
                    long[] expReturnCode = new long[0];
                    // The expected-code string is parsed into a list of longs, and any single
                    // match makes the result true. For example, codes 0 and 3010 with exit code
                    // 3010 give true.
                    expReturnCode = StringUtilities.ExtractDataFromRCString(expectedReturnCode);

                    foreach (long retcode in expReturnCode)
                        if (retcode == returnCode)
                        {
                            result = true;
                            break;
                        }
                }
            }
            catch (Exception err)
            {
                // An exception from validating, running or parsing leaves result false, and the
                // method still logs and returns normally.
                logger.Logger.Log(Level.ERROR, "Problem executing external detection file", err);
            }
            logger.Logger.Log(Level.INFO, "ReturnCode: " + returnCode + " ExpectedReturnCodes: " + expectedReturnCode + " Result: " + result);
            return result;
        }

        /// <summary>
        /// separate cmd and arguments form DETECTION PROGRAM.
        /// </summary>
        private static void GetCmdArgs(String cmdLine, ref String cmd, ref String args) {

            // Finds where the program path ends inside a command line whose path may itself
            // contain spaces. It grows cmd one space-separated word at a time until a file exists
            // as written or with .exe or .com appended.
            char[] separator = new char[] { ' ' };
            String[] sArray = cmdLine.Split(separator);
            cmd = "";
            foreach (String i in sArray)
            {
                // Example: "C:\Program Files\t.exe -q" first tries "C:\Program", then "C:\Program
                // Files\t.exe". That file exists, so cmd stops there and args becomes " -q",
                // keeping its leading space.
                cmd += i;
                String sExeFile = string.Format("{0}.exe", cmd);
                String sComFile = string.Format("{0}.com", cmd);
                Console.WriteLine("ComandLine: " + cmd);
                Console.WriteLine("Exe: " + sExeFile);
                Console.WriteLine("Com: " + sComFile);
                if (File.Exists(cmd) || File.Exists(sExeFile) || File.Exists(sComFile))
                {
                    break;
                }
                else
                {
                    // A separator space is re-added only after a failed probe, so cmd rebuilds the
                    // original text up to the matched word.
                    cmd = cmd + " ";
                }
            }
            // If no prefix matched, cmd ends as the whole line plus a trailing space, which is at
            // least as long as cmdLine, so args is null and cmd is returned with that trailing
            // space.
            if (cmd.Length >= cmdLine.Length)
                args = null;
            else
                args = cmdLine.Substring(cmd.Length, cmdLine.Length - cmd.Length);
        }

        /// <summary>
        /// Starts cmd with a hidden window, optionally with arguments, waits for it to exit and
        /// returns its exit code. It returns 0 if waiting or reading the code throws.
        /// </summary>
        static int runCmd(string cmd, string sArgs)
        {
            Process p = new Process();

            ProcessStartInfo info;
            // An empty or null argument string uses the single-argument ProcessStartInfo
            // constructor, so no argument text is passed.
            if (sArgs == null || sArgs == "")
                info = new ProcessStartInfo(cmd);
            else 
                info = new ProcessStartInfo(cmd, sArgs);
                
            info.WindowStyle = ProcessWindowStyle.Hidden;
            p.StartInfo = info;
            
            Console.WriteLine("\n\nFileName Path: {0}\n\n", p.StartInfo.FileName.ToString());
            
            p.Start();

            int returnCode = 0;

            try
            {
                // WaitForExit with no timeout blocks until the process ends; the loop re-checks
                // HasExited before ExitCode is read.
                while (!p.HasExited)
                    p.WaitForExit();
                returnCode = p.ExitCode;
                p.Close();
            }
            catch (Exception err)
            {
                Console.WriteLine("Exception: {0}", err.ToString());
            }

            return returnCode;
        }

        #endregion

        #region FileDate

        /// <summary>
        /// Compares the last-write date of filePath with one date (GT, LT, EQ) or two dates (BT).
        /// Each date is written as year-month-day, and each has a matching whole-hour offset in
        /// timeZone that is added to the file's UTC write time.
        /// </summary>
        public static bool evalFileDate(string filePath, string operatorDT, string[] date, Int32[] timeZone)
        {
            bool result = false;

            if (filePath == null || filePath == "") return false;
            if (date == null) return false;
            if (operatorDT == null || operatorDT == "") return false;

            // The operator is matched case-insensitively. GT, LT and EQ need exactly one date and
            // one offset, BT needs exactly two of each, and any other operator or count returns
            // false.
            if (StringUtilities.Compare(operatorDT, "GT", true) || StringUtilities.Compare(operatorDT, "LT", true) || StringUtilities.Compare(operatorDT, "EQ", true))
            {
                if (date.Length != 1 || timeZone.Length != 1)
                    return false;
            }
            else if (StringUtilities.Compare(operatorDT, "BT", true))
            {
                if (date.Length != 2 || timeZone.Length != 2)
                    return false;
            }
            else
                return false;

            try
            {
                FileInfo fileInfo = new FileInfo(PathExpander.getExpandedPath(filePath));
                // A missing file fails the condition without logging.
                if (!fileInfo.Exists) return false;

                if (!StringUtilities.Compare(operatorDT, "BT", true))
                {
                    // A date string with fewer than three dash-separated parts leaves result false
                    // and skips the comparison log entirely.
                    String[] temp = date[0].Split('-');
                    int year = 0, month = 0, day = 0;
                    if (temp.Length > 2)
                    {
                        year = Convert.ToInt32(temp[0]);
                        month = Convert.ToInt32(temp[1]);
                        day = Convert.ToInt32(temp[2]);
                        DateTime compareDate = new DateTime(year, month, day);
                        // The offset moves the UTC write time into the target zone. For example, a
                        // write at 22:00 UTC with offset 9 becomes 07:00 on the next day.
                        TimeSpan ts = new TimeSpan(timeZone[0], 0, 0);
                        DateTime fileDate = fileInfo.LastWriteTimeUtc.Add(ts);

                        switch (operatorDT.ToUpper())
                        {
                            case "EQ":
                                // EQ compares only the calendar day, via the short date strings of
                                // both values, so the time of day is ignored.
                                if (fileDate.ToShortDateString().Equals(compareDate.ToShortDateString()))
                                    result = true;
                                break;
                            case "GT":
                                // compareDate is midnight while fileDate keeps its time of day. A
                                // file written at 07:00 on the compare date is therefore GT and
                                // also EQ, while one written on the previous day is LT.
                                if (DateTime.Compare(fileDate, compareDate) > 0)
                                    result = true;
                                break;
                            case "LT":
                                if (DateTime.Compare(fileDate, compareDate) < 0)
                                    result = true;
                                break;
                        }
                        // The logged file date uses the local LastWriteTime, not the offset value
                        // that was compared.
                        logger.Logger.Log(Level.INFO,
                           "\nFile Date:     " + fileInfo.LastWriteTime.Year + "-" + fileInfo.LastWriteTime.Month + "-" + fileInfo.LastWriteTime.Day +
                           "\nCompare Date:  " + compareDate.Year + "-" + compareDate.Month + "-" + compareDate.Day +
                           "\nOperator: " + operatorDT + "\nResult: " + result);
                    }
                }
                else
                {
                    String[] fromTemp = date[0].Split('-');
                    String[] toTemp = date[1].Split('-');

                    int fromYear = 0, fromMonth = 0, fromDay = 0;
                    int toYear = 0, toMonth = 0, toDay = 0;

                    if (fromTemp.Length > 2 && toTemp.Length > 2)
                    {
                        fromYear = Convert.ToInt32(fromTemp[0]);
                        fromMonth = Convert.ToInt32(fromTemp[1]);
                        fromDay = Convert.ToInt32(fromTemp[2]);                        

                        toYear = Convert.ToInt32(toTemp[0]);
                        toMonth = Convert.ToInt32(toTemp[1]);
                        toDay = Convert.ToInt32(toTemp[2]);

                        DateTime fromDate = new DateTime(fromYear, fromMonth, fromDay);
                        DateTime toDate = new DateTime(toYear, toMonth, toDay);
                        TimeSpan fromDateTimeSpan = new TimeSpan(timeZone[0], 0, 0);
                        TimeSpan toDateTimeSpan = new TimeSpan(timeZone[1], 0, 0);
                        DateTime fileDateFrom = fileInfo.LastWriteTimeUtc.Add(fromDateTimeSpan);
                        DateTime fileDateTo = fileInfo.LastWriteTimeUtc.Add(toDateTimeSpan);

                        // Both bounds are exclusive and each uses its own offset. With from
                        // 2020-05-01 and to 2020-05-10, a file at 2020-05-10 08:00 after offset is
                        // not before midnight of the 10th, so the result is false.
                        if (DateTime.Compare(fileDateFrom, fromDate) > 0 && DateTime.Compare(fileDateTo, toDate) < 0)
                            result = true;

                        logger.Logger.Log(Level.INFO,
                            "\nFile Date:     " + fileInfo.LastWriteTime.Year + "-" + fileInfo.LastWriteTime.Month + "-" + fileInfo.LastWriteTime.Day +
                            "\nOperator: " + operatorDT + 
                            "\nFrom:  " + fromDate.Year + "-" + fromDate.Month + "-" + fromDate.Day +
                            "\nTo:  " + toDate.Year + "-" + toDate.Month + "-" + toDate.Day +
                            "\nResult: " + result);
                    }
                }
            }
            catch (Exception err)
            {
                // Bad numbers or an impossible date such as month 13 throw here, so result stays
                // false.
                logger.Logger.Log(Level.ERROR, "Problem executing external detection file: _FileDate", err);
            }
            return result;
        }

        #endregion

        #region FileVersion

        /// <summary>
        /// Passes the file's numeric version, formatted as "major.minor.build.private", to
        /// LevelVersionParser.parseVersion together with the requested version, and returns its
        /// verdict. A missing file gives false.
        /// </summary>
        public static bool evalFileVersionByVersion(string file,  string version)
        {
            if (file == null) return false;
            if (file.Equals("")) return false;
            
            file = PathExpander.getExpandedPath(file);
            

            // Step1: get file version info
            FileInfo fileInfo = new FileInfo(file);
            bool result = false;
            if (fileInfo.Exists)
            {
                FileVersionInfo MyFileVersionInfo = FileVersionInfo.GetVersionInfo(file);
                string fileVersion = MyFileVersionInfo.FileMajorPart.ToString() + "." + MyFileVersionInfo.FileMinorPart.ToString() + "." + MyFileVersionInfo.FileBuildPart.ToString() + "." + MyFileVersionInfo.FilePrivatePart.ToString();
                logger.Info("FileVersion: " + fileVersion);

                result = LevelVersionParser.parseVersion(version, fileVersion);
                logger.Logger.Log(Level.INFO, "File Version: " + fileVersion + ", Validate Version: " + version + "Result: " + result);
            }else 
            {
                result = false;
                logger.Logger.Log(Level.INFO, "evalFileVersionByVersion is false because the file doesn't exist!!!");
            }
            return result;
        }

        /// <summary>
        /// Same as evalFileVersionByVersion except that the comparison goes through
        /// LevelVersionParser.parseLevel.
        /// </summary>
        public static bool evalFileVersionByLevel(string file, string version)
        {
            if (file == null) return false;
            if (file.Equals("")) return false;

            file = PathExpander.getExpandedPath(file);
            

            // Step1: get file version info
            FileInfo fileInfo = new FileInfo(file);
            bool result = false;
            if (fileInfo.Exists)
            {
                FileVersionInfo MyFileVersionInfo = FileVersionInfo.GetVersionInfo(file);
                string fileVersion = MyFileVersionInfo.FileMajorPart.ToString() + "." + MyFileVersionInfo.FileMinorPart.ToString() + "." + MyFileVersionInfo.FileBuildPart.ToString() + "." + MyFileVersionInfo.FilePrivatePart.ToString();
                logger.Info("FileVersion: " + fileVersion);

                result = LevelVersionParser.parseLevel(version, fileVersion);
                logger.Logger.Log(Level.INFO, "File Version: " + fileVersion + ", Validate Version: " + version + ", Result: " + result);
            }else
            {
                result = false;
                logger.Logger.Log(Level.INFO, "evalFileVersionByLevel is false because the file doesn't exist!!!");
            }
            return result;
        }

        #endregion


        #region FileExists
        /// <summary>
        /// Returns true as soon as any one listed file exists. Entries that are null or empty are
        /// skipped, and an empty array gives false.
        /// </summary>
        public static bool evalFileExists(string[] files)
        {
            // Nulls are replaced with "" and the other entries are path-expanded in place, so the
            // caller's array is modified.
            for (int i = 0; i < files.Length; i++)
                if (files[i] == null) 
                    files[i] = "";
                else 
                    files[i] = PathExpander.getExpandedPath(files[i]);

            bool result = false;

            int existCount = 0;
            for (int i = 0; i < files.Length; i++)
            {
                if (!files[i].Equals(""))
                {
                    // Step1: Get file info
                    FileInfo fileInfo = new FileInfo(files[i]);
                    if (fileInfo.Exists)
                    {
                        existCount++;
                        result = true;
                        logger.Logger.Log(Level.INFO, "File Exist?: " + files[i] + ", Result: " + true);
                        // Setting i past the end stops the loop after the first existing file, so
                        // later entries are neither checked nor logged.
                        i = files.Length;
                    }
                    else
                        logger.Logger.Log(Level.INFO, "File Exist?: " + files[i] + ", Result: " + false);
                }
            }

            return result;
        }


        /// <summary>
        /// Formats the array for logs as a brace-wrapped list with each element quoted and followed
        /// by ", " and a newline. A null array becomes the text "null".
        /// </summary>
        private static string arrayTostring(object[] array)
        {
            if (array == null)
                return "null";

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("{");
            for (int i = 0 ; i < array.Length ; i ++)
                sb.Append("\"" + array[i] + "\", \n");
            sb.Append("}");

            return sb.ToString() + "";
        }
        
        #endregion

        #region coreqByVersion

        /// <summary>
        /// Looks through GUR2.CandidateUpdates for a package whose name equals coreqName ignoring
        /// case and whose version passes LevelVersionParser.parseVersion with coreqVersion. The
        /// first such package ends the search.
        /// </summary>
        public static bool evalCoreqByVersion(string coreqName, string coreqVersion)
        {
            if (coreqName == null) return false;
            if (coreqName.Equals("")) return false;

            bool result = false;
            string updates = "";
            // Without a candidate list there is nothing to match, so the condition is false and
            // nothing is logged.
            if (GUR2.CandidateUpdates == null)
                return  result;

            for (int i = 0; i < GUR2.CandidateUpdates.Length; i++)
            {
                bool nameResult = coreqName.ToLower().Equals(GUR2.CandidateUpdates[i].Package.Name.ToLower());
                // The version test runs for every candidate, but only a candidate that also has
                // the right name can make the result true.
                bool versionResult = LevelVersionParser.parseVersion(coreqVersion, GUR2.CandidateUpdates[i].Package.Version);

                if (nameResult && versionResult)
                {
                    result = true;
                    // Only the matched package's name is logged; updates stays empty when nothing
                    // matched.
                    updates = GUR2.CandidateUpdates[i].Package.Name + "\n";
                    break;
                }
            }
            logger.Logger.Log(Level.INFO, "Evaluating coreq (By version). coreqName: " + coreqName + " coreqVersion " + coreqVersion + " \nAvailable coreqs: " + updates + "\n\n Coreq evaluation result: " + result);
            return result;
        }

        /// <summary>
        /// Same search as evalCoreqByVersion, except each candidate's version is tested with
        /// LevelVersionParser.parseLevel against coreqLevel.
        /// </summary>
        public static bool evalCoreqByLevel(string coreqName, string coreqLevel)
        {
            if (coreqName == null) return false;
            if (coreqName.Equals("")) return false;

            bool result = false;
            string updates = "";
            if (GUR2.CandidateUpdates == null) return result;

            for (int i = 0; i < GUR2.CandidateUpdates.Length; i++)
            {
                bool nameResult = coreqName.ToLower().Equals(GUR2.CandidateUpdates[i].Package.Name.ToLower());
                bool versionResult = LevelVersionParser.parseLevel(coreqLevel, GUR2.CandidateUpdates[i].Package.Version);

                if (nameResult && versionResult)
                {
                    result = true;
                    updates = GUR2.CandidateUpdates[i].Package.Name + "\n";
                    break;
                }
            }
            logger.Logger.Log(Level.INFO, "Evaluating coreq (By level). coreqName: " + coreqName + " coreqVersion " + coreqLevel + " \nAvailable coreqs: " + updates + "\n\n Coreq evaluation result: " + result);
            return result;
        }
        #endregion

        #region FreeSpace
        /// <summary>
        /// Compares free space on one volume, in whole MB, with a threshold such as "500MB" or
        /// "20GB" using GT, LT or EQ. An unknown operator leaves the result false but still logs
        /// it.
        /// </summary>
        public static bool evalFreeSpace(string operatorFS, string freeSpace)
        {
            bool result = false;
            UInt64 freeSpaceInNum = 0;
            // The untrimmed input is kept so the log shows what the caller passed in.
            string freeSpaceInputBak = freeSpace;

            if (operatorFS == null || operatorFS == "") return false;
            if (freeSpace == null || freeSpace == "") return false;

            freeSpace = freeSpace.Trim();

            try
            {
                //Step1: Get free space of the partitions
                String freeSpaceOfPrimaryPartitions = "";
                bool PrimaryPartitionFound = false;

                // On Unix the root filesystem's free bytes are converted to MB by integer
                // division.
                if (System.Environment.OSVersion.Platform == PlatformID.Unix) // no WMI under Mono: the system drive
                    freeSpaceOfPrimaryPartitions = ((UInt64)new DriveInfo("/").TotalFreeSpace / 1024 / 1024).ToString();
                else
                foreach (ManagementObject DiskDrive in new ManagementObjectSearcher("select * from Win32_DiskDrive").Get())
                {
                    // Walks each physical disk, then its partitions, then the logical disks on
                    // each partition, through the WMI associator classes.
                    foreach (ManagementObject diskPartition in new ManagementObjectSearcher(
                        "ASSOCIATORS OF {Win32_DiskDrive.DeviceID='" +
                        (string)DiskDrive["DeviceID"] +
                        "'} WHERE AssocClass = Win32_DiskDriveToDiskPartition")
                        .Get())
                    {
                        foreach (ManagementObject logicalDisk in new ManagementObjectSearcher(
                            "ASSOCIATORS OF {Win32_DiskPartition.DeviceID='" +
                            (string)diskPartition["DeviceID"] +
                            "'} WHERE AssocClass = Win32_LogicalDiskToPartition")
                            .Get())
                        {
                            // The first logical disk found on a partition flagged as primary is
                            // the one measured. Its free bytes divided twice by 1024 truncate to
                            // whole MB, so 21475000000 bytes becomes 20480.
                            if (true.Equals(diskPartition["PrimaryPartition"]))
                            {
                                freeSpaceOfPrimaryPartitions = (UInt64.Parse(logicalDisk["FreeSpace"].ToString()) / 1024 / 1024).ToString();
                                PrimaryPartitionFound = true;
                                break;
                            }
                        }
                        // The found flag is checked after each inner loop so that all three loops
                        // stop at the first primary partition.
                        if (PrimaryPartitionFound)
                        {
                            break;
                        }
                    }
                    if (PrimaryPartitionFound)
                    {
                        break;
                    }
                }

                // No primary partition with a logical disk means no measurement, so the condition
                // fails.
                if (freeSpaceOfPrimaryPartitions == "") return false;

                // Step2: Parameter preparation
                if (freeSpace.ToUpper().EndsWith("MB"))
                {
                    // The unit suffix is matched case-insensitively and removed; the rest must
                    // parse as an unsigned integer. A decimal such as "1.5GB" throws and is caught
                    // below.
                    freeSpace = freeSpace.Substring(0, freeSpace.Length - 2);
                    freeSpaceInNum = UInt64.Parse(freeSpace);
                }
                else if (freeSpace.ToUpper().EndsWith("GB"))
                {
                    freeSpace = freeSpace.Substring(0, freeSpace.Length - 2);
                    // Gigabytes are converted to MB so both sides use the same unit. "20GB"
                    // becomes 20480, which EQ-matches the example above.
                    freeSpaceInNum = UInt64.Parse(freeSpace) * 1024;
                }
                else
                    return false;

                //Step3: Evaluation
                switch (operatorFS.ToUpper())
                {
                    case "GT":
                        if (UInt64.Parse(freeSpaceOfPrimaryPartitions) > freeSpaceInNum) result = true;
                        break;
                    case "LT":
                        if (UInt64.Parse(freeSpaceOfPrimaryPartitions) < freeSpaceInNum) result = true;
                        break;
                    case "EQ":
                        if (UInt64.Parse(freeSpaceOfPrimaryPartitions) == freeSpaceInNum) result = true;
                        break;
                }

                logger.Logger.Log(Level.INFO,
                    "\nActual Free Space: " + freeSpaceOfPrimaryPartitions + "MB" +
                    "\nFree Space Input:  " + freeSpaceInputBak +
                    "\nOperator: " + operatorFS +
                    "\nResult: " + result);
                    
            }
            catch (Exception err)
            {
                // A WMI failure or a number that cannot be parsed ends up here, and the result
                // stays false.
                logger.Logger.Log(Level.ERROR, "Problem executing external detection file: _FreeSpace", err);
            }
            return result;
        }
        #endregion

        #region MemDetect
        /// <summary>
        /// Compares total installed memory, in MB, with a threshold such as "8GB" or "4096MB" using
        /// GT, LT or EQ, with the same suffix and operator rules as evalFreeSpace.
        /// </summary>
        public static bool evalMemDetect(string operatorMD, string memorySize)
        {
            bool result = false;
            UInt64 memorySizeInput = 0;
            string tempMemorySize = memorySize;
            UInt64 actualMemorySizeSum = 0;

            if (operatorMD == null || operatorMD == "") return false;
            if (memorySize == null || memorySize == "") return false;

            memorySize = memorySize.Trim();

            try
            {
                // Step1: Sum up the total memory size
                if (System.Environment.OSVersion.Platform == PlatformID.Unix) // no WMI under Mono: the kernel's memory total
                    actualMemorySizeSum = HostMemorySize();
                else
                {
                // Each memory module's Capacity in bytes is converted to MB before adding. Two 8
                // GB modules give 8192 + 8192 = 16384, which is EQ to "16GB".
                ManagementObjectSearcher MyMOS = new ManagementObjectSearcher("Select * from Win32_PhysicalMemory");
                ManagementObjectCollection MyMOC = MyMOS.Get();
                foreach (ManagementObject MyMO in MyMOC)
                    if (MyMO["Capacity"] != null)
                        actualMemorySizeSum += UInt64.Parse(MyMO["Capacity"].ToString()) / 1024 / 1024;
                }

                // Some library cannot retrieve physical memory
                if (actualMemorySizeSum == 0) return false;

                // Step2: Parameter preparation
                if (memorySize.ToUpper().EndsWith("MB"))
                {
                    // The "MB" or "GB" suffix is stripped case-insensitively; "GB" values are
                    // multiplied by 1024 so they can be compared in MB.
                    memorySize = memorySize.Substring(0, memorySize.Length - 2);
                    memorySizeInput = UInt64.Parse(memorySize);
                }
                else if (memorySize.ToUpper().EndsWith("GB"))
                {
                    memorySize = memorySize.Substring(0, memorySize.Length - 2);
                    memorySizeInput = UInt64.Parse(memorySize) * 1024;
                }
                else 
                    return false;

                // Step3: Evauation
                switch (operatorMD.ToUpper())
                {
                    case "GT":
                        if (actualMemorySizeSum > memorySizeInput) result = true;
                        break;
                    case "LT":
                        if (actualMemorySizeSum < memorySizeInput) result = true;
                        break;
                    case "EQ":
                        if (actualMemorySizeSum == memorySizeInput) result = true;
                        break;
                }

                logger.Logger.Log(Level.INFO,
                    "\nActual Memory Size: " + actualMemorySizeSum.ToString() + "MB" + 
                    "\nMemory Size Input:  " + tempMemorySize +
                    "\nOperator: " + operatorMD +
                    "\nResult: " + result);
            }
            catch (Exception err)
            {
                // A WMI error or a number that cannot be parsed leaves result false.
                logger.Logger.Log(Level.ERROR, "Problem executing external detection file: _MemDetect", err);
            }
            return result;
        }

        /// <summary>
        /// Memory of this machine in MB, read from /proc/meminfo (MemTotal, in kB)
        /// </summary>
        private static UInt64 HostMemorySize()
        {
            // Reads the MemTotal line, which is given in kB. "MemTotal:   16318460 kB" yields
            // 16318460 / 1024 = 15935 MB. Without that line it returns 0, which makes
            // evalMemDetect return false.
            foreach (string line in File.ReadAllLines("/proc/meminfo"))
                if (line.StartsWith("MemTotal:"))
                    return UInt64.Parse(line.Substring(9).Trim().Split(' ')[0]) / 1024;
            return 0;
        }
        #endregion

        #region Call external library

        /// <summary>
        /// Ioctl of Connectivity
        /// </summary>
        public static bool evalIoctl(DeviceElement[] deviceElements)
        {
            // Passes each element's Type, Index and Parameter as three space-separated arguments
            // to tpisysidsu.exe. Bit i of a positive exit code means element i was found, and any
            // positive code is true.
            bool result = false;

            if (deviceElements == null || deviceElements.Length == 0)
                return result;

            string args = "";
            foreach (DeviceElement deviceElement in deviceElements)
            {
                args = args + deviceElement.Type.ToString() + " ";
                args = args + deviceElement.Index.ToString() + " ";
                args = args + deviceElement.Parameter + " ";
            }
            // Int32.MinValue is treated as a code that cannot be used, so the call's result is
            // checked against it before any bits are read.
            int Ret = Int32.MinValue;
            Ret = WindowsServiceInstaller.ExecuteHideCommand(Rendavan.Environment.EnvironmentManager.InstallDirectory, "tpisysidsu.exe", args);

            if (Ret == Int32.MinValue)
            {
                logger.Logger.Log(Level.INFO, "Return code of tpisysidsu.exe is invalid.");
                result = false;
            }
            else if (Ret > 0)
            {
                result = true;
                try
                {
                    // Bits are read from the lowest upward. An exit code of 5 is "101" in binary,
                    // so elements 0 and 2 are logged as found.
                    string binaryRet = Convert.ToString(Ret, 2);
                    int binaryRetLen = binaryRet.Length;
                    for (int i = 0; i < binaryRetLen; i++)
                        if (binaryRet[binaryRetLen - i - 1] == '1')
                            logger.Logger.Log(Level.INFO, string.Format("tpisysidsu.exe runs normally, the device {0} found.", deviceElements[i].Type.ToString()));
                }
                catch (Exception e)
                {
                    // A set bit beyond the last element throws on the array index. It is logged
                    // here, but the result stays true.
                    logger.Logger.Log(Level.ERROR, "tpisysidsu.exe runs normally, but failed to determine which device(s) were found.", e);
                }
            }
            else if (Ret == 0)
            {
                logger.Logger.Log(Level.INFO, "tpisysidsu.exe runs normally, the device(s) not found.");
                result = false;
            }
            else
            {
                logger.Logger.Log(Level.INFO, "tpisysidsu.exe occur an inner error.");
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Runs EnumCD.exe and returns true if its exit code has a bit for a requested drive type,
        /// or, when device names were given, any of bits 16 to 30. It returns false only when both
        /// arrays are null or empty.
        /// </summary>
        public static bool evalOpticalDrive(string[] type, string[] deviceName)
        {
            if (type == null || type.Length == 0)
                if (deviceName == null || deviceName.Length == 0)
                    return false;

            // option starts as null. Concatenating strings onto null still works, so it collects
            // each non-empty name with its quotes removed, each followed by a comma.
            String option = null;
            if (deviceName != null && deviceName.Length > 0)
            {
                foreach(String str in deviceName)
                    if (str != null && str.Length > 0)
                    {
                        option += str.Replace("\"", "");
                        option += ",";
                    }
            }

            int Ret = Int32.MinValue;
            if (option != null && option.Length > 0)
            {
                // The trailing comma is dropped and the list is quoted, so names "A" and "B"
                // become the argument -n "A,B".
                option = option.Remove(option.Length - 1, 1);
                option = "\"" + option + "\"";
                Ret = WindowsServiceInstaller.ExecuteHideCommand(Rendavan.Environment.EnvironmentManager.InstallDirectory, "EnumCD.exe", "-n " + option);
            }
            else
                Ret = WindowsServiceInstaller.ExecuteHideCommand(Rendavan.Environment.EnvironmentManager.InstallDirectory, "EnumCD.exe", null);           

            // Int32.MinValue is treated as a failed run; no type or name bits are checked.
            if (Int32.MinValue == Ret)
            {
                logger.Logger.Log(Level.INFO, "Return code of EnumCD is invalid.");
                return false;
            }
            else
            {
                int TypeCode = 0;
                if (type != null && type.Length > 0)
                {
                    int compareCode = 0;
                    // Each recognized type name adds its bit, and unrecognized names add nothing.
                    // For example, ["DVD-R", "BD-ROM"] gives 16 | 64 = 80, and an exit code of 16
                    // then yields TypeCode 16.
                    foreach (string str in type)
                        if (StringUtilities.Compare(str, CD_ROM, true))
                            compareCode |= CD_ROM_BITMASK;
                        else if (StringUtilities.Compare(str, CD_R, true))
                            compareCode |= CD_R_BITMASK;
                        else if (StringUtilities.Compare(str, CD_RW, true))
                            compareCode |= CD_RW_BITMASK;
                        else if (StringUtilities.Compare(str, DVD_ROM, true))
                            compareCode |= DVD_ROM_BITMASK;
                        else if (StringUtilities.Compare(str, DVD_R, true))
                            compareCode |= DVD_R_BITMASK;
                        else if (StringUtilities.Compare(str, DVD_RAM, true))
                            compareCode |= DVD_RAM_BITMASK;
                        else if (StringUtilities.Compare(str, BD_ROM, true))
                            compareCode |= BD_ROM_BITMASK;
                        else if (StringUtilities.Compare(str, BD_RW, true))
                            compareCode |= BD_RW_BITMASK;
                        else if (StringUtilities.Compare(str, HD_DVD, true))
                            compareCode |= HD_DVD_BITMASK;

                    TypeCode = Ret & compareCode;
                }

                int NameCode = 0;
                if (option != null && option.Length > 0)
                    NameCode = Ret & 0x7FFF0000;

                // The condition holds if the type bits or the name bits match.
                if (TypeCode == 0 && NameCode == 0)
                {
                    logger.Logger.Log(Level.INFO, "Return code of EnumCD is false.");
                    return false;
                }

                logger.Logger.Log(Level.INFO, "Return code of EnumCD is true.");
                return true;
                
            }
            
        }

        #endregion
    }
}
