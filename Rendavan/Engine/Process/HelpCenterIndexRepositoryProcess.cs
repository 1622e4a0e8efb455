/*
 * Indexes a HelpCenter local repository and turns what it finds into candidate updates on the
 * session. PreProcess resolves the configured location into a share name, expanding a leading
 * %XMEDIA% or %ANYDRV% token by probing drives. Start connects to that share, launches Egather on
 * a background thread and fetches descriptors filtered by the environment's MTM, QOS and language.
 * PostProcess maps each descriptor to an Update. The phases must run in that order, because
 * shareName and descriptors are handed between them through fields. Cancel sets a flag that
 * IsFinished checks between steps, aborting with a UserCancelException.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading;

using Rendavan.Beans;
using Rendavan.Egather;
using Rendavan.Environment;
using Rendavan.Sdk.Event;
using Rendavan.Util;
using Rendavan.Util.Log;
using Rendavan.UNC_Authenticator;

using Telrevex.LocalRepositoryDatabase;
using Telrevex.UNC_Authenticator;
using Telrevex.Util;
using Telrevex.Util.Log;
using Telrevex.Helpcenter;
using LocalRepositoryIndexProcessor = Telrevex.Helpcenter.LocalRepositoryIndexProcessor;
using Telrevex.Helpcenter.LocalRepository;
using Telrevex.Helpcenter.Quest;

namespace Rendavan.Engine.Process
{
	/// <summary>
	/// HelpCenter Index Repository class. This class implements the behavior
	/// of a process where the local repository is going to be indexed, and the 
	/// candidate updates are going to be determined.
	/// </summary>
	public class HelpCenterIndexRepositoryProcess: AbstractProcess
	{
		private const string PROCESS_NAME			= "HelpCenterIndexRepositoryProcess";
		private const string GROUP_PROCESS_NAME	= "HelpCenterGroup";
		private const string DOUBLE_SLASH			= @"\\";

		private static EnvironmentManager env		= EnvironmentManager.Instance;
		private static RendavanLogger logger			= RendavanLogger.Instance;
		/// <summary>
		/// Each update's LocalPath is built under this folder, one subfolder per descriptor
		/// directory.
		/// </summary>
		private static string TEMP_FOLDER			= EnvironmentManager.InstallDirectory + "session\\temp\\";
		
		/// <summary>
		/// Set by PreProcess and read by Start and PostProcess; Start throws if it is empty.
		/// </summary>
		private string shareName						= null;
		/// <summary>
		/// Filled by Start and consumed by PostProcess; null or empty yields an empty update list.
		/// </summary>
		private Descriptor[] descriptors				= null;
		private bool finished							= false;
		private IUncAuthenticator unc					= new RendavanUNCAuthenticator();

		/// <summary>
		/// Index and total are only reported through progress events, so a caller can show which
		/// repository of how many is being indexed.
		/// </summary>
		private int indexRep							= -1;
		private int totalReps						= -1;
		private string strRepLocation				= null;
		private searchingFolderDelegate sfolderDelegate = null;
		
		public HelpCenterIndexRepositoryProcess(int nIndex, int nTotal, string strLocation, searchingFolderDelegate sfDelegate)
		{
			indexRep		= nIndex;
			totalReps		= nTotal;
			strRepLocation	= strLocation;
			sfolderDelegate = sfDelegate;
		}

		public HelpCenterIndexRepositoryProcess(){}
		
		/// <summary>
		/// This module is to get Indexing repository process.
		/// </summary>
		public override IEvent progress
		{
			get 
			{
				// A fresh event is built on every read, so each value is a snapshot taken from the
				// static database manager and folder search at that moment.
				SearchLocalProcessEvent evt		= new SearchLocalProcessEvent();
				evt.Progress					= LocalRepositoryDatabaseManager.Progress();
				evt.ProcessName					= processName;
				evt.GroupProcessName			= GroupProcessName;
				evt.indexRep					= indexRep;
				evt.totalReps					= totalReps;
				evt.CurrentLocalRepository		= strRepLocation;
				evt.CurrentSearchingFolder		= RepositoryFolderSearch.CurrentSearchingFolder;

				return evt as IEvent;
			}
		}
		
		/// <summary>
		/// Executes a series of operations before doing the indexing of the local repository.
		/// </summary>
		public override void PreProcess()
		{
			IsFinished();
			
			try
			{
				LocalRepositoryDatabaseManager.Logger = logger.Logger;
				// Any failure here, including the drive search finding nothing, is rewrapped below
				// as a LocalRepositoryDatabaseException.
				shareName = SearchLocalRepository(strRepLocation);
				
				logger.Logger.Log(Level.DEBUG, "'Share name' to use: " + shareName);
				IsFinished();

				// Set delegate to searching folder
				if(sfolderDelegate != null)
				{
					// The delegate is called once with null before it is installed on the static
					// RepositoryFolderSearch, which then reports folders to it during indexing.
					sfolderDelegate(null);
					RepositoryFolderSearch.sfolderDelegate = sfolderDelegate;
				}
			}
			catch (Exception e)
			{
				logger.Logger.Log(Level.ERROR, "It wasn't possible to get the local repository share name, throwing exception...");
				throw new LocalRepositoryIndexProcessor.LocalRepositoryDatabaseException(e.Message, e);
			}
			
			IsFinished();
		}

		/// <summary>
		/// Starts searching the local repository. If the local repository contains the ANYDRV or XMEDIA system variable, 
		/// it starts searching the local repository from a type 2 or 3&5 (if its removable disk)drive.
		/// </summary>
		/// <param name="strOriginalLocation">The local repository original location. If one starts searching from a drive 
		/// to right using the ANYDRV variable, it will be overwritten.</param>
		/// <returns>A string containing the local repository location</returns>
		protected string SearchLocalRepository(string strOriginalLocation)
		{
			string strLocalRepLocation	= strOriginalLocation;
			string strRemoteDisk		= @"%XMEDIA%";
			string strAnyDrive			= @"%ANYDRV%";
			string strFinalLocation		= null;
			
			// Only the copy used for matching is uppercased, so the tokens are recognised in any
			// case, while the non-token path keeps its original spelling.
			strOriginalLocation			= strOriginalLocation.ToUpper();

			if(strOriginalLocation.StartsWith(strRemoteDisk) || strOriginalLocation.StartsWith(strAnyDrive))
			{
				bool drvFound			= false;
				string strRightDirectory = strOriginalLocation;
				
				// Stripping both tokens leaves the path under the drive root; for example
				// "%ANYDRV%\REPO" leaves "\REPO", which is later appended to "D:" to give
				// "D:\REPO".
				strRightDirectory		= strRightDirectory.Replace(strRemoteDisk, "");
				strRightDirectory		= strRightDirectory.Replace(strAnyDrive, "");

				//ANYDRV will go through all assigned drive letters to find XMEDIA 
				bool isAnyDrv			= strOriginalLocation.StartsWith(strAnyDrive) ? true : false;

				if(!isAnyDrv)
					logger.Logger.Log(Level.DEBUG, "The XMEDIA systrem variables is used, the application will start"
						+ " searching the local repository from all removable drives.");
				else
					logger.Logger.Log(Level.DEBUG, "The ANYDRV systrem variables is used, the application will start"
						+ " searching the local repository from all drives.");

				//WMI is not available off Windows: the mounted drives give the same facts
				if (System.Environment.OSVersion.Platform == PlatformID.Unix)
					drvFound = SearchMountedDrives(isAnyDrv, strLocalRepLocation.Substring(strAnyDrive.Length), ref strFinalLocation);
				else
				{
				// DriveType 2 is removable, 3 is local fixed and 5 is compact disc; fixed disks
				// count as removable only if the checks below find a USB or 1394 interface.
				SelectQuery selectQuery		= new SelectQuery("SELECT * FROM Win32_LogicalDisk WHERE DriveType = 2 OR DriveType=3 OR DriveType=5");

				ManagementObjectSearcher searcher	= new ManagementObjectSearcher(selectQuery);

				foreach (ManagementObject drive in searcher.Get()) 
				{
					string strDeviceId		= drive["DeviceID"].ToString().Trim();

					if(strDeviceId.Length == 0)
						continue;

					bool isRemovableHD = false;
					if(drive["DriveType"].ToString() == "3")
					{
						// Walks logical disk to partition to physical drive, so a fixed-letter
						// disk plugged in over USB or 1394 is still treated as removable media.
						foreach(ManagementObject partition in new ManagementObjectSearcher("ASSOCIATORS OF {Win32_LogicalDisk.DeviceID='" + drive["DeviceID"] + "'} WHERE AssocClass = Win32_LogicalDiskToPartition").Get()) 
						{
							foreach (ManagementObject disk in new ManagementObjectSearcher("ASSOCIATORS OF {Win32_DiskPartition.DeviceID='" + partition["DeviceID"] + "'} WHERE AssocClass = Win32_DiskDriveToDiskPartition").Get()) 
							{
								if(disk["InterfaceType"].ToString().ToUpper() == "USB" || disk["InterfaceType"].ToString().ToUpper() == "1394")
								{
									isRemovableHD = true;
									break;
								}
							}
							if(isRemovableHD)
								break;
						}
					}
					else
						isRemovableHD = true;

					try
					{
						// With ANYDRV every listed drive is tried; with XMEDIA only those judged
						// removable. The first drive whose path returns at least one descriptor
						// wins.
						if(isAnyDrv || isRemovableHD)
						{
							strFinalLocation	= strDeviceId + strRightDirectory;
							Descriptor[] arrDescriptors = 
								LocalRepositoryDatabaseManager.GetDescriptors(strFinalLocation, null, null, null, null, true);
							
							if ((arrDescriptors != null) && (arrDescriptors.Length > 0))
							{
								drvFound				= true;
								break;
							}
						}
					}
					catch (Exception  )
					{
					}
				}
				}

				if (drvFound)
					//If a drive was found, overwrite the original location by the new local repository location, found in
					//the drives that were searched.
					strLocalRepLocation		= strFinalLocation;
				else
				{
					string strMessage		= "";

					if(strOriginalLocation.StartsWith(strRemoteDisk))
						strMessage			= "All removable disks ";
					else
						strMessage			= "All local disks ";
 
					strMessage				+= "didn't have the valid local repository, " +
						" an exception is going to be thrown";
					
					logger.Logger.Log(Level.ERROR, strMessage);
					throw new LocalRepositoryIndexProcessor.LocalRepositoryDatabaseException(strMessage);
				}
			}
				
			return strLocalRepLocation;
		}

		/// <summary>
		/// Searches the local repository on the mounted drives (fixed drives only with ANYDRV).
		/// </summary>
		private bool SearchMountedDrives(bool isAnyDrv, string strRightDirectory, ref string strFinalLocation)
		{
			foreach (System.IO.DriveInfo drive in System.IO.DriveInfo.GetDrives())
			{
				bool isRemovable = drive.DriveType == System.IO.DriveType.Removable || drive.DriveType == System.IO.DriveType.CDRom;
				if (!(isRemovable || isAnyDrv && drive.DriveType == System.IO.DriveType.Fixed))
					continue;
				try
				{
					// Trailing slashes are trimmed from the mount name so the remaining path can
					// be appended directly.
					strFinalLocation = drive.Name.TrimEnd('/') + strRightDirectory;
					Descriptor[] arrDescriptors = 
						LocalRepositoryDatabaseManager.GetDescriptors(strFinalLocation, null, null, null, null, true);
					if ((arrDescriptors != null) && (arrDescriptors.Length > 0))
						return true;
				}
				catch (Exception  )
				{
				}
			}
			return false;
		}

		/// <summary>
		/// The process once the indexing of the local repository has been completed.
		/// </summary>
		public override void PostProcess()
		{
			IsFinished();

			ArrayList response = new ArrayList();
			// An empty list is still stored so the session always receives a response.
			if(descriptors == null || descriptors.Length == 0)
				session.UpdateResponse = response;
			else
			{
				for(int i = 0; i < descriptors.Length; i++)
				{
					IsFinished();
					
					Update update = new Update();
					Descriptor descriptor = descriptors[i];
					try
					{
						// The server URL is the share without a trailing backslash plus the
						// descriptor URL up to its last backslash; share "\\srv\rep\" and URL
						// "\pkg\a.exe" give "\\srv\rep\pkg\".
						update.ServerURL	= (shareName.EndsWith("\\")?shareName.Substring(0,shareName.Length-1):shareName)
							+ descriptor.Url.Substring(0, descriptor.Url.LastIndexOf("\\") + 1);
						update.FileName		= descriptor.FileName;
						update.RepositoryLocation = strRepLocation;
						string strLocalPath = descriptor.Url;
						string [] arrtStr = strLocalPath.Split('\\');
						int count = arrtStr.Length;
						// The second-last path segment names the temp subfolder; for "\pkg\a.exe"
						// the local path is TEMP_FOLDER + "pkg\". A URL without backslashes splits
						// into one element, so this index throws and the update is logged and
						// skipped.
						update.LocalPath = TEMP_FOLDER + arrtStr[count-2] + "\\";
						logger.Logger.Log(Level.INFO, "Update info-> Url:" + update.ServerURL +
												", File name: " + update.FileName +
												" ,Local path: " + update.LocalPath);

						// The license is hidden only when the descriptor's DisplayLicense field
						// matches "NotDisplay"; otherwise Update keeps its default.
						if (StringUtilities.Compare("NotDisplay", descriptor.DisplayLicense, true))
							update.DisplayLicense = false;

						response.Add(update);
					}
					catch(Exception ex)
					{
						// Failures are caught per descriptor so one malformed entry does not drop
						// the rest of the list.
						logger.Logger.Log(Level.ERROR, "An error occured while processing the current update-> " +
													   update.ServerURL + update.FileName, ex);
					}
				}
			
				IsFinished();
				session.UpdateResponse = response;
			}
		}

		public override void Start()
		{
			IsFinished();
			_Start();
			IsFinished();
		}

		/// <summary>
		/// Contains the indexing local repository logic.
		/// </summary>
		private void _Start()
		{
			try
			{
				// Precondition: PreProcess must have set shareName, since a null value makes this
				// check itself throw.
				if(shareName.Trim() != string.Empty)
				{
					IsFinished();
				
					// The share connection must be open before descriptors are read from it, and
					// the finally block releases it whatever happens.
					unc.Connect(shareName);
					// Egather runs on its own thread, so gathering overlaps the descriptor query
					// instead of delaying it.
					ThreadStart starter = new ThreadStart(LaunchEgather);
					Thread worker = new Thread(starter);

					IsFinished();
					
					worker.Name = "Rendavan.Engine.Process.HelpCenterIndexRepositoryProcess._Start()";
					worker.Start();
					
					IsFinished();
				
					LocalRepositoryDatabaseManager.Logger = logger.Logger;
					// A five-character MTM is passed whole; any other length is cut to its first
					// four characters, so a seven-character value sends only four.
					if(env.MTM.Length == 5)
						descriptors = LocalRepositoryDatabaseManager.GetDescriptors(shareName, env.MTM, env.QOS, env.QOSLang, "");
					else
						descriptors = LocalRepositoryDatabaseManager.GetDescriptors(shareName, env.MTM.Substring(0,4), env.QOS, env.QOSLang, "");
					
					IsFinished();
				}
				else
					//Throw an exception if the repository location is empty, since there is no share to use.
					throw new ConnectionFailureException("An empty string was provided for the repository location, it is not possible to connect to such share");
			}
			catch(Exception ex)
			{
				logger.Logger.Log(Level.ERROR, "An enception ocurred while getting the candidate updates list from the local repository");
				// Errors are logged here and passed on to the caller, so the process still fails
				// visibly.
				throw ex;
			}
			finally
			{
				unc.Disconnect();
			}
		}	

		public override string processName
		{
			get { return PROCESS_NAME; }
		}
		
		public override string GroupProcessName
		{
			get { return GROUP_PROCESS_NAME;}
		}

		/// <summary>
		/// Runs on the worker thread started by _Start; reading EgatherManager.Egather does the
		/// gathering, and any failure is logged rather than rethrown so indexing is not
		/// interrupted.
		/// </summary>
		private void LaunchEgather()
		{
			logger.Logger.Log(Level.DEBUG,"Launching Egather");

			try
			{
			EgatherParser eg = EgatherManager.Egather;
			}
			catch (Exception e)
			{
				logger.Logger.Log(Level.ERROR, "Egather failed, it is run again by the applicability rules", e);
			}
		}

		/// <summary>
		/// Cancellation is cooperative: it only sets the flag, and the work stops at the next
		/// IsFinished check.
		/// </summary>
		public override void Cancel()
		{
			this.finished = true;
		}

		/// <summary>
		/// Called between steps in every phase, so a cancel takes effect at the next step boundary
		/// rather than mid-call.
		/// </summary>
		private void IsFinished()
		{
			if(finished)
				throw new UserCancelException("HelpCenter Index Repository Process cancelled.");
		}
		
		/// <summary>
		/// Runs the three phases in their required order against a new Session, then waits for
		/// console input before exiting.
		/// </summary>
		public static void Main()
		{
			HelpCenterIndexRepositoryProcess hid = new HelpCenterIndexRepositoryProcess();
			hid.session = new Session();
			hid.PreProcess();
			hid.Start();
			hid.PostProcess();			
			Console.ReadLine();
		}
	}
}
