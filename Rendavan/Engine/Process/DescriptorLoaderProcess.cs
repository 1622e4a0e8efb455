/*
 * Validates each requested update descriptor against a schema chosen by its descriptor version,
 * and decides where its installer files come from: a server URL starting with HTTP, a reachable
 * file share, or a preloaded location. It then copies the descriptor into a hidden folder for that
 * update under the session directory. PreProcess reads the request list from the session, Start
 * walks that list and builds the response list, and PostProcess writes the responses back to the
 * session and clears the two static UNC connection flags. Cancel only sets a flag that Start
 * checks before each update, and progress reports the share of updates reached so far.
 */
using System;
using System.IO;
using System.Collections;
using System.Text;

using Rendavan.Sdk;
using Rendavan.Sdk.Event;
using Rendavan.Beans;
using Rendavan.Util;
using Rendavan.UNC_Authenticator;
using Rendavan.Util.Log;

using Telrevex.FileDownloader;
using Telrevex.Util;
using Telrevex.Util.Log;
using Telrevex.UNC_Authenticator;
using Telrevex.XmlPackageProcessor;
using Rendavan.Environment;

namespace Rendavan.Engine.Process
{
	/// <summary>
	/// This class is a process to get the descriptor from the update repository.
	/// </summary>
	public class DescriptorLoaderProcess : AbstractProcess
	{
		private RendavanLogger rendavanLogger = RendavanLogger.Instance;

		#region Variables
		/// <summary>
		/// Set by Cancel and read at the top of each pass of the Start loop, so cancellation takes
		/// effect only between updates.
		/// </summary>
		private bool cancel = false;	
		private IList updatesList = null;
		private IList updatesResponse = null;
		/// <summary>
		/// Counts updates Start has entered, including ones that later fail, and feeds the progress
		/// percentage.
		/// </summary>
		private int updateLoad = 0;
		private string groupProcessName = "DownloaderGroup";
		private string ProcessName = "DescriptorLoaderProcess";
		private string SESSION = EnvironmentManager.InstallDirectory + "session\\";
		private const string SCHEMA229 = "PCDSchema2_29.xsd";
        private const string SCHEMA230 = "PCDSchema2_30.xsd";
        private const string SCHEMA230X = "PCDSchema2_30X.xsd";
        private const string HTTPS = "HTTPS://";
        /// <summary>
        /// Optional callback that receives the server URL of each update whose URL does not start
        /// with HTTP, before its repository type is decided; it stays null with the parameterless
        /// constructor.
        /// </summary>
        Telrevex.Helpcenter.LocalRepository.searchingFolderDelegate sfolderDelegate = null;
        #endregion
        #region Initialization
        public DescriptorLoaderProcess()
		{
        }

        public DescriptorLoaderProcess(Telrevex.Helpcenter.LocalRepository.searchingFolderDelegate sfDelegate)
        {
            this.sfolderDelegate = sfDelegate;
        }
        #endregion

        #region Properties
		/// <summary>
		/// Integer percentage of updates reached, truncated: 3 of 4 gives 75 and 1 of 3 gives 33.
		/// It reads 0 before PreProcess or before the first update is entered.
		/// </summary>
		public override IEvent progress
		{
			get
			{
				CommonProcessEvent ev = new CommonProcessEvent();
				ev.GroupProcessName = GroupProcessName;
				ev.ProcessName = processName;
				if (updatesList != null && updateLoad != 0)
					ev.Progress = (updateLoad * 100)/updatesList.Count;
				else
					ev.Progress = 0;
				return ev;
			}
		}

		public override string GroupProcessName
		{
			get { return this.groupProcessName; }
		}

		public override string processName
		{
			get{ return ProcessName; }
		}
		#endregion

		#region Methods
		/// <summary>
		/// Must run before Start, because Start iterates updatesList and foreach over a null list
		/// throws.
		/// </summary>
		public override void PreProcess()
		{
			updatesList = session.UpdateRequest;
		}

