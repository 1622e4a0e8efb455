/*
 * Installs the updates handed over through the session one at a time and records each status
 * change in the database. PreProcess copies the request into InstallUpdates and keeps the unsorted
 * array in tempUpds. It then sorts InstallUpdates with OrderOfInstallProcessor and marks the
 * updates pending. Start first marks updates whose files are missing or fail their CRC as download
 * failed, then installs the rest and marks the deferred ones. PostProcess turns updates in
 * tempUpds still at PICK_LIST into failures and returns tempUpds plus the deferred list. The
 * progress getter reads totalInstall, currentInstaller and progressBeforeInstalling, which the
 * install loop keeps updating.
 */
using System;
using System.IO;
using System.Collections;
using System.Diagnostics;

using Telrevex.FileDownloader;
using Telrevex.Util.Log;
using Telrevex.XmlPackageProcessor;

using Rendavan.Beans;
using Rendavan.Coreq;
using Rendavan.Egather;
using Rendavan.Environment;
using Rendavan.GenericPackageInstaller;
using Rendavan.Gui.Util;
using Rendavan.Gur;
using Rendavan.Util;
using Rendavan.Sdk.Event;
using Rendavan.Util.Log;
using Rendavan.Environment;


namespace Rendavan.Engine.Process
{
	/// <summary>
	/// Summary description for PackageInstallerProcess.
	/// </summary>
	public class PackageInstallerProcess : AbstractProcess
	{
		/// <summary>
		/// Builds a new InstallProcessEvent on every read, combining the preprocessing points, the
		/// share of updates already installed and the running installer's own progress.
		/// </summary>
		public override IEvent progress
		{
			get
			{
				InstallProcessEvent evt = new InstallProcessEvent();
				evt.CurrentDescriptionInstalling = currentUpdateName;
				evt.CurrentUpdateInstalled = totalInstall;
				evt.TotalUpdatesToInstall = this.CountUpdateToShow(this.InstallUpdates);
				evt.ProcessName = this.ProcessName;
				evt.GroupProcessName = this.groupProcessName;			

				int installerProgress = 0;
				if(currentInstaller != null)
				installerProgress= currentInstaller.Progress;
			
				if(InstallUpdates != null && InstallUpdates.Count > 0)
				{
					// Integer division, so the running installer adds only its progress divided by
					// the number of updates to install.
					int currentUpdateProgress = installerProgress / InstallUpdates.Count;  //la contribucion del actual instalador al progreso total
					// totalInstall already counts the update being installed, so subtracting one
					// credits only those before it, and zero means none has started. Example: 4
					// updates, totalInstall 2, installer at 60 and progressBeforeInstalling 10
					// give 20 + 15 + 10 = 45.
					int installProgress = totalInstall == 0? 0:(int)(  ((totalInstall-1) * 80.0)/( InstallUpdates.Count )   ) ;  //el progreso por el numero de actulizaciones intaladas
					evt.Progress = installProgress + currentUpdateProgress + progressBeforeInstalling;  //contribucion del la instalacion de actualizaciones + la instalacion de la actualizacion actual + el progreso en el preproceso
				}
				else
					evt.Progress = progressBeforeInstalling;

				Console.WriteLine("+++++++++++++++++++++Progress: "+evt.Progress);
				return evt;
			}
		}

		/// <summary>
		/// Const That represents the run once key
		/// </summary>
		private static readonly string RUN_ONCE								= @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Run\";


		/// <summary>
		/// Const representing to ContinueAfterReboot key
		/// </summary>
		private static readonly string CONTINUE_AFTER_REBOOT = "ContinueAfterReboot";
				 


		/// <summary>
		/// Const for RENDAVAN path
		/// </summary>
		private static readonly string RENDAVAN = "Rendavan.exe CONTINUEINSTALL";  



		/// <summary>
		/// Const for SHOWGUI
		/// </summary>
		private static readonly string SHOWGUI = " SHOWGUI";


