using System;
using System.Text;
using System.Globalization;
using System.Runtime.InteropServices;
using Rendavan.Environment;
using Rendavan.Egather;
using Rendavan.Util.Log;
using Telrevex.Util.Log;
using Telrevex.XmlPackageProcessor;
using Telrevex.Mapping;
using Event = Rendavan.Sdk.Event;
using Telrevex.Util;


namespace Rendavan.Engine.Process
{
    /// <summary>
    /// <p>
    /// This process gather minimal information from the system and sets the values
    /// in the Environment Manager to be used within Quest
    /// </p>
    /// <p>
    /// This process will return milestones while doing the work, 
    /// those milestones are: 
    ///        o) Verify the OS and MTM parameters correctness and get them from eGather
    ///        o) Use the MappingInterfaceManager to store the OS and MTM
    ///        o) Calculate the data to be passed to Quest
    ///        o) Store the data in the EnvironmentManager
    /// </p>
    /// </summary>
    public class ActiveUpdateHelloProcess : AbstractProcess
    {
        private const string PROCESS_NAME = "ActiveUpdateHelloProcess";
        private const string GROUP_PROCESS_NAME = "ActiveUpdateHelloGroup";
        private const string INTERNATIONAL_KEY = @"Control Panel\International";
        private const string SLANGUAGE_VALUE = @"sLanguage";

        /// <summary>
        /// Start sets milestones to 1, 2, 3, 4, then 11, 12 and 13. Progress therefore reads 7, 15,
        /// 23, 30, 84, 92 and 100.
        /// </summary>
        private const int TOTAL_MILESTONES = 13;
        private RendavanLogger logger = RendavanLogger.Instance; 