		/// <summary>
		/// Hands the validated updates to later processes through the session, and resets the
		/// static connector flags so they do not carry over into the next process.
		/// </summary>
		public override void PostProcess()
		{
			session.UpdateResponse = this.updatesResponse;
            Telrevex.UNC_Authenticator.UNCAuthenticator.ConnectFromConnector = false;
            Telrevex.UNC_Authenticator.UNCAuthenticator.ConnectFromMapDrv = false;
		}
        /// <summary>
        /// Each update is handled inside its own try block. Any failure is logged and only drops
        /// that update from the response list. Start is aborted only by cancellation or by a
        /// ConnectionFailureException carrying the exact message "Unable to access local
        /// repository".
        /// </summary>
        public override void Start()
        {
            Update u = new Update();
            Rendavan.Engine.DataBase dataBase = Rendavan.Engine.DataBase.Instance;
            updatesResponse = new System.Collections.ArrayList();

            string installCommand = string.Empty;
            bool connected;
            // The hidden staging folder is created once, before the loop; a folder for each update
            // is created inside it further down.
            if (!Directory.Exists(SESSION + "\\tvsutemp"))
            {
                DirectoryInfo tvsutemp = Directory.CreateDirectory(SESSION + "\\tvsutemp");
                tvsutemp.Attributes = FileAttributes.Hidden | FileAttributes.Directory;
            }

            foreach (Update up in updatesList)
            {
                if (cancel)
                {
                    rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.TRACE, "The user was cancel the operation");
                    throw new UserCancelException("The user was cancel the operation");
                }
                // Incremented before the work is done, so progress also counts an update that then
                // fails.
                updateLoad++;
                try
                {
                    // A fresh Update is built from the descriptor at the requested path. Location,
                    // URL, repository and license settings are then copied from the request onto
                    // it.
                    u = new Update(up.LocalPath + up.FileName);
                    u.LocalPath = up.LocalPath;
                    u.ServerURL = up.ServerURL;
                    u.RepositoryLocation = up.RepositoryLocation;
                    u.DisplayLicense = up.DisplayLicense;
                    // Lower-cases the names in all four file lists; this is skipped entirely when
                    // the package has no Files section.
                    if (u.Package.Files != null)
                    {
                        RenameFiles(u.Package.Files.Installers);
                        RenameFiles(u.Package.Files.Licenses);
                        RenameFiles(u.Package.Files.Readmes);
                        RenameFiles(u.Package.Files.Externals);
                    }
                    string descriptor;
                    // The version is upper-cased first, so "230x" matches "230X". Versions 200 and
                    // 229 share the 2.29 schema and are the only ones marked compatible. Any other
                    // version throws, which the catch below turns into a skipped update.
                    switch (u.Package.PCDDescriptorVersion.ToUpper())
                    {
                        case "200": 
                        case "229":
                            descriptor = SCHEMA229;
                            u.Package.compatiblePackage = true;
                            break;
                        case "230":
                            descriptor = SCHEMA230;
                            u.Package.compatiblePackage = false;
                            break;
                        case "230X":
                            descriptor = SCHEMA230X;
                            u.Package.compatiblePackage = false;
                            break;
                        default:
                            descriptor = "";
                            throw new Exception("Error PCDDescriptor Version in the update with local path = " + u.LocalPath + "  and file name = " + u.FileName);
                    }


                    // The schema path is the install directory plus the file name chosen above. A
                    // descriptor that fails validation is dropped like any other failing update.
                    if (!Telrevex.XmlPackageProcessor.PackageProcessor.ValidateDescriptor(u.LocalPath + up.FileName, Rendavan.Environment.EnvironmentManager.InstallDirectory + descriptor))
                        throw new Exception("Error validating the update with local path = " + u.LocalPath + "  and file name = " + u.FileName);
                    
                    // Any URL starting with HTTP, including HTTPS, is classed as SUPPORTCENTER and
                    // gets no file checks.
                    if (u.ServerURL.ToUpper().StartsWith("HTTP"))
                        u.RepositoryType = RepositoryTypes.SUPPORTCENTER;
                    else
                    {
                        if (sfolderDelegate != null)
                            sfolderDelegate(u.ServerURL);//call searchingFolder event
                        // Updates with Local severity are classed LOCAL without checking that
                        // their installer files exist.
                        if (u.Package.Severity.Equals(SeverityType.Local))
                        {
                            u.RepositoryType = RepositoryTypes.LOCAL;
                        }
                        else
                        {
                            // Starts true, so an update with no installer files ends up LOCAL.
                            connected = true;
                            foreach (FileToDownloadBean fileBean in u.GetInstallerFiles())
                            {
                                string ServerPath = fileBean.ServerPath;
                                // When the connector flag is set and the map-drive flag is not,
                                // the share is reached through the UNCRemoting connector. The
                                // directory is rebuilt from every path segment but the last,
                                // keeping a trailing backslash. For example,
                                // \\srv\share\pkg\setup.exe splits into "", "", srv, share, pkg,
                                // setup.exe, and the first five rejoin as \\srv\share\pkg\.
                                if (UNCAuthenticator.ConnectFromConnector && !UNCAuthenticator.ConnectFromMapDrv)
                                {
                                    string[] directories = ServerPath.Split('\\');
                                    StringBuilder sb = new StringBuilder();
                                    for (int index = 0; index < directories.Length - 1; index++)
                                    {
                                        sb.Append(directories[index]);
                                        sb.Append("\\");
                                    }
                                    string drive = sb.ToString();
                                    UNCRemoting.Connector connector = UNCAuthenticator.UNCConnector;
                                    connector.DoEvent(UNCRemoting.UNCAction.Connect, drive);
                                    UNCRemoting.GeneralStatus status = (UNCRemoting.GeneralStatus)connector.Current;
                                    if (!status.IsSuccess)
                                    {
                                        // If the connector cannot connect, a direct UNC connection
                                        // to the same directory is tried instead.
                                        rendavanLogger.Logger.Log(Level.ERROR, "Can not connect to share folder via UNCServer " + drive + ", try to use UNC.");
                                        IUncAuthenticator auth = new RendavanUNCAuthenticator();
                                        auth.Connect(drive);
                                    }
                                }
                                else if (!Directory.Exists(Path.GetDirectoryName(ServerPath)))
                                {
                                    // Without the connector, a directory that cannot be seen
                                    // triggers a UNC connection attempt on it.
                                    rendavanLogger.Logger.Log(Level.ERROR, "Can not open " + ServerPath + ", try to use UNC.");
                                    IUncAuthenticator auth = new RendavanUNCAuthenticator();
                                    auth.Connect(Path.GetDirectoryName(ServerPath));
                                }
                                // The first installer file found missing ends the check and marks
                                // the update as not connected. The remaining files are not
                                // examined.
                                if (UNCAuthenticator.ConnectFromConnector && !UNCAuthenticator.ConnectFromMapDrv)
                                {
                                    UNCRemoting.Connector conn = UNCAuthenticator.UNCConnector;
                                    conn.DoEvent(UNCRemoting.UNCAction.CheckFileOrFolderExist, ServerPath);
                                    UNCRemoting.GeneralStatus status = (UNCRemoting.GeneralStatus)conn.Current;
                                    connected = status.IsSuccess;
                                    if (!connected)
                                    {
                                        rendavanLogger.Logger.Log(Level.ERROR, "Can not open " + ServerPath + " with UNCServer.");
                                        break;
                                    }
                                }
                                else if (!File.Exists(ServerPath))
                                {
                                    connected = false;
                                    rendavanLogger.Logger.Log(Level.ERROR, "Can not open " + ServerPath);
                                    break;
                                }
                            }
                            if (connected)
                            {
                                u.RepositoryType = RepositoryTypes.LOCAL;
                            }
                            else
                            {
                                // When the files are not reachable, the update can still qualify
                                // as PRELOAD. For a Full install the INF file is checked;
                                // otherwise the install command is checked.
                                InstallCommands ic = u.GetInstallCommands;
                                if (ic != null)
                                    if (u.Package.Install.Type == InstallType.Full)
                                        installCommand = ic.InfFile;
                                    else
                                        installCommand = ic.InstallCommand;

                                // Changes the working directory of the whole process to the server
                                // URL, so that relative names tested in CmdFileExist resolve
                                // against the repository. It is not restored afterwards.
                                System.Environment.CurrentDirectory = u.ServerURL;
                                if (CmdFileExist(installCommand))
                                    u.RepositoryType = RepositoryTypes.PRELOAD;
                                else
                                    throw new Exception("Error validating the update with local path = " + u.LocalPath + "  and file name = " + u.FileName + ", the update is not LOCAL or PRELOAD.");
                            }
                        }
                    }

                    // Only updates that got this far are staged. The descriptor is copied into a
                    // folder named by the update Id, overwriting any earlier copy.
                    Directory.CreateDirectory(SESSION + "\\tvsutemp\\" + u.Id);
                    File.Copy(u.LocalPath + u.FileName, SESSION + "\\tvsutemp\\" + u.Id + "\\" + u.FileName, true);
                    u.XMLFileSize = up.XMLFileSize;
                    // LocalPath is pointed at the staged copy, so later processes read the
                    // descriptor from the session folder.
                    u.LocalPath = SESSION + "tvsutemp\\" + u.Id + "\\";
                    this.updatesResponse.Add(u);
                    dataBase.Add(u);
                }
                catch (Exception e)
                {
                    
                    this.rendavanLogger.Logger.Log(Level.ERROR, "Getting the file " + e.Message);
                    // The check compares the exact message text. Any other connection failure is
                    // only logged and skipped.
                    if (e is Telrevex.UNC_Authenticator.ConnectionFailureException && e.Message == "Unable to access local repository")
                        throw e;
                }
            }
        }

