/*
 * Runs the Hello startup step. It first fetches a missing help file, then either applies overrides
 * from a local properties file and stops, or downloads a level-specific UDF XML. The UDF is parsed
 * for admin, file, property and restart instructions, the listed files are downloaded, and the
 * properties are written into the shared EnvironmentManager singleton through reflection. Unless a
 * restart or cancellation ends the run, it then reads OS and MTM data from eGather, maps OS and UI
 * language through the mapping interface XML, and stores the results on EnvironmentManager. A
 * milestone counter feeds the progress event, and a cancel flag checked at fixed points aborts the
 * run with UserCancelException.
 */
using System;
using Microsoft.Win32;
using Rendavan.Environment;
using Rendavan.Sdk.Event;
using Telrevex.Mapping;
using Rendavan.Util.Log;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using Rendavan.Egather;
using System.Globalization;
using Telrevex.Util;
using Telrevex.Util.Log;

namespace Rendavan.Engine.Process
{
	/// <summary>
	/// This class is to deal with process Start,Progress,Stop,Interact methods.
	/// </summary>
	public class HelloProcess: AbstractProcess
    {
		#region Constructor
        /// <summary>
        /// Does no setup; all state comes from field initializers and the static EnvironmentManager
        /// instance.
        /// </summary>
        public HelloProcess()
        {
        }

		#endregion	

		#region Main() test program

        /// <summary>
        /// Used on Windows before major version 6 to get the default UI language; GetNativeLCID
        /// keeps only its low 16 bits.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        public static extern int GetSystemDefaultUILanguage();

        /// <summary>
        /// Used on Windows 6 and later; the count and buffer-size arguments are passed by reference
        /// so the call can report back through them.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = true)]
        public static extern bool GetSystemPreferredUILanguages(uint dwFlags, ref ulong pulNumLanguages, System.Text.StringBuilder pwszLanguagesBuffer, ref ulong pcchLanguagesBuffer);

        /// <summary>
        /// Standalone run: prints the registry language value and the native language name, then
        /// drives one PreProcess, Start, PostProcess cycle; an exception from Start, including a
        /// restart request, is not caught here.
        /// </summary>
        static void Main()
        {
            Console.WriteLine(InternationalValue);
            Console.WriteLine(NativeValue);

            Rendavan.Engine.Process.HelloProcess hp = new HelloProcess();
            hp.PreProcess();
            hp.Start();
            hp.PostProcess();
        }
		#endregion
		#region Constants
		/// <summary>
		/// Returned by processName and so stamped on every progress event.
		/// </summary>
		private const string PROCESS_NAME = "HelloProcess";
		private const string GROUP_PROCESS_NAME = "HelloGroup";

        /// <summary>
        /// These XPath expressions are absolute, so they match only when LevelDescriptor is the
        /// root element; each may match several nodes, and ParseUDF handles every match.
        /// </summary>
        private const string UDF_DESCRIPTION_PATH = "/LevelDescriptor/Description";
        private const string UDF_CURRENT_VERSION_PATH = "/LevelDescriptor/CurrentVersion";
        private const string UDF_NEW_VERSION_PATH = "/LevelDescriptor/NewVersion";
        private const string UDF_FILE_PATH = "/LevelDescriptor/File";
        private const string UDF_PROPERTY_PATH = "/LevelDescriptor/Properties/Property";
        private const string UDF_RESTART_PATH = "/LevelDescriptor/Restart";
        private const string UDF_EXECUTE_AS_ADMIN = "/LevelDescriptor/ExecuteAsAdministrator";
        /// <summary>
        /// Compared case-sensitively, so "Yes" or "yes" in the UDF sets neither the admin flag nor
        /// the restart flag.
        /// </summary>
        private const string YES = "YES";

        /// <summary>
        /// Shared singleton; the static initializers below read it, and C# runs static initializers
        /// in declaration order, so it is ready before them.
        /// </summary>
        private static EnvironmentManager em = EnvironmentManager.Instance;
        /// <summary>
        /// If this file exists and loads fully, Start takes the properties-only path described at
        /// CheckForPropertiesFile.
        /// </summary>
        private static readonly string PROPERTIES_FILE = EnvironmentManager.InstallDirectory + "test.properties";
        private static readonly char[] PROPERTIES_PAIR_DELIMITER = new char[] { '=' };

        /// <summary>
        /// The Replace collapses a doubled backslash: an install directory "C:\App\" joined with
        /// "\session..." gives "C:\App\\session...", which becomes "C:\App\session...".
        /// </summary>
        private static readonly string MAPPING_INTERFACE_FILE = (EnvironmentManager.InstallDirectory +
        "\\session\\system\\SSClientCommon\\MappingInterface.xml").Replace("\\\\", "\\");

        /// <summary>
        /// Built once at type initialization, so a later change of ActiveLanguage or HelpFileName
        /// does not change which file DownloadHelpFile checks or fetches.
        /// </summary>
        private static readonly string HELP_FILE = EnvironmentManager.InstallDirectory +
        "resources\\translated\\" + em.ActiveLanguage + "\\help\\" + em.HelpFileName;
        /// <summary>
        /// The same relative path written with forward slashes and appended to the HTTPS server
        /// name.
        /// </summary>
        private static readonly string HELP_FILE_URL = em.HTTPSHelloServerName +
        "resources/translated/" + em.ActiveLanguage + "/help/" + em.HelpFileName;
        private const string INTERNATIONAL_KEY = @"Control Panel\International";
        private const string SLANGUAGE_VALUE = "sLanguage";

