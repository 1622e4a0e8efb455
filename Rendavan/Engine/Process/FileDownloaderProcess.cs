/*
 * Downloads every file bean of the session's updates through a downloader created on first use. It
 * tracks byte progress and lets other threads pause, resume or cancel the download loop.
 * PreProcess collects the updates and beans and sums their sizes with a disk-space check, and
 * Start downloads the beans in order. Pause and Cancel coordinate with Start through two
 * auto-reset events: waitEvent holds the loop while it is paused, and returnEvent lets the pausing
 * or resuming caller wait until the loop has reacted. A repository that throws ConnectException is
 * remembered, and its later beans are skipped but still counted as downloaded.
 */
using System;
using System.Collections;
using System.Threading;
using System.IO;

using Rendavan.Sdk.Event;
using Rendavan.FileDownloader;

using Telrevex.FileDownloader;

using Rendavan.Beans;
using Rendavan.Util;

namespace Rendavan.Engine.Process
{

	public class FileDownloaderProcess : AbstractDownloaderProcess
	{
		private const string PROCESS_NAME = "FileDownloaderProcess";

		IGeneralDownloader idownloader = null;
		IList lstFileToDownloadBean = null;
		IList lstDownloadUpdates = null;

		/// <summary>
		/// downDelegate wraps OnDownload and is what the downloader calls. downDelegate4GUI, when
		/// given, receives the running byte total.
		/// </summary>
		downloadingDelegate downDelegate = null;
		downloadingDelegate downDelegate4GUI = null;

		long TotalBytes = 0;
		/// <summary>
		/// Running total across all beans, built from the differences between successive cumulative
		/// reports for the current bean.
		/// </summary>
		long DownloadedBytes = 0;

		long LastDownloadedBytes = 0;

		bool cancelled = false;
		bool paused = false;
		/// <summary>
		/// True while Start is working on beans rather than waiting; Pause uses it to decide
		/// whether a pause or resume request applies.
		/// </summary>
		bool doingdownload = false;
		AutoResetEvent waitEvent = new AutoResetEvent(false);
		AutoResetEvent returnEvent = new AutoResetEvent(false);
		/// <summary>
		/// Repositories that failed with ConnectException during this Start run, compared
		/// case-insensitively.
		/// </summary>
		IList repositoryList = new ArrayList();
		private bool needCheckCRC = true;

        public FileDownloaderProcess(bool checkCRC) 
            : base() 
        {
            needCheckCRC = checkCRC;
        }

        public FileDownloaderProcess(downloadingDelegate downDelegate, bool checkCRC)
            : base()
		{
            downDelegate4GUI = downDelegate;
            needCheckCRC = checkCRC;
        }

		/// <summary>
		/// For example, 250 of 1000 bytes gives 25. The percentage is capped at 100 and the
		/// remaining bytes are floored at 0, because reported bytes can exceed the summed sizes.
		/// </summary>
		public override IEvent progress
		{
			get 
			{
				DownloadProcessEvent dpe = new DownloadProcessEvent();
				dpe.BytesDownloaded = DownloadedBytes;
				dpe.BytesRemainig = TotalBytes - DownloadedBytes;
                if (dpe.BytesRemainig < 0)
                    dpe.BytesRemainig = 0;

				dpe.ProcessName = processName;
				dpe.GroupProcessName = GroupProcessName;
				dpe.Progress = (int)(((double)DownloadedBytes/(double)TotalBytes)*100);
				if (dpe.Progress > 100)
					dpe.Progress = 100;
				dpe.TotalBytesToDownload = TotalBytes;
				return dpe;
			}
		}

		public override string processName
		{
			get{ return PROCESS_NAME; }
		}

		/// <summary>
		/// Also fixes TotalBytes, which can throw NotEnoughDiskSpace before any download begins.
		/// </summary>
		public override void PreProcess ()
		{
			doingdownload = false;
			downDelegate = new downloadingDelegate(OnDownload);
			lstDownloadUpdates = GetUpdates();
			lstFileToDownloadBean = GetUpdatesList();
			if (lstFileToDownloadBean != null)
				TotalBytes = CalcTotalSize(lstFileToDownloadBean);
		}