        /// <summary>
        /// Compared after trimming and invariant upper-casing, so " invalid " also counts.
        /// </summary>
        private const string INVALID_MTM_TEXT = "INVALID";
        /// <summary>
        /// Setup properties file
        /// </summary>
        private static readonly string PROPERTIES_FILE = EnvironmentManager.InstallDirectory + "test.properties";
        /// <summary>
        /// Constant for identifying properties pair
        /// </summary>
        private static readonly char[] PROPERTIES_PAIR_DELIMITER = { '=' };
        /// <summary>
        /// Points to the EnvironmentManager class instance
        /// </summary>
        private static EnvironmentManager em = EnvironmentManager.Instance;
        /// <summary>
        /// Collapses the doubled backslash that appears when InstallDirectory ends with one. For
        /// example @"C:\A\" + @"\session" gives @"C:\A\\session", which becomes @"C:\A\session".
        /// </summary>
        private static readonly string MAPPING_INTERFACE_FILE =
                (EnvironmentManager.InstallDirectory + @"\session\system\SSClientCommon\MappingInterface.xml").Replace(@"\\", @"\");
        private bool cancel = false;
        private int milestones = 0;
        /// <summary>
        /// This method is a Constructor.
        /// </summary>
        public ActiveUpdateHelloProcess() { }
        #region IProcess Members

        /// <summary>
        /// This method is used to get the CommonProcessEvent
        /// </summary>
        public override Rendavan.Sdk.Event.IEvent progress
        {
            get
            {
                Event.CommonProcessEvent progress = new Event.CommonProcessEvent();
                progress.ProcessName = processName;
                progress.GroupProcessName = GroupProcessName;
                //when process succeded or fails
                if (milestones == TOTAL_MILESTONES)
                {
                    progress.Progress = 100;
                    return progress;
                }
                //Calculates the progress in the scale of 0-100 to be used in 
                //Process Managers setProgress()
                progress.Progress = (int)(((double)((double)milestones / (double)TOTAL_MILESTONES)) * 100);
                return progress;
            }
        }
        /// <summary>
        /// This method is a Prerequisites of the process type.
        /// </summary>
        public override void PreProcess() { }
        /// <summary>
        /// This method is called when all the work of the process is done
        /// </summary>
        public override void PostProcess() { }
        /// <summary>
        /// This method is use to start the process.
        /// </summary>
        public override void Start()
        {
            // A Cancel issued before Start makes it throw UserCancelException before any work is
            // done.
            IsProcessCancelled();
            logger.Logger.Log(Level.INFO, "ActiveUpdateHelloProcess Started");
            EgatherParser egatherParser = null;
            //Get the the Egather minimal parser
            try
            {
                milestones++;
                egatherParser = EgatherManager.EgatherMinimal;
                IsProcessCancelled();
            }
            catch (Exception e)
            {
                logger.Logger.Log(Level.ERROR, "Error getting the Egather parser", e);
                throw new EgatherException("Error getting the Egather parser", e);
            }
            string osQuest = null;
            string langQuest = null;
            string osLps = null;
            string lpsLang = null;
            string nativeLCID = null;
            string mtm = null;
            //Uses the MappingParser to get the OS and Language to be used within Quest
            try
            {
                IsProcessCancelled();
                MappingParser mapping = null;
                OSeGatherer osEgatherer;
                try
                {
                    mapping = new MappingParser(MAPPING_INTERFACE_FILE);
                    milestones++;
                    osEgatherer = new OSeGatherer();
                }
                catch (Exception e)
                {
                    logger.Logger.Log(Level.ERROR, "A MappingInterface exception was generated", e);
                    throw new MappingInterfaceException("Error in the ActiveUpdateHelloProcess while using the MappingInteface", e);
                }
                try
                {
                    milestones++;
                    osEgatherer.OSTvtia = egatherParser.OS;
                    mtm = egatherParser.MTM;
                    logger.Logger.Log(Level.INFO, "MTM received from eGather: " + (null == mtm ? "NULL" : mtm));
                    // Null, blank or INVALID become an empty string; anything else is trimmed and
                    // upper-cased.
                    if (null == mtm || mtm.Trim().Equals(String.Empty) || mtm.ToUpper(CultureInfo.InvariantCulture).Trim().Equals(INVALID_MTM_TEXT))
                        mtm = String.Empty;
                    else
                        mtm = mtm.ToUpper(CultureInfo.InvariantCulture).Trim();
                }
                catch (Exception e)
                {
                    logger.Logger.Log(Level.ERROR, "An error occurred while accessing the egather minimal parser", e);
                    throw new EgatherException("An error occurred while accessing the eGather minimal parser properties", e);
                }
                try
                {
                    milestones++;
                    // A missing OS or language mapping throws here and is reported as
                    // MappingInterfaceException.
                    osQuest = mapping.OSs[osEgatherer].OSQuest;
                    osLps = mapping.OSs[osEgatherer].OSPCDPackSpec;
                    langQuest = mapping.Languages[InternationalValue].Quest;
                    lpsLang = mapping.Languages[InternationalValue].LPS;
                    nativeLCID = NativeValue;
                }
                catch (Exception e)
                {
                    logger.Logger.Log(Level.ERROR, "An error occurred while using the MappingParser", e);
                    throw new MappingInterfaceException("Error getting MappingParser properties", e);
                }
            }
            catch (Exception e)
            {
                // Every exception from the block above, including a UserCancelException from its
                // first check, leaves as HelloProcessException.
                logger.Logger.Log(Level.ERROR, "A value could not be mapped when using the MappingParser or eGather execution failed", e);
                throw new HelloProcessException("A fatal error occurred while in the ActiveUpdateHelloProcess", e);
            }
            // Skips ahead so progress reads 84 once the mapping is done.
            milestones = 11;
            IsProcessCancelled();
            this.logger.Logger.Log(Level.INFO, "Data to be set in the Environment Manager to use with Quest: " + System.Environment.NewLine +
                    "QOS (Quest OS): " + osQuest + System.Environment.NewLine + "QOSLang (Quest language): " + langQuest + System.Environment.NewLine + "MTM: " + mtm);
            // Initializes the EnvironmentManager with the data received from the MappingParser and the Egather
            try
            {
                milestones++;
                // Set the Operating System and Language to be used within Quest 
                em.QOS = osQuest;
                em.QOSLang = langQuest;

                // Set MTM for use in Quest
                em.MTM = mtm;
                em.NLSOS = osLps;
                em.NLSOSLang = lpsLang;
                em.NLSOSNLang = nativeLCID;
                IsProcessCancelled();
            }
            catch (Exception e)
            {
                // A cancellation is rethrown unwrapped so callers can tell it apart from a
                // failure.
                if (e is UserCancelException) throw e;
                logger.Logger.Log(Level.ERROR, "Can't set Quest values in the Environment Manager", e);
                throw new HelloProcessException("An error occurred while setting the Quest values in the Environment Manager", e);
            }
            milestones = TOTAL_MILESTONES;
            IsProcessCancelled();
        }

        /// <summary>
        /// This method is used to cancel the Process.
        /// </summary>
        public override void Cancel()
        {
            // Only sets the flag; Start stops at its next IsProcessCancelled call.
            cancel = true;
        }
        /// <summary>
        /// Checks if the user has cancelled this process.
        /// </summary>
        /// <exception cref="UserCancelException">When the process needs to be cancelled.</exception>
        private void IsProcessCancelled()
        {
            if (cancel)
            {
                logger.Logger.Log(Level.DEBUG, "The user cancelled the Hello Process. " + milestones);
                throw new UserCancelException();
            }
        }

        /// <summary>
        /// This method is used to get processName.
        /// </summary>
        public override string processName
        {
            get { return PROCESS_NAME; }
        }

        /// <summary>
        /// This method is used to get GroupProcessName
        /// </summary>
        public override string GroupProcessName
        {
            get { return GROUP_PROCESS_NAME; }
        }

        /// <summary>
        /// This method is used to get InternationalValue
        /// </summary>
        private static string InternationalValue
        {
            get
            {
                // The result is used as the key into the Languages mapping.
                return RegistryUtilities.ReadSZ(RegistryUtilities.REGUTIL_KEYS.HKEY_CURRENT_USER,
                     INTERNATIONAL_KEY, SLANGUAGE_VALUE);
            }
        }

        /// <summary>
        /// Native Language level from OS
        /// </summary>
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int GetSystemDefaultUILanguage();

        /// <summary>
        /// Get Native langauge level from OS, it's used on Vista and Win7.
        /// </summary>
        [DllImport("Kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool GetSystemPreferredUILanguages(uint dwFlags, ref ulong pulNumLanguages,
            StringBuilder pwszLanguagesBuffer, ref ulong pcchLanguagesBuffer);


        /// <summary>
        /// Returns the NativeLanguage name for the LCID. If no constant matches, the value prints
        /// as a number. When the call fails, 0 is used.
        /// </summary>
        private static string GetNativeLCID()
        {
            int language = 0;

            uint MUI_LANGUAGE_ID = 0x4;
            uint MUI_USER_PREFERRED_UI_LANGUAGES = 0x10;
            uint MUI_MERGE_SYSTEM_FALLBACK = 0x20;

            StringBuilder pwszLanguagesBuffer = new StringBuilder(1024);
            ulong pulNumLanguages = 0;
            // The character capacity passed to the API must match the StringBuilder capacity.
            ulong pcchLanguagesBuffer = 1024;

            string strLanguage = string.Empty;

            // Off Windows the P/Invoke calls are skipped, and the UI culture's LCID is used.
            if (System.Environment.OSVersion.Platform == PlatformID.Unix) //off Windows the UI culture gives it
                language = System.Globalization.CultureInfo.CurrentUICulture.LCID;
            else if (System.Environment.OSVersion.Version.Major < 6) //OS is kind of XP
            {
                // Only the low 16 bits are kept as the language ID.
                strLanguage = (GetSystemDefaultUILanguage() & 0xFFFF).ToString();
                language = Int32.Parse(strLanguage);
                RendavanLogger.Instance.Logger.Log(Level.INFO, "Get Native Language ID successfully, the LCID is:" + strLanguage);
            }
            else // OS is kind of Vista or Win7
            {
                try
                {
                    if (GetSystemPreferredUILanguages(MUI_LANGUAGE_ID | MUI_USER_PREFERRED_UI_LANGUAGES,
                        ref pulNumLanguages, pwszLanguagesBuffer, ref pcchLanguagesBuffer))
                    {
                        strLanguage = pwszLanguagesBuffer.ToString();
                        // MUI_LANGUAGE_ID makes the API return hex IDs, so the text is parsed in
                        // base 16. For example "0409" gives 1033.
                        language = System.Convert.ToInt32(strLanguage, 16);
                        RendavanLogger.Instance.Logger.Log(Level.INFO, "Get Native Language ID successfully, the LCID is:" + pwszLanguagesBuffer.ToString());
                    }
                    else
                    {
                        // On a false return, language stays 0.
                        RendavanLogger.Instance.Logger.Log(Level.WARN, "Get Native Language ID failed, the error code is:" + System.Runtime.InteropServices.Marshal.GetLastWin32Error());
                    }
                }
                catch (Exception ex)
                {
                    RendavanLogger.Instance.Logger.Log(Level.ERROR, "An exception is occurred when get native language ID, the exception message is: " + ex.Message, ex);
                    language = 0;
                }
            }

            return ((NativeLanguage)language).ToString();
        }


        private static string NativeValue
        {
            get { return GetNativeLCID(); }
        }


        /// <summary>
        /// Console entry point: prints both lookups, then runs the process once.
        /// </summary>
        private static void Main()
        {
            System.Console.WriteLine(InternationalValue);
            System.Console.WriteLine(NativeValue);
            ActiveUpdateHelloProcess process = new ActiveUpdateHelloProcess();
            process.PreProcess();
            process.Start();
            process.PostProcess();
        }

        #endregion
    }
}