        /// <summary>
        /// Number of progress steps; progress divides milestones by this, so Start's fixed
        /// assignments of 7, 11 and 13 must stay consistent with it.
        /// </summary>
        private const int TOTAL_MILESTONES = 13;
        private const string HELLOCLIENTLEVEL = "HelloClientLevel";
        /// <summary>
        /// Sent as the user agent on the help-file download only; the UDF and the listed files go
        /// through GeneralDownloader, which this code does not configure.
        /// </summary>
        private const string HTTP_HELLO_IDENTIFIER = "RENDAVANWeb/1";
        /// <summary>
        /// Compared after upper-casing and trimming, so any casing of this text counts as having no
        /// MTM.
        /// </summary>
        private const string INVALID_MTM_TEXT = "INVALID";

        private const string UACProcessName = "UACExecuter";
        #endregion

		#region Private variables
        private RendavanLogger logger = RendavanLogger.Instance;
        /// <summary>
        /// Set by Cancel and read only by IsProcessCancelled.
        /// </summary>
        private bool cancel = false;
        /// <summary>
        /// Set by ParseUDF when an ExecuteAsAdministrator node holds YES; Start then requires
        /// administrator membership before downloading anything.
        /// </summary>
        private bool adminRigthsRequired = false;
        /// <summary>
        /// Ranges from 0 to TOTAL_MILESTONES. Start increments it step by step and resets it to
        /// fixed values at stage boundaries, so later progress readings do not depend on which UDF
        /// branch ran.
        /// </summary>
        private int milestones = 0;
        /// <summary>
        /// Set by ParseUDF from a Restart node holding YES; Start acts on it only after files are
        /// downloaded and properties updated.
        /// </summary>
        private bool restartRequired = false;
        /// <summary>
        /// Null until ParseUDF meets a File node; afterwards it holds FileToDownloadBean entries
        /// with absolute local paths for DownloadFiles.
        /// </summary>
        private IList fileList = null;
        /// <summary>
        /// Keys are EnvironmentManager property names; ParseUDF fills the table and
        /// UpdateProperties applies it. Hashtable.Add throws on a duplicate key.
        /// </summary>
        private Hashtable propertiesHashTable = null;
        /// <summary>
        /// Deleted by Start when any UDF-listed file fails to download.
        /// </summary>
        private readonly string NEWCLIENT_FOLDER = EnvironmentManager.InstallDirectory + "NEWCLIENT";
		#endregion
		
		#region Properties
		/// <summary>
		/// Builds a fresh event on each read from the current count; for example, 5 milestones give
		/// (5/13)*100 = 38.46, truncated to 38, and 7 give 53.
		/// </summary>
		public override IEvent progress 
		{
            get
            {
                CommonProcessEvent evt = new CommonProcessEvent();
                evt.ProcessName = processName;
                evt.GroupProcessName = GroupProcessName;

                // Reports exactly 100 once every step is done.
                if (milestones == TOTAL_MILESTONES)
                {
                    evt.Progress = 100;
                    return evt;
                }

                evt.Progress = (int)(((double)milestones / (double)TOTAL_MILESTONES) * 100);
                return evt;
            }
		}
		#endregion

		#region AbstractProcess methods

		/// <summary>
		/// Nothing to prepare; Start does all the work.
		/// </summary>
		public override void PreProcess()
        {

        }

		public override void PostProcess()
        {

        }

