/*
 * Runs the session's update files through one file downloader as an engine process. PreProcess
 * loads the list from GetUpdatesList and sets the downloader's logger, UNC authenticator and block
 * size. In the APPLICABILITY state it also sorts the files into local, HTTP and share lists by
 * repository location. Start then downloads each non-empty list in turn, setting the static
 * UNCAuthenticator connect flags first. In other states it runs the whole list once. Progress and
 * byte counts come straight from the downloader.
 */
using System;
using System.Collections;

using Rendavan.Beans;
using Rendavan.Engine;
using Rendavan.Engine.DataBaseExceptions;
using Rendavan.Sdk.Event;
using Rendavan.Util.Log;

using Telrevex.FileDownloader;
using Telrevex.UNC_Authenticator;
using Telrevex.Util;
using Telrevex.Util.Log;

using Rendavan.Util;//para el test
using System.Threading;//para el test
using System.IO;//para el test

namespace Rendavan.Engine.Process {
	public class IndexRepositoryDownloaderProcess : AbstractDownloaderProcess {	

		#region Internals
		private const string PROCESS_NAME = "IndexRepositoryDownloaderProcess";
		/// <summary>
		/// One downloader serves every batch; Start replaces its FileToDownloadBeanList before each
		/// run, so that property holds whichever batch ran last.
		/// </summary>
		private Telrevex.FileDownloader.IndexRepositoryDownloader downloader;
        private string strRepLocation = null;
        /// <summary>
        /// Filled only by PreProcess and never cleared, so calling PreProcess twice on one instance
        /// adds every file a second time.
        /// </summary>
        private IList localList = new ArrayList();
        private IList helpCenterList = new ArrayList();
        private IList shareList = new ArrayList();

        
		public IndexRepositoryDownloaderProcess() {
			downloader = new Telrevex.FileDownloader.IndexRepositoryDownloader();
		}

        public IndexRepositoryDownloaderProcess(string strLocation) {
            strRepLocation = strLocation;
            downloader = new Telrevex.FileDownloader.IndexRepositoryDownloader();
        }
		#endregion
		
		#region Overriden
		public long TotalBytes {
			get {
				return downloader.TotalBytes;
			}
		}
		
		public long DownloadedBytes {
			get {
				return downloader.DownloadedBytes;
			}
		}
		
		public long RemainingBytes {
			get {
				return downloader.RemainingBytes;
			}
		}
		
		/// <summary>
		/// Builds a new event on every read from the downloader's current progress and the process
		/// and inherited group names.
		/// </summary>
		public override IEvent progress {
			get {
				CommonProcessEvent cpe = new CommonProcessEvent();
				cpe.Progress = downloader.Progress;
				cpe.ProcessName = processName;
                cpe.GroupProcessName = GroupProcessName;
				return cpe;
			}
		}
		
		public override void PreProcess(){        				
			downloader.FileToDownloadBeanList = GetUpdatesList();
			
            // Start checks the same state, so the lists built here are used only in APPLICABILITY.
            if (session.SessionState == Session.State.APPLICABILITY) {
                for (int i = 0; i < downloader.FileToDownloadBeanList.Count; i++) {
                    // This local hides the field of the same name. Two leading backslashes send a
                    // file to shareList. An http start in any case, https included, sends it to
                    // helpCenterList. Anything else, such as C:\repo, goes to localList. A null
                    // location throws here.
                    String strRepLocation = ((FileToDownloadBean)downloader.FileToDownloadBeanList[i]).RepositoryLocation;
                    if (strRepLocation.StartsWith("\\\\"))
                        shareList.Add(downloader.FileToDownloadBeanList[i]);
                    else if (strRepLocation.ToLower().StartsWith("http"))
                        helpCenterList.Add(downloader.FileToDownloadBeanList[i]);
                    else
                        localList.Add(downloader.FileToDownloadBeanList[i]);
                }
            }

            // Restores the full list after sorting, which the single-batch branch of Start
            // downloads.
            downloader.FileToDownloadBeanList = GetUpdatesList();

            downloader.Logger = logger.Logger;
    		downloader.Authenticator = new Rendavan.UNC_Authenticator.RendavanUNCAuthenticator();
			
			try {
				// A missing, non-numeric or out-of-range setting is logged, and the downloader
				// keeps its own block size.
				downloader.BlockSize = int.Parse(em.LocalRepositoryBlockSize);
			} catch (Exception ex) {
				logger.Logger.Log(Level.SEVERE, "An error ocurred while getting values from the Environment Manager. The default values will be used for the downloads", ex);
			}           
		}
		
