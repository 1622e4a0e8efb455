/*
 * Wraps an HTTPS downloader as an engine process. PreProcess loads the file list and settings,
 * Start runs the download, and PostProcess copies the session's request list into its response. A
 * cancelled flag set by Cancel is checked around each step, so once Cancel has been called every
 * later step throws UserCancelException. Progress events read byte counts and the percentage
 * directly from the downloader. The static helpers and Main build a session from XML files in a
 * fixed folder and run the three steps in order.
 */
using System;
using System.Collections;
using Telrevex.FileDownloader;
using Rendavan.Environment;
using Rendavan.Sdk.Event;
using Telrevex.ConnectionSettings;

namespace Rendavan.Engine.Process
{
	public class HttpsFileDownloaderProcess:AbstractDownloaderProcess
	{
		private const string PROCESS_NAME = "HttpsFileDownloaderProcess";
		
		/// <summary>
		/// Created in the constructor; the getters below return zeros when it is null.
		/// </summary>
		private HttpsFileDownloader httpsFiledownloader = null;
			
		private bool cancelled = false;

		public HttpsFileDownloaderProcess() : base()
		{
			this.httpsFiledownloader = new HttpsFileDownloader();
		}
		
		private long TotalBytes
		{
			get
			{
				if(this.httpsFiledownloader!=null)
					return this.httpsFiledownloader.TotalBytes;
				return 0;
			}
		}

		private long DownloadedBytes
		{
			get
			{
				if(this.httpsFiledownloader!=null)
					return this.httpsFiledownloader.DownloadedBytes;
				return 0;
			}
		}
		
		public override IEvent  progress
		{
			get
			{
				if(this.httpsFiledownloader==null) return null;
				DownloadProcessEvent theEvent = new DownloadProcessEvent();
				theEvent.BytesDownloaded = DownloadedBytes;
				// Remaining bytes are the total minus the bytes downloaded so far, for example
				// 1000 - 250 = 750.
				theEvent.BytesRemainig = TotalBytes - DownloadedBytes;
				theEvent.ProcessName = this.processName;
				theEvent.GroupProcessName = this.GroupProcessName;
				if(this.httpsFiledownloader!=null)
					theEvent.Progress = this.httpsFiledownloader.Progress;
				else theEvent.Progress=0;
				theEvent.TotalBytesToDownload = TotalBytes;
				return theEvent;
			}
		}
		
		public override void  PreProcess()
		{
			// The list comes from the base class, which builds it from the session.
			this.httpsFiledownloader.FileToDownloadBeanList = GetUpdatesList();
			IsProcessCancelled();
			this.httpsFiledownloader.Logger = logger.Logger;
			this.httpsFiledownloader.ConnectionSettingsHandler = new Rendavan.ConnectionSettings.ConnectionSettings();
			IsProcessCancelled();
			// Each setting is parsed in turn. The first failure, such as a block size that is not
			// a number, is logged and skips the remaining assignments, which keep the downloader's
			// defaults.
			try
			{
				this.httpsFiledownloader.Certificates = em.HTTPSPackageDomains;
				this.httpsFiledownloader.BlockSize = int.Parse(AbstractDownloaderProcess.em.HTTPSPackageBlockSize);
				this.httpsFiledownloader.RetryLimit = int.Parse(AbstractDownloaderProcess.em.HTTPSPackageRetryLimit);
				this.httpsFiledownloader.RetryWaitTime = int.Parse(AbstractDownloaderProcess.em.HTTPSPackageRetryWaitTime);
				string customHeader=em.HTTPCustomHeader;
				// The user agent is replaced only when a custom header is configured.
				if (customHeader!=null && customHeader!=String.Empty)
					this.httpsFiledownloader.UserAgent = customHeader;
			}
			catch(Exception e)
			{
				logger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "An error ocurred while getting values from the Environment Manager. The default values will be used for the downloads", e);
			}
			IsProcessCancelled();
		}
		
		public override void  PostProcess()
		{
			IsProcessCancelled();
			// The response becomes the same list object as the request.
			this.session.UpdateResponse = this.session.UpdateRequest;
			IsProcessCancelled();
		}
		
		public  override void  Start()
		{
			IsProcessCancelled();
			// The download runs only when PreProcess produced a list.
			if(httpsFiledownloader.FileToDownloadBeanList!=null)
				httpsFiledownloader.StartDownloadProcess();
			IsProcessCancelled();
		}