		/// <summary>
		/// Errors in the help download and the UDF stage are logged and the run goes on, while
		/// errors in the eGather and mapping stage are fatal and surface as EgatherException or
		/// HelloProcessException.
		/// </summary>
		public override void Start()
		{
			//This code should exist only in this process!
			IsProcessCancelled();
            // Runs before the properties check, so the help file is fetched on the properties-only
            // path as well.
            DownloadHelpFile();
            milestones++;
			//End of Code
            IsProcessCancelled();

            // A properties file that loads fully replaces the UDF, eGather and mapping stages. If
            // a line fails, the lines before it remain applied and the normal process still runs.
            if (CheckForPropertiesFile())
            {
                
                // Jumps progress to 100 because the remaining stages are skipped.
                milestones = TOTAL_MILESTONES;
                logger.Logger.Log(Level.INFORMATION, "We will return the control since a properties file was found and loaded properly.");
                return;
            }

            logger.Logger.Log(Level.INFORMATION, "The test.properties file was not found, the normal Hello process will continue.");
			
            IsProcessCancelled();
            logger.Logger.Log(Level.INFORMATION, "HelloProcess Started");
            // Dots and slashes become underscores so the level can name the UDF file; for example,
            // "2.1/a" gives "2_1_a" and the UDF path "SSClientCommon/2_1_a.xml".
            string clientLevel = em.HelloClientLevel.Replace(".", "_").Replace("/", "_");
            logger.Logger.Log(Level.INFORMATION, "Client level: " + clientLevel);
            milestones++;
            IsProcessCancelled();

            // Returns a bean with status FAILED instead of throwing. The exception is proxy errors
            // when the only local repository is SUPPORTCENTER, which propagate out of Start.
            Telrevex.FileDownloader.FileToDownloadBean udfFileBean = DownloadUDF(clientLevel);
            logger.Logger.Log(Level.INFORMATION, "UDF download status is -> " + udfFileBean.Status);

			milestones++;
			IsProcessCancelled();

            // Any other status skips the UDF stage; progress then jumps from 3 to 7 at the reset
            // further down.
            if (udfFileBean.Status ==
                Telrevex.FileDownloader.DownloadStatus.DOWNLOADED)
            {
                try
                {
					IsProcessCancelled();
                    // Must come before the admin check and the downloads, since it sets
                    // adminRigthsRequired, fileList, propertiesHashTable and restartRequired.
                    ParseUDF(udfFileBean.LocalPath); //we parse the downloaded UDF
                    milestones++;
					IsProcessCancelled();

                    if (adminRigthsRequired)
                    {
                        logger.Logger.Log(Level.WARNING, "The downloaded UDF requires the user to have administrative rights, validating...");
                        // This plain Exception lands in the general catch below, which logs it and
                        // lets the process continue without downloading files or setting
                        // properties.
                        if (!Telrevex.Util.EnvironmentUtilities.IsAdministrator)
                            throw new Exception("The downloaded UDF requires this user to be an Administrator, but the current user does not belong to this group, the UDF won't be applied");
                        logger.Logger.Log(Level.WARNING, "The user has administrative rights, the UDF process will continue");
                    }
                    else
                        logger.Logger.Log(Level.INFORMATION, "No administrative rights required to apply this UDF, the UDF process will continue");

                    // Properties, including a new HelloClientLevel, are applied only when every
                    // listed file downloaded or none were listed.
                    if (DownloadFiles())
                    {
                        //si todos los archivos se bajaron exitosamente
                        milestones++;

                        //añadimos las propiedades del UDF para ser actualizadas
                        IsProcessCancelled();
                        // Each property is set independently; one failure is logged and the others
                        // still apply.
                        UpdateProperties();
                        milestones++;

                        if (restartRequired)
                        {
                            //cerramos la aplicación
                            Telrevex.Singleton.ReleaseMutex();
                            throw new RestartNeededException();
                        }
                        else
                        {
                            //no hay necesidad de reiniciar la aplicacion
                            milestones++;
                        }
                    } //fin del if, si todos los archivos se bajaron exitosamente
                    else
                    {
                        //skipping 3 milestones
                        milestones += 3;
                        // Clears the NEWCLIENT folder after a failed download; the three skipped
                        // milestones bring the count from 4 to 7, matching the success path.
                        this.DeleteFolder(NEWCLIENT_FOLDER);
                    }
                }
                catch (XmlException vXmlEx)
                {
                    // Malformed UDF XML is logged, and the process continues with the eGather
                    // stage.
                    logger.Logger.Log(Level.ERROR,
                                      "Error reading " + udfFileBean.LocalPath + ", this XML file is not well-formed",
                                      vXmlEx);
                }
                catch (FileNotFoundException vFileEx)
                {
                    logger.Logger.Log(Level.ERROR,
                                      "Error reading " + udfFileBean.LocalPath + ", this XML file is not found",
                                      vFileEx);
                }
                catch (Exception vEx)
                {
                    // Restart and cancellation must escape Start; every other exception from the
                    // UDF stage is only logged.
                    if (vEx is RestartNeededException || vEx is UserCancelException)
                        throw vEx;
                    logger.Logger.Log(Level.ERROR, "An error ocurred while processing the UDF, the application will continue", vEx);
                }
            }//si se bajó el UDF (archivo master)
            else
            {
                logger.Logger.Log(Level.ERROR, "Could't connect to the HelloServer, no UDF file was downloaded");
            }
			
			// Resets to 7 whatever path the UDF stage took; for example, after a failed UDF
			// download the count goes straight from 3 to 7.
			milestones = 7;

			IsProcessCancelled();
            EgatherParser vEgatherParser = null;
            try
            {
				milestones++;
                // From here errors are fatal: unlike in the UDF stage, failing to get the eGather
                // parser ends Start with EgatherException.
                vEgatherParser = EgatherManager.EgatherMinimal;
				IsProcessCancelled();
            }
            catch (Exception ex)
            {
                logger.Logger.Log(Level.ERROR, "Error getting the Egather parser", ex);
                throw new EgatherException("Error getting the Egather parser", ex);
            }

            string QOS = null;
            string QOSLang = null;
            string NLSOS = null;
            string NLSOSLang = null;
            string NLSOSNLang = null;
            string MTM = null;
            try
            {
                IsProcessCancelled();
                MappingParser vMappingParser = null;
                try
                {
                    // Each inner catch wraps its failure in a specific exception, and the outer
                    // catch wraps that again, so callers see HelloProcessException with the
                    // specific exception as its inner exception.
                    vMappingParser = new MappingParser(MAPPING_INTERFACE_FILE);
					milestones++;
                }
                catch (Exception ex)
                {
                    logger.Logger.Log(Level.ERROR, "A MappingInterface exception was generated", ex);
                    throw (new MappingInterfaceException("Error in the HelloProcess while using the MappingInteface", ex));
                }
                OSeGatherer vOS = new OSeGatherer();
                try
                {
					milestones++;
                    // The eGather OS value is placed on an OSeGatherer so it can serve as the key
                    // into the mapping parser's OS table.
                    vOS.OSTvtia = vEgatherParser.OS;
                    MTM = vEgatherParser.MTM;

                    logger.Logger.Log(Level.INFORMATION, "MTM received from eGather: " + ((MTM == null) ? "NULL" : MTM));
                    // Null, blank or INVALID in any case becomes an empty string; otherwise the
                    // value is trimmed and upper-cased, so " ab12 " becomes "AB12".
                    if (MTM == null || MTM.Trim() == string.Empty || MTM.ToUpper(CultureInfo.InvariantCulture).Trim() == INVALID_MTM_TEXT)
                        MTM = string.Empty;
                    else
                        MTM = MTM.ToUpper(CultureInfo.InvariantCulture).Trim();
                }
                catch (Exception ex)
                {
                    logger.Logger.Log(Level.ERROR, "An error ocurred while accessing the egather minimal parser", ex);
                    throw new EgatherException("An error ocurred while accessing the eGather minimal parser properties", ex);
                }
                try
                {
					milestones++;
                    // Both OS values come from the same mapping entry; if either lookup throws,
                    // the failure is wrapped as MappingInterfaceException.
                    QOS = vMappingParser.OSs[vOS].OSQuest;
                    NLSOS = vMappingParser.OSs[vOS].OSPCDPackSpec;
                    
                    // The language lookup is keyed by the registry sLanguage value, which is read
                    // again on each access to InternationalValue.
                    QOSLang = vMappingParser.Languages[InternationalValue].Quest;
                    NLSOSLang = vMappingParser.Languages[InternationalValue].LPS;
                    // NativeValue is not looked up in the mapping; it is the native language name
                    // produced by GetNativeLCID.
                    NLSOSNLang = NativeValue;
                }
                catch (Exception ex)
                {
                    logger.Logger.Log(Level.ERROR, "An error ocurred while using the MappingParser", ex);
                    throw new MappingInterfaceException("Error getting MappingParser properties", ex);
                }
            }
            catch (Exception ex)
            {
                logger.Logger.Log(Level.ERROR, "A value could not be mapped when using the MappingParser or eGather execution failed", ex);
                throw new HelloProcessException("A fatal error ocurred while in the HelloProcess", ex);
            }

			// Fixes the count at 11 after the mapping stage; the EnvironmentManager assignments
			// below add the twelfth step.
			milestones = 11;
			IsProcessCancelled();
			
            logger.Logger.Log(Level.INFORMATION, "Data to be set in the Environment Manager to use with Quest: " +
                System.Environment.NewLine +
                "QOS (Quest OS): " + QOS + System.Environment.NewLine +
                "QOSLang (Quest language): " + QOSLang + System.Environment.NewLine +
                "MTM: " + MTM
            );
            try
            {
                milestones++;
                em.QOS = QOS;
                em.QOSLang = QOSLang;
                em.MTM = MTM;
                em.NLSOS = NLSOS;
                em.NLSOSLang = NLSOSLang;
                em.NLSOSNLang = NLSOSNLang;
				IsProcessCancelled();
            }
            catch (Exception ex)
            {
				// Cancellation is rethrown unchanged, so callers can tell it apart from a failure
				// to store the values.
				if (ex is UserCancelException)
					throw ex;
                logger.Logger.Log(Level.ERROR, "Can't set Quest values in the Environment Manager", ex);
                throw new HelloProcessException("An error ocurred while setting the Quest values in the Environment Manager", ex);
            }

            // Reaching this line means all stages ran, so progress reads 100.
            milestones = TOTAL_MILESTONES;
            IsProcessCancelled();
        } //void Start