		//Just for debbuging
		public static void Main(){
			// Writes and then removes the restart entry twice, exercising WriteInRegistry and
			// CleanRegistry against the install directory.
			PackageInstallerProcess pack = new PackageInstallerProcess();
			pack.WriteInRegistry();
			pack.CleanRegistry();


			pack.WriteInRegistry();
			pack.CleanRegistry();
			
		}

		public override string GroupProcessName
		{
			get
			{
				return groupProcessName;
			}
		}

		public override string processName
		{
			get
			{
				return ProcessName;
			}
		}
		
		public PackageInstallerProcess():base()
		{
		}
		


		public override void PreProcess()
		{
			database = DataBase.Instance;

			// Each of the three steps here adds 2 points, giving 6 of the 10 points counted before
			// any install.
			progressBeforeInstalling += 2; 
			//Get the packages that will be installed

			if ( this.session.UpdateRequest !=null )
			{
				InstallUpdates = new ArrayList(this.session.UpdateRequest);
				// Keeps the request order before sorting, because PostProcess builds the response
				// from this array rather than from the sorted list.
				tempUpds = InstallUpdates.ToArray(typeof(Update)) as Update[];
				OrderOfInstallProcessor coreq = new OrderOfInstallProcessor();
				// InstallNewUpdates walks the updates in the order OrderOfInstallProcessor
				// returns.
				Update[] sorted = coreq.ProcessUpdates(InstallUpdates.ToArray(typeof(Update)) as Update[]);
				InstallUpdates = new ArrayList(sorted);

			}
			else
				logger.Logger.Log(Level.INFO,  "No updates to install" );

			progressBeforeInstalling += 2; 
			//Get the packages that will be deferred
			if(this.session.DeferredUpdates!= null)
				DeferredUpdates =new ArrayList(this.session.DeferredUpdates);
			else
				logger.Logger.Log(Level.INFO,  "No updates to defer");

			// Must come after InstallUpdates is filled, since it works on that list and does
			// nothing when it is null.
			ChangePendingStatus();

			progressBeforeInstalling += 2; 
		}

