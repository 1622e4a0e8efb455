/*
 * Downloads a list of file beans one at a time over HTTP(S). Files already on disk whose CRC or
 * SHA-256 hash matches are skipped, and beans that share a CRC are copied instead of downloaded
 * again. StartDownloadProcess first moves duplicate-CRC beans to a side list, then SetTotalBytes
 * fills in missing sizes with HEAD requests through GetFileSize and checks disk space, then each
 * remaining bean is fetched by a per-URL IFileDownloader inside a retry loop, and last the
 * duplicates are copied. The finished flag is shared by Cancel, the many early returns and
 * Progress, which another thread can poll, as Main and ProgressClass do.
 */
using System;
using System.Collections;
using System.Net;
using System.Threading;
using System.IO;
using Telrevex.ConnectionSettings;
using Telrevex.Util;
using Telrevex.Util.Log;
using Telrevex.FileDownloader;

namespace Telrevex.FileDownloader
{
	/// <summary>
	/// Summary description for HttpsFileDownloader.
	/// http return codes are in HttpStatusCode
	/// </summary>
	public class HttpsFileDownloader
	{
		
		/// <summary>
		/// Multiplier that turns retryWaitTime into the Thread.Sleep argument in milliseconds; the
		/// default 5 gives 5 × 1000 = 5000 ms, which matches the "seconds" wording in the retry
		/// log.
		/// </summary>
		private const int MINUTE = 1000;
		//HTTP Method constants:
		private const String GET_METHOD = "GET";

		//User-Agent header:
		private const String USER_AGENT = "User-Agent";
		
		private ILogger logger              = null;
		private IList fileToDownloadBeanList= null;
		private IConnectionSettings connectionSettings = null;
		private string[] certificates       = null;
		/// <summary>
		/// Sum of the sizes of all beans left after rearranging, including sizes learned from HEAD
		/// requests; it is the denominator of Progress.
		/// </summary>
		private long totalBytes             = 0;
		/// <summary>
		/// Grows by a bean's whole Size once that bean is finished, skipped or failed, so bytes of
		/// the file in flight are counted only through currentDownloader.
		/// </summary>
		private long downloadedBytes        = 0;
		private int blockSize               = 4096;
		/// <summary>
		/// Number of retries after the first attempt for responses other than the success and
		/// not-found codes; with 2, a file gets at most 3 attempts.
		/// </summary>
		private int retryLimit              = 2;
		private int retryWaitTime           = 5;
		private string userAgent			= null;
		
		/// <summary>
		/// Serves both as the cancel flag set by Cancel and as the completion flag set at the end
		/// of StartDownloadProcess; while true, StartDownloadProcess returns before downloading and
		/// Progress reports 100.
		/// </summary>
		private bool finished = false;
		private bool checkAvailableDiskSpace = true;

		/// <summary>
		/// Set only while a file's request is running, so DownloadedBytes and Progress can add its
		/// partial byte count and Cancel can stop it.
		/// </summary>
		private IFileDownloader currentDownloader = null;

		private downloadingDelegate  downDelegate = null;

		public HttpsFileDownloader(IList fileBeans)
		{
			fileToDownloadBeanList = fileBeans;
		}

		public HttpsFileDownloader()
		{
		}
		//check unique identifier first to merge it files				
		/*
		 * Put download files into arraylist, if files identifier have same, put it into the same arraylist which will
		 * be copied at the end. 
		 * The first version has high priority, keep first version id.
		 * 
		 */
		private IList RearrangeFileList(IList fileToDownloadBeanList,Hashtable unique, ArrayList same)
		{
			ArrayList ar = new ArrayList();
			FileToDownloadBean bean;
			for (int i = 0; i < fileToDownloadBeanList.Count; i++)
			{
				bean = (FileToDownloadBean)fileToDownloadBeanList[i];
				//CRC could be empty for the SoftwareProcessor
				try
				{
					if( bean.CRC!=null && bean.CRC.Length>0)
					{
						if(!unique.ContainsKey(bean.CRC)) 
						{
							// unique ones, put it into arraylist
							ar.Add(bean);
							//Add latest version, the second param, save the unique file
							unique.Add(bean.CRC, bean.LocalPath);
						}
						else
						{
							//same ones
							same.Add(bean);
						}
					}
					else
					{
						//no CRC, put it into ar
						ar.Add(bean);
					}					
				}			
				catch(Exception e)
				{
					logger.Log(Level.Info,e.Message);
				}
			}		
			return ar;
		}