		/// <summary>
		/// This process will be cancelled as soon as all the required application
		/// closing is finished.
		/// </summary>
		public override void Cancel()
		{
            // Only sets the flag; the run stops at the next IsProcessCancelled checkpoint, so a
            // download already under way completes first.
            cancel = true;
		}

        /// <summary>
        /// Checkpoint called between stages; once Cancel has run, it logs the milestone count
        /// reached and throws UserCancelException.
        /// </summary>
        private void IsProcessCancelled()
        {
            if (cancel == true)
            {
                logger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "The user cancelled the Hello Process. " + milestones);
                throw new UserCancelException();
            }
        }

        #region Helper methods

        /// <summary>
        /// Process name.
        /// </summary>
        public override string processName
        {
            get
            {
                return PROCESS_NAME;
            }
        }

        /// <summary>
        ///  Process name.
        /// </summary>
        public override string GroupProcessName
        {
            get
            {
                return GROUP_PROCESS_NAME;
            }
        }

        /// <summary>
        /// Fetches the help file only when it is missing locally. Any error is logged and never
        /// stops Start, and the resulting status is logged but not acted on.
        /// </summary>
        private void DownloadHelpFile()
        {
			try
			{
				if (!File.Exists(HELP_FILE))
				{
					logger.Logger.Log(Level.INFORMATION, "The chm help file was not found, we'll try downloading this file.");
                    Telrevex.FileDownloader.FileToDownloadBean helpFileBean = new Telrevex.FileDownloader.FileToDownloadBean();                

				    //Downloading the help chm file
				    helpFileBean.ServerPath = HELP_FILE_URL;
				    logger.Logger.Log(Level.INFORMATION, "The Help file will be downloaded from: " + helpFileBean.ServerPath);
				    helpFileBean.LocalPath = HELP_FILE;
				    logger.Logger.Log(Level.INFORMATION, "The Help file will be downloaded to-> " + helpFileBean.LocalPath);
				    IList beanList = new ArrayList();
				    beanList.Add(helpFileBean);

				    // Unlike DownloadUDF and DownloadFiles, this uses the HTTPS downloader, which
				    // gets its settings from SetHttpsHelloSettings before StartDownloadProcess.
				    Telrevex.FileDownloader.HttpsFileDownloader desc = new Telrevex.FileDownloader.HttpsFileDownloader();
				    desc.FileToDownloadBeanList = beanList;
                    SetHttpsHelloSettings(desc);

				    logger.Logger.Log(Level.INFORMATION, "We will start downloading the Help file");
				    desc.StartDownloadProcess();
				    Telrevex.FileDownloader.FileToDownloadBean fileStatus = desc.FileToDownloadBeanList[0] as Telrevex.FileDownloader.FileToDownloadBean;
				    logger.Logger.Log(Level.INFORMATION, "Status for the Help file download: " + fileStatus.Status);
				}
				else
					logger.Logger.Log(Level.INFORMATION, "The chm help file is already present in the system");
			}
			catch (Exception ex)
			{
				logger.Logger.Log(Level.ERROR, "An error occured while downloading the help file, the Hello process will continue", ex);
			}
        }