		public override void PostProcess() {
			session.UpdateResponse = session.UpdateRequest;
			logger.Logger.Log(Level.INFO, "UpdateResponse has the results of UpdateRequest in PostProcess");
		}
		
		public override void Start(){
            if (session.SessionState == Session.State.APPLICABILITY)
            {
                if (this.localList != null && this.localList.Count > 0)
                {
                    // The connect flags are static, so they are cleared before each non-share
                    // batch to undo any value set earlier.
                    UNCAuthenticator.ConnectFromConnector = false;
                    UNCAuthenticator.ConnectFromMapDrv = false;
                    downloader.FileToDownloadBeanList = localList;
                    downloader.StartDownLoader();
                }
                if (this.helpCenterList != null && this.helpCenterList.Count > 0)
                {
                    UNCAuthenticator.ConnectFromConnector = false;
                    UNCAuthenticator.ConnectFromMapDrv = false;
                    downloader.FileToDownloadBeanList = helpCenterList;
                    downloader.StartDownLoader();
                }
                if (this.shareList != null && this.shareList.Count > 0)
                {
                    bool bFlag = false;
                    // One connect mode for the whole share batch, decided by the first share's
                    // location only. A true entry in ConnectStatusTable turns ConnectFromConnector
                    // on. No table, an empty table, a missing key or false leaves both flags off.
                    // A stored value that is not a bool makes the cast throw.
                    if (UNCAuthenticator.ConnectStatusTable != null && UNCAuthenticator.ConnectStatusTable.Count > 0
                        && UNCAuthenticator.ConnectStatusTable.Contains(((FileToDownloadBean)this.shareList[0]).RepositoryLocation))
                        bFlag = (bool)UNCAuthenticator.ConnectStatusTable[((FileToDownloadBean)this.shareList[0]).RepositoryLocation];
                    if (bFlag)
                    {
                        UNCAuthenticator.ConnectFromConnector = true;
                        UNCAuthenticator.ConnectFromMapDrv = false;
                    }
                    else
                    {
                        UNCAuthenticator.ConnectFromConnector = false;
                        UNCAuthenticator.ConnectFromMapDrv = false;
                    }
                    downloader.FileToDownloadBeanList = shareList;
                    downloader.StartDownLoader();
                }
            }else
                if (downloader.FileToDownloadBeanList != null && downloader.FileToDownloadBeanList.Count != 0) {
                    logger.Logger.Log(Level.INFO, "Starting Process IndexRepositoryDownloader");
				                    downloader.StartDownLoader();
                    // Throws UserCancelException whenever the downloader reports Finished, so the
                    // caller sees the end of this run as a cancellation.
                    IsFinished();
                }
		}
		
		public override void Cancel(){
			logger.Logger.Log(Level.INFO, "The Downloading was cancelled ");
			downloader.Cancel();			
		}
		
		public void IsFinished(){
			if (downloader.Finished)
				throw new UserCancelException();
		}
		
        public override string processName {
			get{
				return PROCESS_NAME;
			}
		}
		#endregion
		
		#region Test Methods
		/// <summary>
		/// Five TO_INSTALL updates, doc0.txt to doc4.txt, sharing one server path, each with its
		/// own local path.
		/// </summary>
		static IList getAnUpdatesList() {
			Update[] updates = new Update[5];
			
			for (int i = 0; i < 5; i++) {
				Update update = new Update();
        update.ServerURL = "\\\\203.0.113.10\\shared\\testuser\\";
				update.FileName = "doc" + i + ".txt";
				update.LocalPath = "C:\\Documents and Settings\\user\\My Documents\\localRepository\\doc" + i + ".txt";
				update.Status = UpdateStatus.TO_INSTALL;
					
				updates[i] = update;
			}
			
			ArrayList list = new ArrayList(updates);
			
			return list;
		}
		
		/// <summary>
		/// 
		/// </summary>
		/// <param name="args"></param>
		public static void Main(string[] args){
			IndexRepositoryDownloaderProcess irdp = new IndexRepositoryDownloaderProcess();
			
			Session session = new Session();
			session.UpdateRequest = getAnUpdatesList();	
            
			irdp.session = session;
			// CANDIDATE skips the sorting step, so Start takes the single-batch branch.
			irdp.session.SessionState = Session.State.CANDIDATE;
			
			irdp.PreProcess();
			// Start runs on a worker thread while ProgressClass blocks this thread, calling Cancel
			// about every 970 ms.
			Thread t = new Thread(new ThreadStart(irdp.Start));
			t.Start();
			
			ProgressClass pf = new ProgressClass(irdp);
		}
		#endregion
	}
}