		public void GeneralDownload(FileToDownloadBean bean, downloadingDelegate downDelegate)
		{
			if (bean != null)
			{
				// Wraps the single bean in a one-element array, which serves as the IList;
				// StartDownloadProcess replaces it with the rearranged ArrayList.
				FileToDownloadBeanList= new FileToDownloadBean[1]{bean};
				this.downDelegate = downDelegate;
				// Clears finished, because without it a second call after a finished or cancelled
				// run would return at once without downloading.
				Reset();
				StartDownloadProcess();
			}
		}

		private void Reset()
		{
			finished = false;
		}

		/// <summary>
		/// Must run after ConnectionSettingsHandler and Logger are set, since both are used without
		/// null checks. A null list throws DownloadException, an empty list returns without setting
		/// finished, and connection, download, proxy, SOCKS and certificate exceptions stop the
		/// whole run; other per-file errors only mark that bean Failed.
		/// </summary>
		public void StartDownloadProcess() 
		{
			if(FileToDownloadBeanList == null)
			{
				DownloadException exc = new DownloadException("The list of files to download is null");
				Logger.Log(Level.Severe, exc.Message, exc);
				throw exc;
			}

			if(FileToDownloadBeanList.Count == 0)
			{
				return;
			}

			if (Certificates != null)
			{
				// Assigns a static field and the process-wide ServicePointManager policy, so the
				// certificate list applies to every request in the application, not just to this
				// instance.
				CertificateValidator.certificates = Certificates;
				System.Net.ServicePointManager.CertificatePolicy = new CertificateValidator();
			}

			if (finished) return;
			//make useful result,check file's uniqure guid, re-arrange file array
			Hashtable unique = new Hashtable();
			ArrayList same	 = new ArrayList();
			// Must happen before SetTotalBytes so that duplicate beans are neither sized with a
			// HEAD request nor counted in totalBytes.
			FileToDownloadBeanList = RearrangeFileList(FileToDownloadBeanList,unique,same);
			
			SetTotalBytes(FileToDownloadBeanList);
			
			if (finished) return;

			for (int i = 0; i < FileToDownloadBeanList.Count && !finished; i++)
			{
				FileToDownloadBean bean = (FileToDownloadBean) FileToDownloadBeanList[i];

				// Server paths that start with two backslashes take no action here: their status
				// and downloadedBytes are left unchanged.
				if(bean.ServerPath.StartsWith(@"\\"))
				{
				}
				else
				{
					// A bean marked Failed by SetTotalBytes (size unknown) skips the cache check
					// and is counted as done below without any request.
					if (bean.Status != DownloadStatus.Failed)
					{
						try
						{
							if (finished) return;
							if (CacheFile(bean))
								bean.Status = DownloadStatus.AlreadyDownloaded;
							if (finished) return;
						}
						catch (Exception e)
						{
							Logger.Log(Level.Severe, e.Message, e);
						}
					}
					// Skipped and failed beans still add their Size so that DownloadedBytes can
					// reach TotalBytes.
					if (bean.Status == DownloadStatus.AlreadyDownloaded || bean.Status == DownloadStatus.Failed)
					{
						downloadedBytes += bean.Size;
						if (finished) return;
						continue;
					}

					try 
					{
						// A new downloader is built and configured for each bean from the
						// connection settings for its URL, and the same instance is reused across
						// that bean's retries.
						ConnectionSettingsBean connectionSettingsBean = connectionSettings.GetConnectionForURL(bean.ServerPath);
			
						IFileDownloader downloader = FactoryFileDownloader.GetInstance(connectionSettingsBean);
			
						downloader.connectionSettingsBean = connectionSettingsBean;
			
						downloader.AllowRedirect = true;
						downloader.fileToDownloadBean = bean;
						downloader.Certificates = certificates;
						downloader.BlockSize = blockSize; 
						logger.Log(Level.Info,"Https unique identifier: User-Agent,"+userAgent);
						if (userAgent!=null) downloader.AddHeader(USER_AGENT, userAgent);
						downloader.Logger = Logger;
						downloader.WriteResponseErrorStream = false;
						downloader.Method = GET_METHOD; //Use GET method.
						int retryCounter = 0;
						bool fileDownloaded = false;

						do 
						{
							if (finished) return;
							// We need to keep track of the downloader to track the bytes downloaded.
							currentDownloader = downloader;
							// We set the delegate from the downloader to the file downloader
							downloader.SetDownloadDelegate(downDelegate);
							downloader.StartDownload();
							if (finished) return;
							// Success codes end the loop. 404, 403 and 410 set retryCounter past
							// retryLimit so the loop ends without retrying. Any other code counts
							// an attempt: with retryLimit 2, the counter goes 1 (sleep), 2
							// (sleep), then 3 marks the bean Failed and the loop condition stops
							// it.
							switch (downloader.ResponseStatus) 
							{
								case (int)HttpStatusCode.OK:
								case (int)HttpStatusCode.Created:
								case (int)HttpStatusCode.NoContent:
								case (int)HttpStatusCode.ResetContent:
								case (int)HttpStatusCode.PartialContent:
									// Resets the value of the currentDownloader since the file was downloaded
									currentDownloader = null;
									fileDownloaded = true;
									bean.Status = DownloadStatus.Downloaded;
									if (Logger.IsLoggeable(Level.Info))
										Logger.Log(Level.Info, "Download finished succesfully with code: " + (HttpStatusCode)downloader.ResponseStatus);
									break;
								case (int)HttpStatusCode.NotFound:
								case (int)HttpStatusCode.Forbidden:
								case (int)HttpStatusCode.Gone:
									// Resets the value of the currentDownloader since download failed.
									currentDownloader = null;
									retryCounter = retryLimit+1;
									bean.Status = DownloadStatus.Failed;
									Logger.Log(Level.Info, "Download failed because the file " + bean.ServerPath + " can't be retrieved from the server. Error: " + (HttpStatusCode)downloader.ResponseStatus);
									break;
								default:
									retryCounter++; 
									if (retryCounter <= retryLimit)
									{
										Logger.Log(Level.Info, "Failed request in attempt #" + (retryCounter - 1) + ", wait for " + retryWaitTime + " seconds.");
										Thread.Sleep(retryWaitTime * MINUTE);
									}
									else
										bean.Status = DownloadStatus.Failed;
									break;
							}
							if (fileDownloaded)
							{
								if (finished) return;
								// Checks the fresh file against the expected hash; on a mismatch
								// CacheFile deletes it and the bean becomes Failed. fileDownloaded
								// stays true, so no new attempt is made.
								if (bean.CRC != null && bean.CRC != "" && !CacheFile(bean))
								{
									bean.Status = DownloadStatus.Failed;
									Logger.Log(Level.Warning, bean.LocalPath + " was deleted after being downloaded because didn't matched with the CRC reveived from Quest");
								}
								if (finished) return;							
							}
						} while (retryCounter <= retryLimit && !fileDownloaded && !finished);
						// Adds the bean's size and clears currentDownloader together, so readers
						// such as DownloadedBytes do not count the finished file twice.
						lock(this)
						{
							downloadedBytes += bean.Size;
							currentDownloader = null;
						}
					}
					catch (Exception ex) 
					{
						// ConnectException is rethrown as a new exception that keeps only the
						// message. Rethrowing any of these types ends the run with finished still
						// false, so later beans and the duplicate copies are not processed.
						if (ex is ConnectException) 
							throw new ConnectException(ex.Message);
						else if (ex is DownloadException) 
							throw ex as DownloadException;
						else if (ex is ProxyAuthenticationException || ex is ProxyAuthenticationCanceledException)
							throw ex;
						else if (ex is SocksConnectionException || ex is ProxyConnectionException || ex is CertificateValidationException)
							throw ex;
						else 
						{
							// Any other exception marks only this bean Failed and counts its
							// bytes, and the loop moves on to the next bean.
							downloadedBytes += bean.Size;
							bean.Status = DownloadStatus.Failed;
							Logger.Log(Level.Severe, "An exception ocurred while downloading " + bean.ServerPath + "\n\tStatus set to FAILED", ex);
						}	
					}
				}				
			}
			// Copies each duplicate from the first bean's local path to its own path, but only
			// when the destination does not exist. If the source is missing, for example because
			// that download failed, File.Copy throws and the error is logged as a warning.
			for(int i=0; i<same.Count; i++)
			{
				FileToDownloadBean bean = (FileToDownloadBean)same[i];
				if(unique.ContainsKey(bean.CRC))
				{
					string src  = (string)unique[bean.CRC];
					string dest = bean.LocalPath;
					//due to the style download.list has two different content task need to download same file
					//the downloader operation maybe will occur "there is already exists..." exception
					//so here need to deal with it
					if(!File.Exists(dest))
					{
						try
						{
							File.Copy(src, dest, true);
						}
						catch(Exception ex)
						{
							logger.Log(Level.Warning, ex.Message);
							continue;
						}
						logger.Log(Level.Info,"copy file from: "+src+" To: "+dest);
					}
				}
			}
			// Reached only when no early return or rethrow happened; it makes Progress report 100
			// and makes later calls return early until Reset.
			finished = true;
		}