        /// <summary>
        /// Download the main UDF file using HttpsDownloader
        /// </summary>
        private Telrevex.FileDownloader.FileToDownloadBean DownloadUDF(string helloClientLevel)
        {
            // The bean is returned in every case that is not rethrown, so Start only needs to
            // inspect its Status.
            Telrevex.FileDownloader.FileToDownloadBean udfFileBean = new Telrevex.FileDownloader.FileToDownloadBean();
            try
            {
                // The UDF is named by the normalized client level plus ".xml"; the local copy goes
                // under session\system\SSClientCommon in the install directory, the folder that
                // also holds the mapping interface file.
                udfFileBean.ServerPath = em.HTTPSHelloServerName + "SSClientCommon/" + helloClientLevel + ".xml";
                logger.Logger.Log(Level.INFORMATION, "The UDF will be downloaded from: " + udfFileBean.ServerPath);
                udfFileBean.LocalPath = EnvironmentManager.InstallDirectory + "session\\system\\SSClientCommon\\" + helloClientLevel + ".xml";
                logger.Logger.Log(Level.INFORMATION, "The UDF will be downloaded to-> " + udfFileBean.LocalPath);
                
                Rendavan.FileDownloader.GeneralDownloader desc = new Rendavan.FileDownloader.GeneralDownloader();
                desc.Download(udfFileBean);
            }
            catch (Exception ex)
            {
                // Proxy and SOCKS connection errors propagate only when the local repositories
                // list is exactly the single entry SUPPORTCENTER; in every other case the error
                // becomes a FAILED status.
                if (ex is Telrevex.ConnectionSettings.ProxyAuthenticationException ||
                    ex is Telrevex.ConnectionSettings.ProxyAuthenticationCanceledException ||
                    ex is Telrevex.ConnectionSettings.SocksConnectionException ||
                    ex is Telrevex.ConnectionSettings.ProxyConnectionException)
                    if (em.AryStrLocalRepositories.Length == 1 && em.AryStrLocalRepositories[0] == "SUPPORTCENTER")
                        throw ex;


                udfFileBean.Status = Telrevex.FileDownloader.DownloadStatus.FAILED;
                logger.Logger.Log(Level.ERROR, "An exception ocurred while downloading the UDF file, the Hello process will continue.", ex);
            }
            return udfFileBean;
        }