		public override void Start ()
		{
			// Does nothing when there are no beans to download.
			if (lstFileToDownloadBean != null && Downloader != null && lstFileToDownloadBean.Count > 0)
			{	
				ClearDisconnectedList();
				int currentBean = 0;
                this.doingdownload = true;
                logger.Info("****The FileDownloaderProcess Start begin-->Bean Count: " + lstFileToDownloadBean.Count);
				for(int k = 0; k < lstFileToDownloadBean.Count; ++k)
				{
                    Telrevex.UNC_Authenticator.UNCAuthenticator.ConnectFromConnector = false;
                    Telrevex.UNC_Authenticator.UNCAuthenticator.ConnectFromMapDrv = false;
                    currentBean = k;
					FileToDownloadBean itemBean = lstFileToDownloadBean[k] as FileToDownloadBean;
					if (itemBean != null)
					{
						logger.Info("FileDownloaderProcess Start download : " + itemBean.LocalPath + " Size:" + itemBean.Size);
                        if (!needCheckCRC)
                            itemBean.CRC = string.Empty;
                        // A pause requested between beans blocks here until Pause(false) or Cancel
                        // sets waitEvent.
                        if (paused)
						{
							logger.Info("****************************** Pause: ");
							this.doingdownload = false;
							waitEvent.WaitOne();
							this.doingdownload = true;
							logger.Info("******************************Continue: ");
						}
						if (cancelled)
						{
							returnEvent.Set();
							return;
						}
						try
						{
							// Set both before and after the download, so that a thread blocked in
							// Pause is released whichever point the loop has reached.
							returnEvent.Set();
							
							// Beans from a repository already known to be unreachable are not
							// attempted. Their log and temp files are deleted and their full size
							// is reported as downloaded, so the overall progress can still reach
							// the total.
							if(IsDisconnected(itemBean.RepositoryLocation))
							{
								FileDownloadInfo downInfo = new FileDownloadInfo(itemBean);
								downInfo.DeleteLogAndTempFiles();
								downDelegate(itemBean.Size);
							}
							else
								Downloader.Download(itemBean, downDelegate);
							returnEvent.Set();
						}
						catch(Exception ex)
						{
							// Other exceptions are only logged, and the loop moves on to the next
							// bean.
							if(ex is ConnectException)
							{
								logger.Info("The Repository can not reach: " + itemBean.RepositoryLocation ,ex);
								AddDisconnectedInList(itemBean.RepositoryLocation);
							}
							else
								logger.Info("Something unexcepted happen in FileDownloaderProcess::Start()" ,ex);
						}
						// A pause during a download stopped the downloader partway through the
						// file. After resuming, k is set back by one so that ++k repeats the same
						// bean; a pause during bean 3 sets k to 2, and the loop retries 3.
						if (paused)
						{
							logger.Info("***************************** Pause: ");
							this.doingdownload = false;
							waitEvent.WaitOne();
							this.doingdownload = true;
							logger.Info("***************************** Continue: ");
							k=currentBean-1;
							returnEvent.Set();
						}
					}
                    else
                        logger.Info("*************************bean is null: " + k);
					if (cancelled)
					{
						returnEvent.Set();
						return;
					}
				}
				this.doingdownload = false;
				returnEvent.Set();
				logger.Info("The FileDownloaderProcess Start End:  " + (currentBean));
			}
		}

		public override void PostProcess ()
		{
            // Passes the request list through unchanged as the response.
            session.UpdateResponse = session.UpdateRequest;
		}

		/// <summary>
		/// Returns true only when the request changed state. Pausing only applies while the loop is
		/// downloading, and resuming only while it is waiting. Both calls then block until the loop
		/// sets returnEvent.
		/// </summary>
		public override bool Pause (bool bPause)
		{
			bool retVal = false;
			if (bPause)
			{	//Paused
				if (doingdownload)
				{
					this.paused = true;
					Downloader.Stop();
					returnEvent.WaitOne();
					retVal = true;
				}
			}
			else
			{	//Continue
				if (!doingdownload)
				{
					paused = false;
					waitEvent.Set();
					returnEvent.WaitOne();
					retVal = true;
				}
			}
			return retVal;
		}

		/// <summary>
		/// When paused, the update statuses are saved and the waiting loop is woken so it can see
		/// the cancelled flag and return. Otherwise the downloader is stopped and the loop returns
		/// at its next check.
		/// </summary>
		public override void Cancel ()
		{
			if (paused)
			{
				SaveDownloadingStatus();
				cancelled = true;
				paused = false;
				Downloader.Stop();
				waitEvent.Set();
			}
			else
			{
				cancelled = true;
				Downloader.Stop();
			}
		}

		protected IGeneralDownloader Downloader
		{
			get
			{
				if (idownloader == null)
					idownloader = new GeneralDownloader();
				return idownloader;
			}
		}