		private void IsProcessCancelled()
		{
			if (cancelled) throw new UserCancelException("DownloaderProcess has been cancelled");
		}

		public override void Cancel()
		{	
			// The flag is set before the downloader is stopped, so any step that runs afterwards
			// throws.
			cancelled = true;
			this.httpsFiledownloader.Cancel();
		}

		public override string processName
		{
			get
			{
				return PROCESS_NAME;
			}
		}

		/// <summary>
		/// Its constructor blocks, printing the progress every 500 ms until it reaches 100, and
		/// then waits for a line of console input.
		/// </summary>
		private class ProgressClass
		{
			public ProgressClass(HttpsFileDownloaderProcess downloader)
			{
				try
				{
					int progress = 0;
					while ( (progress = downloader.progress.Progress) < 100)
					{
						System.Console.WriteLine("Progress: " + progress);
						System.Threading.Thread.Sleep(500);
					}
				}
				catch(Exception e) 
				{
					System.Console.WriteLine(e.Message + ", " + e.StackTrace);
					System.Console.ReadLine();
				}

				System.Console.WriteLine("Fuera del while");
				System.Console.ReadLine();
			}
		}

		/// <summary>
		/// Returns two fixed entries with local paths, HTTPS server paths and checksums.
		/// </summary>
		private static System.Collections.IList getAList()
		{
			Telrevex.FileDownloader.FileToDownloadBean elem1 = new Telrevex.FileDownloader.FileToDownloadBean();
			elem1.LocalPath = "c:/test/downloads/pack1.exe";
			elem1.ServerPath = "https://localhost/pack1.exe";
			elem1.CRC = "BD889FC6F07E0D62AC0FF733F688B89B0CF94EEE";
			elem1.Size=0;

			Telrevex.FileDownloader.FileToDownloadBean elem2 = new Telrevex.FileDownloader.FileToDownloadBean();
			elem2.LocalPath="c:/test/downloads/java.zip";
			elem2.ServerPath="https://localhost/java.zip";
			elem2.CRC = "BD889FC6F07E0D62AC0FF733F688B89B0CF94EEE";
			elem2.Size=0;

			System.Collections.ArrayList listt = new System.Collections.ArrayList();
			listt.Add(elem1);
			listt.Add(elem2);
			return listt;
		}

		private static System.Collections.IList getAnUpdatesList()
		{
			// Scans each subfolder of a fixed session folder and loads every ".xml" file as an
			// Update. Files that fail to load are printed and skipped.
			string[] topDirs = System.IO.Directory.GetDirectories("C:\\Archivos de programa\\ThinkVantage\\SystemUpdate\\session");

			System.Collections.ArrayList listt = new System.Collections.ArrayList();
    
			for (int i = 0; i < topDirs.Length; i++)
			{
				System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(topDirs[i]);

				System.Collections.ArrayList lFile = new System.Collections.ArrayList(dirInfo.GetFiles());

				foreach (System.IO.FileInfo file in lFile)
				{
					if (file.Extension == ".xml")
					{
						try
						{
							Rendavan.Beans.Update pack = new Rendavan.Beans.Update(topDirs[i] + @"\" + file.Name);
							/*A) Stablish the local path. */ 

							pack.LocalPath = topDirs[i] + @"\";

							/* B) Stablish the remote path. */ 
							pack.ServerURL = "https://packages.example/files/";
							pack.FileName = file.Name;
							listt.Add(pack);
						}
						catch(Exception exce) 
						{
							System.Console.WriteLine("Error loading this update. " + exce.Message);
						}
					}
				}
			}
		return (System.Collections.IList) listt;
		}
	
		/// <summary>
		/// Runs the three steps in the order the engine needs: PreProcess, then Start, then
		/// PostProcess.
		/// </summary>
		public static void  Main()
		{
			HttpsFileDownloaderProcess downloader = new HttpsFileDownloaderProcess();
			Rendavan.Engine.Session sess = new Rendavan.Engine.Session();
			sess.UpdateRequest = HttpsFileDownloaderProcess.getAnUpdatesList();
			downloader.session = sess;

			downloader.session.SessionState = Session.State.VIEW_LICENSE;
			
			downloader.PreProcess();
			downloader.Start();
			downloader.PostProcess();
		}
	}
}
