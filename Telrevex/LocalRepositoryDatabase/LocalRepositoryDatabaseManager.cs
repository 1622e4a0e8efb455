/*
 * Produces package descriptors for a repository share. When the share holds database.xml, that
 * file and its database.xsd schema are copied locally, validated, and parsed by DatabaseProcessor;
 * otherwise the share's folders are searched directly. Copies go through a UNC connector or plain
 * file access, depending on the UNCAuthenticator flags. Static counters feed Progress, and the
 * static Logger must be set before any lookup because logging calls use it without a null check.
 */
using System;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.IO;
using Telrevex.FileDownloader;
using Telrevex.UNC_Authenticator;
using UNCRemoting;

using Telrevex.ConnectionSettings;
using Telrevex.Util;
using Telrevex.Util.Log;
using Telrevex.XmlPackageProcessor;
using Telrevex.Helpcenter;
using Telrevex.Helpcenter.Quest;
using Telrevex.Helpcenter.LocalRepository;
using Telrevex.Helpcenter.LocalRepositoryIndexProcessor;



namespace Telrevex.LocalRepositoryDatabase
{
    public class LocalRepositoryDatabaseManager
	{
        private const string DATABASE_FILE = "database.xml";
        private const string SCHEMA_FILE = "database.xsd";

        private static int totalDescriptors = 0;
        private static int currentDescriptor = 0;		
        private static ILogger logger = null;

		/// <summary>
		/// Clears attributes such as read-only so the file can later be overwritten or deleted. A
		/// missing file is ignored, and failures are only logged.
		/// </summary>
		private static void NormalizeFileAccess(string file)
		{
			try
			{
				if (!File.Exists(file)) return;
				System.IO.FileInfo fileInfo = new System.IO.FileInfo(file);
				fileInfo.Attributes = System.IO.FileAttributes.Normal ;
			}
			catch (Exception e)
			{
				logger.Log(Level.Severe, "Unable to modify the file: " + file, e);
			}
		}

		/// <summary>
		/// Missing files are skipped, and errors are logged rather than thrown, so a failed delete
		/// does not stop the caller.
		/// </summary>
		private static void DeleteFile(string file)
		{
			try
			{
				if (!File.Exists(file)) return;
				NormalizeFileAccess(file);
				File.Delete(file);
			}
			catch (Exception e)
			{
				logger.Log(Level.Severe, "Unable to delete the file: " + file, e);
			}
		}


		public static Descriptor[] GetDescriptors(string shareName, string mtm, string os, string oslang, string agent)
		{
			return GetDescriptors(shareName, mtm, os, oslang, agent, false);
		}

        /// <summary>
        /// The UNC connector is asked only when ConnectFromConnector is set and ConnectFromMapDrv
        /// is not; if that connector is null, the answer is false. In every other case the local
        /// file system answers.
        /// </summary>
        private static bool IsFileExist(string filePath)
        {
            bool result = false;
            if (UNCAuthenticator.ConnectFromConnector && !UNCAuthenticator.ConnectFromMapDrv)
            {
                Connector connector = UNCAuthenticator.UNCConnector;
                if (connector != null)
                {
                    connector.DoEvent(UNCAction.PathExist, filePath);
                    GeneralStatus status = (GeneralStatus)connector.Current;
                    result = status.IsSuccess;
                }
            }
            else result = File.Exists(filePath);

            logger.Log(Level.Debug, "file: " + filePath + " exist: " + result + "\n\r"
                + "connectFromConnector = " + UNCAuthenticator.ConnectFromConnector + "\n\r"
                + "connectFromMapDrv = " + UNCAuthenticator.ConnectFromMapDrv);
            return result;
        }

        /// <summary>
        /// In connector mode, the connector downloads the file and the result is copied from
        /// TempLocalPath to fileName under the registry's InstallationDir, after which the
        /// temporary file is deleted. A null connector copies nothing. Otherwise the share path is
        /// copied straight to fileName, resolved against the current directory, overwriting any
        /// existing file.
        /// </summary>
        private static void DownloadDataBaseFile(string serverPath, string fileName)
        {
            if (UNCAuthenticator.ConnectFromConnector && !UNCAuthenticator.ConnectFromMapDrv)
            {
                FileToDownloadBean toDownloadBean = new FileToDownloadBean();
                toDownloadBean.ServerPath = serverPath;
                string installationPath = (string)Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                    @"SOFTWARE\Evritra\System Update").GetValue("InstallationDir");
                toDownloadBean.LocalPath = Path.Combine(installationPath,fileName);
                Connector connector = UNCAuthenticator.UNCConnector;
                if (connector != null)
                {
                    connector.DoEvent(UNCAction.Download, toDownloadBean);

                    UNCRemoting.DownloadStatus status = (UNCRemoting.DownloadStatus)connector.Current;
                    long bytedown = status.DownloadSize;
                    File.Copy(toDownloadBean.TempLocalPath, toDownloadBean.LocalPath, true);

                    if (File.Exists(toDownloadBean.TempLocalPath))
                        File.Delete(toDownloadBean.TempLocalPath);
                    
                    
                }
            }
            else
                File.Copy(serverPath,fileName,true);
            logger.Log(Level.Debug, "download file:" + serverPath + "\n\r"
                + "connectFromConnector = " + UNCAuthenticator.ConnectFromConnector + "\n\r"
                + "connectFromMapDrv = " + UNCAuthenticator.ConnectFromMapDrv);
        }