		/// <summary>
		/// Meant to be called from another thread: the flag makes the download loop return at its
		/// next check, and the running request is cancelled directly.
		/// </summary>
		public void Cancel()
		{
			finished = true;
			if (currentDownloader != null)
				currentDownloader.CancelDownload();
		}

		public bool IsCancelled
		{
			// Also returns true after a normal, complete run, because both cases share the
			// finished flag.
			get{return finished;}
		}

		/// <summary>
		/// Beans with Size 0 get their size from GetFileSize; a result of 0 or less marks the bean
		/// Failed and adds nothing to the total. The disk-space check uses only the volume of the
		/// first bean's LocalPath, up to and including the separator, so "c:/test/a.exe" gives
		/// "c:". It throws NotEnoughDiskSpace when totalBytes is at least the free space.
		/// </summary>
		private void SetTotalBytes(IList beans)
		{
			for (int i = 0; i < beans.Count; i++) 
			{
				if (finished) 
				{
					break;
				}
				if (((FileToDownloadBean) beans[i]).Size == 0)
				{
					long size = GetFileSize(((FileToDownloadBean) beans[i]).ServerPath);
					if (size <= 0)
						((FileToDownloadBean) beans[i]).Status = DownloadStatus.Failed;
					else 
					{
						((FileToDownloadBean) beans[i]).Size = size;
						totalBytes += size;
					}
				}
				else
					totalBytes += ((FileToDownloadBean) beans[i]).Size;
			}

			if (checkAvailableDiskSpace && totalBytes > 0 && beans.Count > 0) 
			{	
				string localPath = ((FileToDownloadBean) beans[0]).LocalPath;
				string localVolume = localPath.Substring(0, localPath.IndexOf("" + Path.VolumeSeparatorChar) + 1);
		
				if (totalBytes >= DiskUtilities.AvailableDiskSpace(localVolume))
					throw new NotEnoughDiskSpace("Insufficient disk space");
			}
			logger.Log(Level.Info, "Total amount of bytes to download: " + totalBytes);
		}