        /// <summary>
        /// Reads all UDF instructions through several XPath selections, only filling fields and
        /// flags and leaving it to Start to act on them. A missing or malformed file surfaces as
        /// FileNotFoundException or XmlException, which Start logs.
        /// </summary>
        private void ParseUDF(string udfPath)
        {
            logger.Logger.Log(Level.INFORMATION, "Parsing the UDF file");
            StreamReader vStreamReader = null;
            XPathDocument vXPathDoc = null;
            XPathNavigator vXPathNav = null;

            // Passing true makes the reader detect the encoding from a byte order mark.
            vStreamReader = new StreamReader(udfPath, true);
            vXPathDoc = new XPathDocument(vStreamReader);
            vXPathNav = vXPathDoc.CreateNavigator();

            XPathNodeIterator vXPathNodes = vXPathNav.Select(UDF_EXECUTE_AS_ADMIN);
            while (vXPathNodes.MoveNext())
            {
                logger.Logger.Log(Level.INFORMATION, vXPathNodes.Current.Name + " -> " + vXPathNodes.Current.Value);
                // One YES node is enough; a later non-YES node does not clear the flag.
                if (vXPathNodes.Current.Value == YES)
                    this.adminRigthsRequired = true;
            }

            vXPathNodes = vXPathNav.Select(UDF_DESCRIPTION_PATH);
            while (vXPathNodes.MoveNext())
            {
                logger.Logger.Log(Level.INFORMATION, vXPathNodes.Current.Name + " -> " + vXPathNodes.Current.Value);
            }

            vXPathNodes = vXPathNav.Select(UDF_CURRENT_VERSION_PATH);
            while (vXPathNodes.MoveNext())
            {
                logger.Logger.Log(Level.INFORMATION, vXPathNodes.Current.Name + " -> " + vXPathNodes.Current.Value);
            }
			
            //values in theses tag are the ones that should be written
            vXPathNodes = vXPathNav.Select(UDF_NEW_VERSION_PATH);
            // A NewVersion that differs from the current level is queued as a HelloClientLevel
            // property. A second differing NewVersion node, or a Property node keyed
            // HelloClientLevel, makes Hashtable.Add throw, and Start's catch logs it and moves on
            // to eGather.
            while (vXPathNodes.MoveNext())
            {
                logger.Logger.Log(Level.INFORMATION, vXPathNodes.Current.Name + " -> " + vXPathNodes.Current.Value);

                //setting the HelloClientLevel property with the new version

                if (em.HelloClientLevel != vXPathNodes.Current.Value)
                {
                    if (propertiesHashTable == null)
                        propertiesHashTable = new Hashtable();
                    
                    propertiesHashTable.Add(HELLOCLIENTLEVEL, vXPathNodes.Current.Value);
                }
            }

            vXPathNodes = vXPathNav.Select(UDF_FILE_PATH);
            // Accepts only paths that begin with a drive letter and colon; for example,
            // "C:\App\x.dll" is kept, while "\\server\x" or "bin\x.dll" is logged and skipped.
            Regex regExFullPath = new Regex(@"^[a-zA-Z]:");
            while (vXPathNodes.MoveNext())
            {
                // The list is created on the first File node even if none of its entries is kept,
                // so DownloadFiles may get an empty list and return true.
                if (this.fileList == null)
                    this.fileList = new ArrayList();

                // Cloning leaves the iterator's position intact while the copy moves into the
                // node's children.
                XPathNavigator child = vXPathNodes.Current.Clone();
                if (child.MoveToFirstChild())
                {
                    Telrevex.FileDownloader.FileToDownloadBean downloadBean = new Telrevex.FileDownloader.FileToDownloadBean();
                    // The first child holds the server-relative path, trimmed and appended after
                    // SSClientCommon/ on the server; the next sibling holds the local path, which
                    // PathExpander expands before the check.
                    downloadBean.ServerPath = em.HTTPSHelloServerName + "SSClientCommon/" + child.Value.Trim();
                    child.MoveToNext();
                    downloadBean.LocalPath = Rendavan.Gur.PathExpander.getExpandedPath(child.Value);
                    if (regExFullPath.IsMatch(downloadBean.LocalPath))
                    {
                        logger.Logger.Log(Level.INFORMATION, "(DownloadInfo) Server-> " + downloadBean.ServerPath + "\nLocalPath-> " + downloadBean.LocalPath);
                        fileList.Add(downloadBean);
                    }
                    else
                    {
                        logger.Logger.Log(Level.WARNING, downloadBean.LocalPath + " is not a valid absolute path, it won't be downloaded.");
                    }
                }
            }

            // Each Property node's first child is the key and its next sibling the value; keys
            // must be EnvironmentManager property names for UpdateProperties to apply them.
            vXPathNodes = vXPathNav.Select(UDF_PROPERTY_PATH);
            while (vXPathNodes.MoveNext())
            {
                XPathNavigator child = vXPathNodes.Current.Clone();
                if (child.MoveToFirstChild())
                {
                    string key = null;
                    string value = null;

                    key = child.Value;
                    child.MoveToNext();
                    value = child.Value;
                    logger.Logger.Log(Level.INFORMATION, "Property found in the UDF-> " + key + ", Value to set-> " + value);

                    if (this.propertiesHashTable == null)
                        this.propertiesHashTable = new Hashtable();

                    // A repeated key throws ArgumentException, ending the parse.
                    this.propertiesHashTable.Add(key, value);

                }
            }

            vXPathNodes = vXPathNav.Select(UDF_RESTART_PATH);
            while (vXPathNodes.MoveNext())
            {
                logger.Logger.Log(Level.INFORMATION, vXPathNodes.Current.Name + " -> " + vXPathNodes.Current.Value);

                // The restart is only recorded here; Start acts on it after the files and
                // properties are handled.
                if (vXPathNodes.Current.Value == YES)
                {
                    logger.Logger.Log(Level.INFORMATION, "RESTART NEEDED-> The application must be restarted when the Hello process finishes.");
                    this.restartRequired = true;
                }
            }
        }