		public override void PostProcess()
		{
			ArrayList response = new ArrayList();

			if(tempUpds != null)
			{
				if( tempUpds.Length > 0 )
				{
					// Any update whose Status is still PICK_LIST is reported as INSTALL_FAILED in
					// the response; only the in-memory status changes here.
					foreach( Update upd in tempUpds )
						if(upd.Status == UpdateStatus.PICK_LIST)						
							upd.Status = UpdateStatus.INSTALL_FAILED;
				}
				response.AddRange( tempUpds );
			}
			
			if(DeferredUpdates != null)
				response.AddRange(this.DeferredUpdates);            

			this.session.UpdateResponse = response;

			// Removes the session's temporary download folder once the response is set.
			Tools.CleanupRepositorySession( this.SessionFolder + @"\tvsutemp\");
		}

		public override void Start()
		{
			progressBeforeInstalling += 2; 
			//change status for download failed updates
			ChangeDownloadFailedUpdates(InstallUpdates);
			ChangeDownloadFailedUpdates(DeferredUpdates);

			//Install updates
			if(InstallUpdates != null)
				InstallNewUpdates();
				
			if(DeferredUpdates != null)
				ChangeDeferredStatus();
		}

		
		/// <summary>
		/// Skips preload updates. For every other update it checks each installer file first at its
		/// path with the tvsutemp segment removed, then at its original path. The first file found
		/// at neither with a matching CRC marks the update DOWNLOAD_FAILED in memory and in the
		/// database and ends the check. Unless some file was found only at its tvsutemp path, the
		/// update's LocalPath also loses that segment.
		/// </summary>
		private void ChangeDownloadFailedUpdates( ArrayList list)
		{
			string localPath = "";
			bool bTempFolder = false;
			if (list != null)
			{
				foreach (Update update in list)
				{
					localPath = "";
					bTempFolder = true;
					if(update.RepositoryType == RepositoryTypes.PRELOAD)
						continue;

					foreach (FileToDownloadBean ftd in update.GetInstallerFiles())
					{
						// When the path has no tvsutemp, localPath is not replaced. For the first
						// such file it is the empty string, File.Exists returns false and only the
						// original path decides.
						if(ftd.LocalPath.IndexOf("tvsutemp") >=0)
							localPath = ftd.LocalPath.Replace(@"\tvsutemp","");
						if(!File.Exists(localPath) || !StringUtil.CheckFileCRC(localPath,ftd.CRC) )
						{
							if(!File.Exists(ftd.LocalPath) || !StringUtil.CheckFileCRC(ftd.LocalPath,ftd.CRC))
							{
								update.Status = UpdateStatus.DOWNLOAD_FAILED;
								update.InstallDate = DateTime.Now.Ticks;
								database.ChangeStatus(update,UpdateStatus.DOWNLOAD_FAILED);
								logger.Logger.Log(Level.INFO,  string.Format("The update {0} download failed, the file {1} does not exist or the file's CRC is incorrect..",update.Title, update.LocalPath));
								break;
							}
							else
								bTempFolder = false;
						}
					}
					if(bTempFolder && update.LocalPath.IndexOf("tvsutemp") >=0)
						update.LocalPath = update.LocalPath.Replace(@"\tvsutemp","");
				}//foreach
			}//if
		}//end function

		public override void Cancel(){
			
			// Only sets a flag. InstallNewUpdates reads it before each update it would install, so
			// the update already running finishes first.
			CANCELED = true;

		}

		private void SaveStatus()
		{
			logger.Info( "Saving status of the updates for the reboot" );
						
			DataBase database = DataBase.Instance;

			// Marks every update from rebootIndex to the end as INSTALL_AFTER_REBOOT. For example,
			// with 5 updates and rebootIndex 2, the entries at 2, 3 and 4 are marked.
			for(int i=rebootIndex ;  i < InstallUpdates.Count ;i++)
			{

				Update update = (Update)InstallUpdates[i];
				database.ChangeStatus(update,UpdateStatus.INSTALL_AFTER_REBOOT);
			}
		}

		private void WriteInRegistry(){
			//Necessary for the registry.exe tool
			System.Environment.CurrentDirectory = EnvironmentManager.InstallDirectory;

			logger.Info( "Writing in the registry the key necessary for start ConinueAfterReboot module" );

			int result;
			// Adds a ContinueAfterReboot value under the Run key whose data starts the program
			// with CONTINUEINSTALL, plus SHOWGUI when the package came from the user.
			if(EnvironmentManager.PackageFromUser)
				result = RegistryUtil.ExecuteRegistryOperation("/add /path " +
					RUN_ONCE + " /key " + CONTINUE_AFTER_REBOOT + " /value " +
					EnvironmentManager.InstallDirectory + RENDAVAN + SHOWGUI + " /type sz");				
			else
				result = RegistryUtil.ExecuteRegistryOperation("/add /path " +
					RUN_ONCE + " /key " + CONTINUE_AFTER_REBOOT + " /value " +
					EnvironmentManager.InstallDirectory + RENDAVAN + " /type sz");				

		}

		private void CleanRegistry()
		{
			System.Environment.CurrentDirectory =  EnvironmentManager.InstallDirectory;

			logger.Info( "Cleaning the registry" );
			
			// Deletes the ContinueAfterReboot entry. It is called after an install fails, because
			// the forced-reboot branch may already have written that entry.
			int result = RegistryUtil.ExecuteRegistryOperation("/delete /path " +
				RUN_ONCE + " /key " + CONTINUE_AFTER_REBOOT + " /value " +
				EnvironmentManager.InstallDirectory + RENDAVAN + " /type sz");						
		}

		/// <summary>
		/// Keeps INSTALL_FAILED updates failed and stamps their install date; every other update to
		/// install becomes INSTALL_PENDING in the database.
		/// </summary>
		private void ChangePendingStatus(){
			if(InstallUpdates != null){
				foreach(Update update in InstallUpdates){
					if (update.Status == UpdateStatus.INSTALL_FAILED)
					{
						database.ChangeStatus(update, UpdateStatus.INSTALL_FAILED);
						update.InstallDate = DateTime.Now.Ticks;
						database.ChangeInstallDate(update);
					}
					else
						database.ChangeStatus(update, UpdateStatus.INSTALL_PENDING);
				}
			}			
		}

		/// <summary>
		/// Marks deferred updates DEFERRED with the current time, skipping those whose download
		/// failed and those whose co-requisite chain contains a failed download or install.
		/// </summary>
		private void ChangeDeferredStatus(){
			foreach(Update update in DeferredUpdates){
				if(update.Status == UpdateStatus.DOWNLOAD_FAILED)
					continue;

				if (update != null && update.Detector != null && this.CoreqInstallFailed(update.Detector.CoreqUpdates))
				{
					continue;
				}

				database.ChangeStatus(update , UpdateStatus.DEFERRED);
				update.DeferredDate = DateTime.Now.Ticks;
				update.Status = UpdateStatus.DEFERRED;
			}			
		}

		/// <summary>
		/// Evaluates the update's dependencies with GUR2 from inside the update's folder after
		/// invalidating the Egather data. It returns false when they do not hold or when anything
		/// throws, and the finally block restores the previous current directory.
		/// </summary>
		private bool CheckDependencies(Update update)
		{
			string currentDirectory =  System.Environment.CurrentDirectory;
			
			try
			{
				System.Environment.CurrentDirectory = update.LocalPath;

				EgatherManager.InvalidateEgather();
				GUR2 gur = new GUR2();

				gur.SetXmlDescriptor(update);
				gur.EGatherParser = EgatherManager.Egather;

				if(gur.EvaluateDependencies(false))
				{
					logger.Logger.Log(Level.INFO, "Update " + update.Id + " is applicable.");
					return true;
				}
			}
			catch(Exception ex)
			{
				logger.Logger.Log(Level.INFO, "Update " + update.Id + " is NOT applicable. Error->" + ex.Message);
			}
			finally
			{
				System.Environment.CurrentDirectory = currentDirectory;
			}

			return false;
		}

		/// <summary>
		/// Searches the co-requisites depth first and returns true at the first one, at any depth,
		/// whose status is DOWNLOAD_FAILED or INSTALL_FAILED. Null or empty input gives false.
		/// </summary>
		private bool CoreqInstallFailed(Update[] up)
		{
			bool LInstallFailed = false;
			if (up != null)
			{

				foreach (Update uUpdate in up)
				{
					if (uUpdate.Status == UpdateStatus.DOWNLOAD_FAILED || uUpdate.Status == UpdateStatus.INSTALL_FAILED)
						return true;


					if(uUpdate.Detector.CoreqUpdates != null)
					{
						LInstallFailed = CoreqInstallFailed(uUpdate.Detector.CoreqUpdates);
							
						if( LInstallFailed )
							return true;
					}
				}
			}
			
			return LInstallFailed;
		}
		/// <summary>
		/// Installs each update in sorted order, skipping those already failed. For each one it
		/// moves the files out of tvsutemp, points LocalPath at the session folder, checks
		/// dependencies and co-requisites, runs the installer and records the result. The current
		/// directory changed for the install is restored in the finally block, which also clears
		/// currentInstaller.
		/// </summary>
		private void InstallNewUpdates()
		{
			totalInstall = 0;
			// The last of the five 2-point steps, bringing progressBeforeInstalling to 10 when
			// PreProcess and Start have both run.
			progressBeforeInstalling += 2; 
			for(int i=0; i < InstallUpdates.Count; i++)
			{
				Update oldUpdate = (Update)InstallUpdates[i];

				if(oldUpdate != null && (oldUpdate.Status == UpdateStatus.DOWNLOAD_FAILED || oldUpdate.Status == UpdateStatus.INSTALL_FAILED))
				{
					continue;
				}

				if(CANCELED)
				{
					logger.Logger.Log(Level.INFO,  "Canceling the intallation process ..." );

					// On cancel, every remaining update from the current index on is marked
					// INSTALL_FAILED with the current date, and the loop ends.
					for(; i < InstallUpdates.Count; i++)
					{
						Update updater = InstallUpdates[i] as Update;
						if(updater != null)
						{
							updater.InstallDate = DateTime.Now.Ticks;
							database.ChangeStatus(updater, UpdateStatus.INSTALL_FAILED);		
							database.ChangeInstallDate(updater);
						}
					}

					EgatherManager.InvalidateEgather();

					break;	
				}
				Update photo_update =(Update)InstallUpdates[i];
				// Hidden packages do not count toward totalInstall and clear the shown name,
				// matching TotalUpdatesToInstall, which counts only visible updates.
				if(!photo_update.Package.Hide)
				{
					totalInstall++;
					currentUpdateName = photo_update.Title;
				}
				else
					currentUpdateName = "";

				photo_update.InstallDate = DateTime.Now.Ticks;

				// Moves the tvsutemp folder named by the update Id to the update's own folder
				// under the session folder, replacing any folder already there. Any error in the
				// move is ignored and installation goes on with the new path.
				try
				{
					//Mueve el directorio
					if(photo_update.LocalPath.IndexOf("tvsutemp") != -1 && Directory.Exists(this.SessionFolder +"\\tvsutemp\\" + photo_update.Id))
					{
						if (Directory.Exists(this.SessionFolder + photo_update.Id))
							Directory.Delete(this.SessionFolder + photo_update.Id, true);
						Directory.Move(this.SessionFolder +"\\tvsutemp\\" + photo_update.Id,this.SessionFolder + photo_update.Id);
					}
				}
				catch
				{
				}
				
				database.ChangeUpdatePath(photo_update);
				// From here on, the installer and every later step read the files from the session
				// folder.
				photo_update.LocalPath = this.SessionFolder + photo_update.Id + "\\";
				GenericPackageInstaller.GenericPackageInstaller installer = GenericPackageInstallerFactory.GetInstaller(photo_update);
				currentInstaller = installer;

                if (!CheckDependencies(photo_update))
				{
					logger.Logger.Log(Level.FATAL, "Update " + photo_update.Id + " is not applicable");
					database.ChangeStatus(photo_update, UpdateStatus.INSTALL_FAILED);
				}
				else
				{
					//Shouldn't be necessary but forces the shutdown message it we are in the latest package
					//o if the first one a single package is executed
					if(photo_update.Package.Reboot != null)
						if(photo_update.Package.Reboot.Type == RebootType.REBOOT_FORCED ||
							photo_update.Package.Reboot.Type == RebootType.SHUTDOWN_FORCED)
						{
							// For a forced reboot or shutdown while totalInstall is below the list
							// size, the remaining updates are saved for after the reboot and the
							// relaunch entry is written before installing. For example, index 1
							// gives rebootIndex 2.
							if(totalInstall < InstallUpdates.Count)
							{
								logger.Logger.Log(Level.INFO,  string.Format("********The package has reboot type forced or shutdown********"));
								rebootIndex = i + 1;
								SaveStatus();
								WriteInRegistry();
							}

						}

					string currentDirectory =  System.Environment.CurrentDirectory;
					try
					{
						//Change the current directory
						if(photo_update.RepositoryType == RepositoryTypes.PRELOAD)
							System.Environment.CurrentDirectory = photo_update.ServerURL;
						else
							System.Environment.CurrentDirectory = photo_update.LocalPath;

						// A failed co-requisite fails this update without running its installer;
						// the continue still runs the finally block.
						if (photo_update.Detector.CoreqUpdates != null && this.CoreqInstallFailed(photo_update.Detector.CoreqUpdates))
						{
							CleanRegistry();

							database.ChangeStatus(photo_update, UpdateStatus.INSTALL_FAILED);
							database.ChangeInstallDate(photo_update);
							logger.Logger.Log(Level.INFO, string.Format("Because coreq update installation failed, Update {0} installation failed", photo_update.Title));
							continue;
						}

						//Install
						Rendavan.Util.ExitWindows.BNeedReboot = false;

						if(installer.InstallUpdate())
						{
							database.ChangeStatus(photo_update,UpdateStatus.INSTALL_SUCCESSFUL);
							database.ChangeInstallDate(photo_update);
							logger.Logger.Log(Level.INFO,  string.Format("Update {0} was installed successfully", photo_update.Title));

							if(photo_update.Package.Reboot != null)
								if(photo_update.Package.Reboot.Type == RebootType.REBOOT_FORCED ||
									photo_update.Package.Reboot.Type == RebootType.SHUTDOWN_FORCED)
								{
									// After a successful forced-reboot package the loop stops,
									// leaving the later updates to the reboot path set up above.
									break;					
								}
						}
						else
						{
							Rendavan.Util.ExitWindows.BNeedReboot = false;
							// Removes the relaunch entry, which the forced-reboot branch may have
							// written for this update.
							CleanRegistry();

							database.ChangeStatus(photo_update,UpdateStatus.INSTALL_FAILED);	
							database.ChangeInstallDate(photo_update);
													
							logger.Logger.Log(Level.INFO,  string.Format("Update {0} installation failed", photo_update.Title));
						}
					}
					catch(FileNotFoundException file_ex)//this exception should be in the Generic Installer
					{
						logger.Logger.Log(Level.FATAL,  string.Format("File not found"));
						database.ChangeStatus(photo_update,UpdateStatus.INSTALL_FAILED);
						database.ChangeInstallDate(photo_update);
					}
					catch(Exception ex)
					{
						logger.Logger.Log(Level.FATAL,  string.Format( "Unknown error ocurred while installing {0}", currentUpdateName ), ex);
						database.ChangeStatus(photo_update,UpdateStatus.INSTALL_FAILED);
						database.ChangeInstallDate(photo_update);
					}
					finally
					{

						// Runs after every attempted install, including the co-requisite continue,
						// so the next update sees fresh Egather data and the original directory.
						EgatherManager.InvalidateEgather();

						currentInstaller = null;


						//Reset current directory
						System.Environment.CurrentDirectory = currentDirectory;

					}
				}
			}
		}

		/// <summary>
		/// Counts the updates whose package is not hidden; a null list gives 0.
		/// </summary>
		private int CountUpdateToShow(ArrayList updateList)
		{
			int count = 0;
			if(updateList!=null)
			{
				foreach(Update update in updateList)
					if( !update.Package.Hide )
						count++;
			}
			return count;
		}


		private Rendavan.Util.Log.RendavanLogger logger = Rendavan.Util.Log.RendavanLogger.Instance;
		/// <summary>
		/// Raised in 2-point steps through PreProcess, Start and InstallNewUpdates; the progress
		/// getter adds it to the install share.
		/// </summary>
		private int progressBeforeInstalling = 0;
		private string currentUpdateName = null;
		private bool CANCELED = false;

		/// <summary>
		/// Holds the sorted list from PreProcess. It is null when the session had no request, and
		/// then Start installs nothing.
		/// </summary>
		private ArrayList InstallUpdates = null;
		private ArrayList DeferredUpdates = null;

		private int totalInstall = 0;
		/// <summary>
		/// First index in InstallUpdates that SaveStatus marks for install after a reboot.
		/// </summary>
		private int rebootIndex = 0;
		private DataBase database = null;

		//For sorting
		private Rendavan.Beans.Update[] tempUpds = null;

		/// <summary>
		/// Ends with a backslash, so each update folder is built as SessionFolder + Id.
		/// </summary>
		private string SessionFolder = EnvironmentManager.InstallDirectory + "session\\";
	
		/// <summary>
		/// Set while an update is being installed so that progress can read its Progress, and null
		/// otherwise.
		/// </summary>
		private GenericPackageInstaller.GenericPackageInstaller currentInstaller = null;
		private string groupProcessName = "InstallerGroup";
		private string ProcessName = "PackageInstallerProcess";


		/// <summary>
		/// Const To represent False in DB for FILE_EXISTS
		/// </summary>
		private const bool  FILE_DO_NOT_EXIST = false;
	}
}