		/// <summary>
		/// Sends a HEAD request with the same connection, certificate and User-Agent setup as a
		/// download and returns the parsed Content-Length. It returns -1 when the header is
		/// missing, on a WebException, and on any other exception that is not rethrown, including a
		/// FormatException from parsing. Proxy connection failures are turned into
		/// ConnectException.
		/// </summary>
		public long GetFileSize(string url)
		{
			ConnectionSettingsBean connectionSettingsBean = null;
			try
			{				
				FileToDownloadBean fileToDownload = new FileToDownloadBean();
				fileToDownload.ServerPath = url;

				connectionSettingsBean = connectionSettings.GetConnectionForURL(url);

				IFileDownloader downloader = FactoryFileDownloader.GetInstance(connectionSettingsBean);

				fileToDownload.LocalPath = "";
				downloader.connectionSettingsBean = connectionSettingsBean;
				downloader.Certificates = Certificates;
				downloader.fileToDownloadBean = fileToDownload;
				downloader.AllowRedirect = true;
				downloader.Method = "HEAD"; //Use HEAD method.
				downloader.WriteResponseErrorStream = false;
				logger.Log(Level.Info,"Https unique identifier: User-Agent,"+userAgent);
				if (userAgent!=null) downloader.AddHeader(USER_AGENT, userAgent);
				downloader.Logger = Logger;
				downloader.StartDownload();

				string contentLength = downloader.GetHeader("Content-Length");
				if (contentLength != null)
				{
					return long.Parse(contentLength);
				}
				return -1;
			}
			catch (System.Net.WebException webException)
			{
				//If the requested page is not available, the status of the WebException is 
				//WebExceptionException.ProtocolError and the ErrorCode value of this object is 404. 
				logger.Log(Level.Fine, webException.Status + ", " + (int)webException.Status);
				return -1;
			}
			catch (Exception e)
			{
				// We need to ensure that this is only thrown when there is a connectivity problem
				// because is supposed to be the retry trigger on the DownloadManager
				if (e is ProxyConnectionException)
					throw new ConnectException(e.Message);
				else if (e is ConnectException) 
					throw e as ConnectException;
				else if (e is DownloadException) 
					throw e as DownloadException;
				else if (e is ProxyAuthenticationException || e is ProxyAuthenticationCanceledException || e is CertificateValidationException)
					throw e;
				else
				{
					logger.Log(Level.Fine, "An exception ocurred while getting the Content-Length header for " + url, e);
					return -1;
				}
			}
		}