		/// <summary>
		/// Adds every positive bean size to the TotalBytes field. The drive is taken from the first
		/// bean's LocalPath up to and including the volume separator, so C:\tmp\a.exe gives "C:".
		/// The method throws when the total is at least the free space on that drive.
		/// </summary>
		private long CalcTotalSize(IList beans)
		{
			for (int k = 0; k<beans.Count; k++)
			{
				if (((FileToDownloadBean)beans[k]).Size > 0)
					TotalBytes += ((FileToDownloadBean)beans[k]).Size;
			}
			if (TotalBytes > 0 && beans.Count > 0)
			{
				string path = ((FileToDownloadBean)beans[0]).LocalPath;
				string drive = path.Substring(0,path.IndexOf("" + Path.VolumeSeparatorChar) + 1);
				if (TotalBytes >= Telrevex.Util.DiskUtilities.AvailableDiskSpace(drive))
				{
					throw new Telrevex.FileDownloader.NotEnoughDiskSpace("Insufficient disk space");
				}
			}
            return TotalBytes;
		}

        /// <summary>
        /// Combines the requested and deferred updates; deferred ones are ignored when there is no
        /// request list. Updates left paused or cancelled by SaveDownloadingStatus go back to
        /// PICK_LIST.
        /// </summary>
        public IList GetUpdates()
        {
            ArrayList al = new ArrayList(20);
            if (session.UpdateRequest != null)
            {
                al.AddRange(session.UpdateRequest);
                if (session.DeferredUpdates != null)
                    al.AddRange(session.DeferredUpdates);
            }
            al.TrimToSize();

            foreach (Update up in al)
            {
                //change install paused or cancel update to pick list
                if (up.Status == UpdateStatus.INSTALL_PAUSE_CANCEL || up.Status == UpdateStatus.INSTALL_PAUSE_CANCEL_DEFERRED)
                    up.Status = UpdateStatus.PICK_LIST;
            }
            return al;
        }

		private void ReSetEvent()
		{
			cancelled = false;
			paused = false;
			waitEvent.Reset();
		}

		private void ClearDisconnectedList()
		{
			repositoryList.Clear();
		}

		private void AddDisconnectedInList(string repository)
		{
			if(!IsDisconnected(repository))
				repositoryList.Add(repository);
		}

		/// <summary>
		/// Case-insensitive linear search of the disconnected repositories.
		/// </summary>
		private bool IsDisconnected(string repository)
		{
			bool find = false;
			string repos = repository.ToLower();
			foreach(string item in repositoryList)
			{
				if(repos.Equals(item.ToLower()))
				{
					find = true;
					break;
				}
			}
			return find;
		}

		/// <summary>
		/// The downloader reports a cumulative byte count for the current bean, and only the growth
		/// since the last report is added. For example, a last report of 400 followed by 600 adds
		/// 200. A value of -999 removes the current bean's bytes from the total, a smaller count
		/// resets the baseline to 0 without adding anything, and other negative values, or any
		/// report after cancellation, are ignored.
		/// </summary>
		private void OnDownload(long DownloadedSize)
		{
			if (-999 == DownloadedSize)
			{
				DownloadedBytes -= LastDownloadedBytes;
				DownloadedSize = 0;
				LastDownloadedBytes = 0;

				if (downDelegate4GUI != null) downDelegate4GUI(DownloadedBytes);
			}
			else
			{
				if (DownloadedSize < 0 ||this.cancelled)
					return;

				if (DownloadedSize >= LastDownloadedBytes)
				{
					DownloadedBytes += (DownloadedSize - LastDownloadedBytes);
					LastDownloadedBytes = DownloadedSize;
					if (downDelegate4GUI != null) downDelegate4GUI(DownloadedBytes);
				}
				else
				{
					LastDownloadedBytes = 0;
				}
			}
		}

		/// <summary>
		/// Runs only when a GUI delegate was supplied. Requested updates are marked
		/// INSTALL_PAUSE_CANCEL and deferred ones INSTALL_PAUSE_CANCEL_DEFERRED, which GetUpdates
		/// later turns back into PICK_LIST.
		/// </summary>
		public void SaveDownloadingStatus()
		{
			if (downDelegate4GUI != null)
			{
				DataBase dataBase = DataBase.Instance;
				foreach (Update up in session.UpdateRequest)
					dataBase.ChangeStatus(up, UpdateStatus.INSTALL_PAUSE_CANCEL);
				if (session.DeferredUpdates != null)
					foreach (Update up in session.DeferredUpdates)
						dataBase.ChangeStatus(up, UpdateStatus.INSTALL_PAUSE_CANCEL_DEFERRED);
			}
		}
	}
}