        /// <returns>true if all the files were downloaded successfully or if no file was required to be downloaded (when 0 files are listed in the UDF); false if one or more downloads failed.</returns>
        private bool DownloadFiles()
        {
            // Stops at the first FAILED download, so later files in the list are not attempted.
            bool success = true;
            try
            {
                // A null list means the UDF had no File node.
                if (this.fileList == null)
                    return true;

                Rendavan.FileDownloader.GeneralDownloader desc = new Rendavan.FileDownloader.GeneralDownloader();
                foreach (Telrevex.FileDownloader.FileToDownloadBean fileBean in this.fileList)
                {
                    desc.Download(fileBean);
                    if (fileBean.Status == Telrevex.FileDownloader.DownloadStatus.FAILED)
                    {
                        success = false;
                        break;
                    }
                }

            }
            catch (Exception exc)
            {
                logger.Logger.Log(Level.ERROR, "An exception ocurred while downloading the files defined in the UDF", exc);
                // An exception counts as a failed download, so Start takes the failure branch and
                // deletes NEWCLIENT.
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Copies the HTTPS settings from EnvironmentManager in order; if int.Parse throws, say on
        /// a non-numeric block size, that setting and every later one stay unset, and only a log
        /// entry records it.
        /// </summary>
        private void SetHttpsHelloSettings(Telrevex.FileDownloader.HttpsFileDownloader fd)
        {
            try
            {
                fd.BlockSize = int.Parse(em.HTTPSHelloBlockSize);
                fd.Certificates = em.HTTPSHelloDomains;
                fd.RetryLimit = int.Parse(em.HTTPSHelloRetryLimit);
                fd.RetryWaitTime = int.Parse(em.HTTPSHelloRetryWaitTime);
                fd.ConnectionSettingsHandler = new Rendavan.ConnectionSettings.ConnectionSettings();
                fd.Logger = logger.Logger;
                fd.UserAgent = HTTP_HELLO_IDENTIFIER;
            }
            catch (Exception exc)
            {
                logger.Logger.Log(Level.ERROR, "An exception ocurred while reading HTTPSHello setting from the Environment Manager", exc);
            }
        }

        /// <summary>
        /// A Hashtable enumerates in no fixed order, so properties are set in no guaranteed
        /// sequence. A null table means the UDF had no changed NewVersion and no Property nodes.
        /// </summary>
        private void UpdateProperties()
        {
            if (this.propertiesHashTable != null)
            {
                IDictionaryEnumerator enumerator = this.propertiesHashTable.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    string key = (string)enumerator.Key;
                    string value = (string)enumerator.Value;

                    try
                    {
                        SetEnvironmentManagerProperty(key, value);
                    }
                    catch (Exception exc)
                    {
                        this.logger.Logger.Log(Telrevex.Util.Log.Level.ERROR, "It was not possible to set '" + key + "' to '" + value + ".", exc);
                    }
                }
            }
        }

        /// <summary>
        /// Método para determinar si la aplicación funciona en modo pruebas.
        /// </summary>
        private bool CheckForPropertiesFile()
        {
            // Returns true only when the file exists and every non-comment line was applied; a
            // file holding only comments or blank lines also returns true.
            if (File.Exists(PROPERTIES_FILE))
            {
                StreamReader sr = null;
                try
                {
                    sr = new StreamReader(PROPERTIES_FILE, true);
                    while (sr.Peek() != -1)
                    {
                        // Lines are trimmed first, so indented "#" comments and whitespace-only
                        // lines are skipped.
                        string data = sr.ReadLine().Trim();
                        if (!data.StartsWith("#") && data.Length > 0)
                        {
                            // Splits on every "=": "a=b" gives two parts, while "a=b=c" gives
                            // three and ends the load with false. Properties from earlier lines
                            // stay set.
                            string[] finalData = data.Split(PROPERTIES_PAIR_DELIMITER);
                            if (finalData.Length != 2)
                                return false;
                            try
                            {
                                // For example, "HelloClientLevel=2.1" sets
                                // EnvironmentManager.HelloClientLevel to "2.1"; nothing is trimmed
                                // around "=", so "Key = v" looks up a property named "Key " with a
                                // trailing space.
                                SetEnvironmentManagerProperty(finalData[0], finalData[1]);
                            }
                            catch (Exception exc)
                            {
                                logger.Logger.Log(Telrevex.Util.Log.Level.ERROR, "An error ocurred while setting a property from the test.properties file", exc);
                                return false;
                            }
                        }
                    }
                    return true;
                }
                catch
                {
                    // A read error also reports false, leaving Start on the normal path.
                    return false;
                }
                finally
                {
                    // Runs on every return path, including the early returns inside the loop.
                    if (sr != null)
                        sr.Close();
                }
            }
            return false;
        }

        /// <summary>
        /// Setting a property to the Environment Manager
        /// </summary>
        /// <param name="Key">The Environment Manager property key</param>
        /// <param name="Value">The String value to be set to the Key</param>
        private void SetEnvironmentManagerProperty(string Key, string Value)
        {
            // Writes one EnvironmentManager property by name, using reflection over the type's
            // public properties and applying the value to the shared instance. An unknown name
            // makes GetProperty return null, so SetValue throws; both callers catch that.
            string[] multiArray = null;
            // Names ending in Domains take a string array: the value is split on single spaces, so
            // "a.com b.com" becomes two entries, and two spaces in a row yield an empty entry.
            if (Key.EndsWith("Domains"))
            { 
				multiArray = Value.Split(new char[]{' '});
            }
            Type emType = typeof(EnvironmentManager);
            System.Reflection.PropertyInfo property = emType.GetProperty(Key);
            if (multiArray != null)
            {
                logger.Logger.Log(Level.INFORMATION, "Property-> " + Key + " is going to be updated with the values->" + multiArray);
                property.SetValue(em, multiArray, null);
            }
            else
            {
                logger.Logger.Log(Level.INFORMATION, "Property-> " + Key + " is going to be updated with the value->" + Value);
                property.SetValue(em, Value, null);
            }

        }

        /// <summary>
        /// Reads the sLanguage string from the current user's international settings on every
        /// access; Start uses it as the key into the mapping language table.
        /// </summary>
        private static string InternationalValue
        {
            get
            {
                return (string)Telrevex.Util.RegistryUtilities.ReadSZ
                    (RegistryUtilities.REGUTIL_KEYS.HKEY_CURRENT_USER,
                    INTERNATIONAL_KEY, SLANGUAGE_VALUE);
            }
        } //InternationalValue

        /// <summary>
        /// Gets the native lcid.
        /// </summary>
        /// <returns>the native lcid.</returns>
        private static string GetNativeLCID()
        {
            // On failure or exception lcid stays 0, which is still cast to NativeLanguage at the
            // end.
            int lcid = 0;

            #region For win7 support
            uint MUI_LANGUAGE_ID = 0x4;
            uint MUI_MACHINE_LANGUAGE_SETTINGS = 0x0400;
            
            ulong numLanguages = 0;
            ulong bufferSize = 1024;
            // bufferSize is the buffer length in characters; it is passed by reference and matches
            // the StringBuilder capacity.
            StringBuilder strBuilder = new StringBuilder((int)bufferSize);
            string idNativeLanguage = string.Empty;

            #endregion
            
            //Off Windows the UI culture gives the native language
            if (System.Environment.OSVersion.Platform == PlatformID.Unix)
                lcid = System.Globalization.CultureInfo.CurrentUICulture.LCID;
            //For compatibility of non-win7
            else if (System.Environment.OSVersion.Version.Major < 6)
            {
                // Keeps the low 16 bits of the returned language ID and formats them in decimal
                // before parsing back to int.
                idNativeLanguage = (GetSystemDefaultUILanguage() & 0xffff).ToString();
                lcid = int.Parse(idNativeLanguage);
                RendavanLogger.Instance.Logger.Log(Level.DEBUG, "Get Native Language ID successfully, the LCID is:" + idNativeLanguage);
                
            }
            //For win7
            else
            {
                try
                {
                    // MUI_LANGUAGE_ID requests IDs as hexadecimal strings and the machine flag
                    // requests the system's languages. The buffer holds a null-separated list, and
                    // StringBuilder marshaling yields only the text up to the first null, which is
                    // the first language.
                    if (GetSystemPreferredUILanguages(MUI_MACHINE_LANGUAGE_SETTINGS | MUI_LANGUAGE_ID, ref numLanguages, strBuilder, ref bufferSize))
                    {
                        idNativeLanguage = strBuilder.ToString();
                        // Parsed as hexadecimal, so "0409" gives 1033.
                        lcid = Convert.ToInt32(idNativeLanguage, 16);

                        RendavanLogger.Instance.Logger.Log(Level.DEBUG, "Get Native Language ID successfully, the LCID is:" + strBuilder.ToString());
                    }
                    else
                    {
                        // A false return leaves lcid at 0; the Win32 error can be logged because
                        // the import sets SetLastError.
                        RendavanLogger.Instance.Logger.Log(Level.WARNING, "Get Native Language ID failed, the error code is:" + Marshal.GetLastWin32Error());
                    }
                }
                catch (Exception ex)
                {
                    RendavanLogger.Instance.Logger.Log(Level.ERROR, "An exception is occured when get native lanuage ID, the exception message is: " + ex.Message, ex);
                    lcid = 0;
                }
            }

            // An enum value with no named member prints as its number, so the result is the enum
            // name when the LCID is defined and the decimal LCID otherwise.
            return ((Telrevex.XmlPackageProcessor.NativeLanguage)lcid).ToString();
        }

        private static string NativeValue
        {
            get
            {
                return GetNativeLCID();
            }
        } //NativeValue

        /// <summary>
        /// Returns true only when the folder existed and was removed with its contents. A missing
        /// folder returns false without logging, and a delete error is logged as a warning.
        /// </summary>
        private bool DeleteFolder(string folder)
        {
            bool result = false;
            try
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                    result = true;
                }
            }
            catch (Exception exc)
            {
                logger.Logger.Log(Level.WARNING, "It was not possible to delete the folder " + folder + " because of the following error->" + exc.Message, exc);
            }
            return result;
        }
        #endregion
    }
    #endregion
}