		/// <summary>
		/// Returns true only when the URL parses and StringUtilities.Compare matches its scheme
		/// with Uri.UriSchemeHttps; a malformed URL is logged at Fine level and gives false.
		/// </summary>
		private bool IsHttpsProtocol(string url)
		{
			try
			{
				Uri aUri = new Uri(url);
				if (!(StringUtilities.Compare(aUri.Scheme,Uri.UriSchemeHttps,true)))
					return false;
			}
			catch(Exception e)
			{
				if (logger.IsLoggeable(Level.Fine))
					logger.Log(Level.Fine, "Invalid url: " + url + ", exception: " + e.Message);
				return false;
			}
			return true;		
		}

		/// <summary>
		/// Returns true only when the bean has a non-empty CRC, the local file exists, and its hash
		/// matches. Files ending in .XML in any case are hashed with SHA-256 and others with
		/// GetCrc. A file whose hash does not match, or any existing file for a bean without a CRC,
		/// is deleted before returning false, so the caller downloads it fresh.
		/// </summary>
		private bool CacheFile(FileToDownloadBean fileBean) 
		{
			FileInfo fileInfo = new FileInfo(fileBean.LocalPath);

			/*
			 * We will only check the CRC for a file that has been previously downloaded and therefore has a CRC
			 */ 
			if(fileBean.CRC != null && fileBean.CRC != "") 
			{ 
				//File is already downloaded
				if (fileInfo.Exists) 
				{
					string downFileCRC = string.Empty;

					if (string.CompareOrdinal(fileInfo.Extension.ToUpper(),".XML") == 0)
						downFileCRC =CrcGenerator.GetSHA256Hash(fileBean.LocalPath);
					else
						downFileCRC =CrcGenerator.GetCrc(fileBean.LocalPath);
				
					logger.Log(Level.Fine, fileBean.LocalPath + " is already in the local file system with CRC->" + downFileCRC + ", we will proceed to check the CRC against the current specified CRC for this download-> " + fileBean.CRC );
					if (StringUtilities.Compare(downFileCRC, fileBean.CRC, true)) 
					{
						if (logger.IsLoggeable(Level.Fine)) 
							logger.Log(Level.Fine, fileBean.LocalPath + " CRC matched with the local file CRC, this file won't be downloaded");
						return true;
					}

					logger.Log(Level.Warning, fileBean.LocalPath + " CRC " + fileBean.CRC + " didn't matched with the local file CRC" +
						downFileCRC + ", this file will be downloaded and the current file in the client system will be deleted.");
					//If the file being downloaded doesn't have the CRC that is being specified we have to delete it
					//and download it again.
					File.Delete(fileBean.LocalPath);
				}
			} 
			else if (File.Exists(fileBean.LocalPath)) 
			{
				// We delete an old file from the cache, since we can't cache anything 
				// that doesn't have a CRC
				logger.Log(Level.Warning, fileBean.LocalPath + " does not have a CRC, since it's not a candidate file to be cached, it will be erased.");
				File.Delete(fileBean.LocalPath);
			}
			return false;
		}

		#region Gets and Sets
		public IList FileToDownloadBeanList 
		{
			get 
			{
				return fileToDownloadBeanList;
			} 
			set 
			{
				fileToDownloadBeanList = value;
			}
		}

		public string[] Certificates 
		{
			get { return certificates; }
			set { certificates = value; }
		}

		public long TotalBytes 
		{
			get {return totalBytes;}
		}

		/// <summary>
		/// Adds the in-flight file's byte count to the completed total, unlike RemainingBytes,
		/// which uses only downloadedBytes.
		/// </summary>
		public long DownloadedBytes 
		{
			get
			{
				if (currentDownloader != null)
					return currentDownloader.DownloadedBytes + downloadedBytes;
				else
					return downloadedBytes;
			}
		}

		public long RemainingBytes 
		{
			get {return totalBytes - downloadedBytes;}
		}