        /// <summary>
        /// Compares each name with its lower-case form using a case-sensitive comparison, and only
        /// rewrites names that differ. The info message is logged once for every element renamed,
        /// and a null list is only logged.
        /// </summary>
        private void RenameFiles(FileList list)
        {
            if (list != null)
            {
                foreach (FileElement files in list)
                {
                    if (string.Compare(files.Name, files.Name.ToLower(), false) != 0)
                    {
                        files.Name = files.Name.ToLower();
                        rendavanLogger.Info("Renaming the files: " + list.Type.ToString() + " successfully.");
                    }
                }
            }
            else
            {
                rendavanLogger.Info("The list is not exist.");
            }
        }

		/// <summary>
		/// Only raises the flag; Start throws UserCancelException when it next begins an update.
		/// </summary>
		public override void Cancel()
		{
			cancel = true;
		}
		
		/// <summary>
		/// Splits on spaces and commas and tests the first token as written and with .exe, .com and
		/// .bat appended. It then tests each later token as a file name. For example, "setup -s"
		/// checks setup, setup.exe, setup.com and setup.bat, then "-s". Relative names resolve
		/// against the current directory that Start set.
		/// </summary>
		private bool CmdFileExist(string cmdLine)
		{
			char[] sep = new char[]{' ',','};
			string[] cmds = cmdLine.Split(sep);
			string exeFile = string.Format("{0}.exe", cmds[0]);
			string comFile = string.Format("{0}.com", cmds[0]);
			string batFile = string.Format("{0}.bat", cmds[0]);
			//Support the situation that the command line starts with ".\"
			if(File.Exists(cmds[0]) || File.Exists(exeFile) || File.Exists(comFile) || File.Exists(batFile))
				return true;
			//Support multi-command line
			else if(cmds.Length>1)
			{
				for(int k=1; k<cmds.Length; k++)
					if(File.Exists(cmds[k]))
						return true;
			}
			return false;
		}
                
		/// <summary>
		/// Get the system properties and the applicable updates
		/// </summary>	
		public static void Main()
		{
			// Fetches the system properties first, then the applicable updates with both arguments
			// null.
			SuSdk p_SESSION = SuSdk.Instance;
			p_SESSION.GetSystemProperties();
			p_SESSION.GetApplicableUpdates(null, null);
		}
		#endregion
	}
}