        public static Descriptor[] GetDescriptors(string shareName, string mtm, string os, string oslang, string agent, bool bValidateLocalRepository)
        {
            if (bValidateLocalRepository)
                logger.Log(Level.Info, "Validating the local repository structure in " + shareName);
            else
                logger.Log(Level.Debug, "Received data -> ShareName: " + shareName +
                    ", OS: " + os + ", OSLang: " + oslang + ", Agent: " + agent);

            // Starts empty, so validation-only runs that find database.xml return no descriptors.
            Descriptor[] arrDescriptors = new Descriptor[0];
            try
            {
                // Reset so that Progress reports 0 until the processor's event or the folder
                // search sets new values.
                totalDescriptors = 0;
                currentDescriptor = 0;

                if (IsFileExist(shareName + @"\database.xml"))
                {
                    logger.Log(Level.Info, "The database.xml file was found in " + shareName);

                    logger.Log(Level.Info, "Processing the data base xml file");
                    DeleteFile(@DATABASE_FILE);
                    DownloadDataBaseFile(shareName + @"\database.xml", @DATABASE_FILE);
                    NormalizeFileAccess(@DATABASE_FILE);

                    logger.Log(Level.Info, "Processing the data base schema file");
                    DeleteFile(@SCHEMA_FILE);
                    DownloadDataBaseFile(shareName + @"\database.xsd", @SCHEMA_FILE);
                    NormalizeFileAccess(@SCHEMA_FILE);

                    // The XML text is validated against the local schema copy. A failure throws
                    // here, and the catch below wraps that exception again.
                    if (!XmlEngine.Validate(LoadFile(@DATABASE_FILE), @SCHEMA_FILE))
                    {
                        logger.Log(Level.Severe, "The database.xml file is not valid against the database.xsd schema");
                        throw new Telrevex.Helpcenter.LocalRepositoryIndexProcessor.LocalRepositoryDatabaseException("Invalid XML file");
                    }
                    if (!bValidateLocalRepository)
                    {
						// The handler copies each match's total and position into the progress
						// counters.
						DatabaseProcessor.DataEvent +=new DatabaseEvent(_Progress);
                        arrDescriptors = DatabaseProcessor.getDescriptors(@DATABASE_FILE, mtm, os, oslang, agent);
                    }
                }
                else
                {
                    logger.Log(Level.Info, "No database.xml file found. The application will start searching folders for updates.");

                    // The counters are set to 1 of 2 and then to 2 of 2 before the search runs, so
                    // Progress reports 100 while folders are searched. This branch runs whether or
                    // not validation-only mode was requested.
                    totalDescriptors = 2;
                    currentDescriptor = 1;

                    RepositoryFolderSearch.Logger = logger;
                    currentDescriptor = 2;
                    arrDescriptors = RepositoryFolderSearch.GetPackagesFromFolder(shareName);

                }
            }
            catch (Exception e)
            {
                // Every failure, including a failed validation, reaches callers as a
                // LocalRepositoryDatabaseException with the original exception as its inner
                // exception.
                throw new Telrevex.Helpcenter.LocalRepositoryIndexProcessor.LocalRepositoryDatabaseException("The database file wasn't found, or is not valid", e);
            }
            finally
            {
                // Files with these names in the current directory are deleted whether the lookup
                // succeeded or failed.
                if (File.Exists(@DATABASE_FILE))
                    File.Delete(@DATABASE_FILE);
                if (File.Exists(@SCHEMA_FILE))
                    File.Delete(@SCHEMA_FILE);
            }

            return arrDescriptors;
        }

		/// <summary>
		/// Reads the whole file as text for schema validation, detecting encoding from a byte order
		/// mark.
		/// </summary>
		private static string LoadFile(string file)
		{
			TextReader reader = new StreamReader(file,true);
			string content = reader.ReadToEnd();
			reader.Close();

			return content;
		}

        public static ILogger Logger
        {
            get { return LocalRepositoryDatabaseManager.logger; }
            set { LocalRepositoryDatabaseManager.logger = value; }
        }

        /// <summary>
        /// Returns the percentage of descriptors processed: 0 before any progress, 100 when current
        /// equals total, and otherwise a truncated value. For 3 of 8, 3.0/8.0*100 = 37.5, which
        /// gives 37.
        /// </summary>
        public static int Progress()
        {
            if (currentDescriptor == 0) return 0;
            if (totalDescriptors == currentDescriptor) return 100;
            
            return (int) ((double)currentDescriptor/(double)totalDescriptors * 100);
        }

		/// <summary>
		/// DataEvent handler that records the counters and prints the resulting percentage to the
		/// console.
		/// </summary>
		static void _Progress(int total, int current)
		{
			System.Console.WriteLine("*******************************************************");
			totalDescriptors = total;
			currentDescriptor = current;
			System.Console.WriteLine("Progress: " + Progress() + " %");
		}

        /// <summary>
        /// Console entry point that runs one lookup with fixed arguments and then waits for a line
        /// of input.
        /// </summary>
        static void Main()
        {
			LocalRepositoryDatabaseManager.GetDescriptors(@"\\203.0.113.10\shared\samplePackages\updated 728\", "2373MS1", "Windows XP", "EN", "");
			System.Console.ReadLine();
		}
    }
}