		/// <summary>
		/// Percentage truncated to an int. Example: downloadedBytes 300, the current downloader at
		/// 300 and totalBytes 1200 give 600/1200 × 100 = 50. Any exception while reading it gives
		/// 0.
		/// </summary>
		public int Progress 
		{
			get 
			{
				try
				{
					if (finished) return 100;

					if (currentDownloader == null)
					{
						if (totalBytes==0) return 0;
						return (int)((double)downloadedBytes/(double)totalBytes*100);
					}
					else
					{
						if (downloadedBytes==0 && currentDownloader==null) return 0;
						double thisProgress = (double)((double)(downloadedBytes + currentDownloader.DownloadedBytes) / (double)totalBytes * 100);
						return (int)thisProgress;
					}
				}
				catch
				{
					return 0;
				}				
			}
		}

		public int BlockSize 
		{
			set { blockSize = value; }
		}

		public int RetryLimit 
		{
			set { retryLimit = value; }
		}

		public int RetryWaitTime 
		{
			set { retryWaitTime = value; }
		}

		#endregion

		#region Logger methods
		public ILogger Logger
		{
			get { return logger; }
			set { logger = value; }
		}
		#endregion
		public IConnectionSettings ConnectionSettingsHandler
		{
			set { connectionSettings = value; }
		}

		public bool CheckAvailableDiskSpace
		{
			set {checkAvailableDiskSpace = value;}
		}
		public string UserAgent
		{
			set{userAgent = value;}
		}
		/// <summary>
		/// Demo that starts StartDownloadProcess on a worker thread and then polls progress on the
		/// calling thread through ProgressClass.
		/// </summary>
		public static void Main ()
		{			
			FileToDownloadBean bean1 = new FileToDownloadBean();
			bean1.LocalPath = "c:/test/downloads/pack1.exe";
			bean1.ServerPath = "https://localhost/pack1.exe";
			bean1.CRC = "7256F21C1AFE0FAC766FC124D3D43CEFF986A045";
			bean1.Size = 0;

			FileToDownloadBean bean2 = new FileToDownloadBean();
			bean2.LocalPath = "c:/test/downloads/java.zip";
			bean2.ServerPath = "https://localhost/java.zip";
			bean2.CRC = "BD889FC6F07E0D62AC0FF733F688B89B0CF94EEE";
			bean2.Size = 0;

			ArrayList fileBeans = new ArrayList();
			fileBeans.Add(bean1);
			fileBeans.Add(bean2);

			string[] acceptedCertificates = new string[] {".partner.example","localhost",".vendor.example"};
			HttpsFileDownloader downloader = new HttpsFileDownloader();
			downloader.fileToDownloadBeanList = fileBeans;
			downloader.Certificates = acceptedCertificates;
			downloader.BlockSize = 1024;
			Thread t1 = new Thread(new ThreadStart(downloader.StartDownloadProcess));
			t1.Start();
			ProgressClass prog = new ProgressClass(downloader);
		}

	}

	/// <summary>
	/// Polls the downloader every 500 ms and prints its progress until Progress reaches 100, which
	/// happens only once finished is set. Then it waits for a line of console input.
	/// </summary>
	class ProgressClass
	{
		public ProgressClass(HttpsFileDownloader downloader)
		{
			try
			{
				Console.WriteLine("Start: " + downloader.Progress);
				while (downloader.Progress < 100) 
				{
					Console.Write("Progress: " + downloader.Progress + "%. ");
					if (downloader.TotalBytes != 0) 
						Console.Write(downloader.DownloadedBytes + " / " + downloader.TotalBytes);
					Console.WriteLine();
					Thread.Sleep(500);
				}
			}
			catch (Exception exc) 
			{
				Console.WriteLine(exc.Message + ", " + exc.StackTrace);
				Console.ReadLine();
			}
			Console.WriteLine("Fuera del while");
			Console.ReadLine();
		}
	}

	/// <summary>
	/// Summary description for myReverserClass.
	/// </summary>
	public class myReverserClass:IComparer
	{
		/// <summary>
		/// Orders file beans by ServerPath using CaseInsensitiveComparer; arguments that are not
		/// FileToDownloadBean objects throw InvalidCastException at the casts.
		/// </summary>
		int IComparer.Compare( Object x, Object y )
		{
			FileToDownloadBean a;
			FileToDownloadBean b;
			a = ( FileToDownloadBean ) x;
			b = ( FileToDownloadBean ) y;
			return ( new CaseInsensitiveComparer() ).Compare( a.ServerPath, b.ServerPath );
		}
	}
}
