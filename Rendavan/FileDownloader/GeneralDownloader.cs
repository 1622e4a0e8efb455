using System;
using System.Net;
using System.Net.Sockets;

using Rendavan.Environment;
using Rendavan.Util.Log;
using Rendavan.UNC_Authenticator;
using Telrevex.FileDownloader;
using Telrevex.Util.Log;

namespace Rendavan.FileDownloader
{
	/// <summary>
	/// Downloads one file from wherever its ServerPath points: an update server
	/// (http or https) through the HttpsFileDownloader, a local folder or a
	/// network share through the LocalDownload.
	/// </summary>
	public class GeneralDownloader : IGeneralDownloader
	{
		/// <summary>
		/// A negative value that is never a real progress amount; it tells the delegate to rewind.
		/// </summary>
		private const long RESET_PROGRESS = -999;

		private RendavanLogger logger = RendavanLogger.Instance;

		private HttpsFileDownloader httpsDownloader = null;
		private LocalDownload localDownloader = null;
		private bool dnsResolveErrorFlag = false;

		public GeneralDownloader()
		{
		}

		/// <summary>
		/// True when the last download failed because the server name could not be resolved
		/// </summary>
		public bool DnsResolveErrorFlag
		{
			get { return dnsResolveErrorFlag; }
		}

		public void Download(FileToDownloadBean bean, downloadingDelegate downDelegate)
		{
			// Reset on every call so the flag describes only this download.
			dnsResolveErrorFlag = false;
			if (IsHttp(bean.ServerPath))
			{
				// The running downloader is swapped under the same lock Stop takes, so Stop
				// cancels the one now in use.
				lock (this)
				{
					httpsDownloader = CreateHttpsDownloader();
					localDownloader = null;
				}
				try
				{
					httpsDownloader.GeneralDownload(bean, downDelegate);
				}
				finally
				{
					// This also runs when GeneralDownload throws; any status but Downloaded or
					// AlreadyDownloaded counts as a failure.
					if (bean.Status != DownloadStatus.Downloaded && bean.Status != DownloadStatus.AlreadyDownloaded)
					{
						// The name lookup is made only after a failure, to tell a name that can't
						// be resolved apart from other errors.
						dnsResolveErrorFlag = !IsHostResolved(bean.ServerPath);
						//An update server download starts again from the beginning: rewind its progress
						if (downDelegate != null)
							downDelegate(RESET_PROGRESS);
					}
				}
			}
			else
			{
				FileDownloadInfo info = new FileDownloadInfo(bean);
				lock (this)
				{
					localDownloader = new LocalDownload(new RendavanUNCAuthenticator());
					httpsDownloader = null;
				}
				try
				{
					localDownloader.StartDownload(info, downDelegate);
				}
				finally
				{
					// DownLoadFinished leaves the bean's status as it is; any other status but
					// AlreadyDownloaded, an exception included, sets Failed.
					switch (info.DlStatus)
					{
						case FileDownloadStatus.DownLoadFinished:
							break;
						case FileDownloadStatus.AlreadyDownloaded:
							bean.Status = DownloadStatus.AlreadyDownloaded;
							break;
						default:
							bean.Status = DownloadStatus.Failed;
							break;
					}
				}
			}
		}

		/// <summary>
		/// Downloads the file of the bean, returns true if it is in its local path
		/// </summary>
		public bool Download(FileToDownloadBean bean)
		{
			Download(bean, null);
			return bean.Status == DownloadStatus.Downloaded || bean.Status == DownloadStatus.AlreadyDownloaded;
		}

		/// <summary>
		/// Downloads the file of an url to a local path
		/// </summary>
		public static void Download(string url, string path, out bool downloaded)
		{
			FileToDownloadBean bean = new FileToDownloadBean();
			bean.ServerPath = url;
			bean.LocalPath = path;
			// A new instance per call, so this form can't be reached by Stop.
			downloaded = new GeneralDownloader().Download(bean);
		}

		public void Stop()
		{
			lock (this)
			{
				if (httpsDownloader != null)
					httpsDownloader.Cancel();
				if (localDownloader != null)
					localDownloader.Cancel();
			}
		}

		private bool IsHttp(string url)
		{
			// Ignores case and leading blanks; a drive path or a network share goes to the local
			// downloader.
			string path = url.Trim().ToLower();
			return path.StartsWith(Uri.UriSchemeHttp + "://") || path.StartsWith(Uri.UriSchemeHttps + "://");
		}

		/// <summary>
		/// Only a SocketException means unresolved; any other error, such as a url Uri can't parse,
		/// counts as resolved.
		/// </summary>
		private bool IsHostResolved(string url)
		{
			try
			{
				Dns.GetHostAddresses(new Uri(url).Host);
			}
			catch (SocketException)
			{
				return false;
			}
			catch (Exception)
			{
			}
			return true;
		}

		/// <summary>
		/// Creates the https downloader with the package download settings
		/// </summary>
		private HttpsFileDownloader CreateHttpsDownloader()
		{
			EnvironmentManager em = EnvironmentManager.Instance;
			HttpsFileDownloader downloader = new HttpsFileDownloader();
			downloader.Logger = logger.Logger;
			downloader.ConnectionSettingsHandler = new Rendavan.ConnectionSettings.ConnectionSettings();
			// A missing or non-numeric setting skips the assignments after it; those before it
			// keep their new values.
			try
			{
				downloader.Certificates = em.HTTPSPackageDomains;
				downloader.BlockSize = int.Parse(em.HTTPSPackageBlockSize);
				downloader.RetryLimit = int.Parse(em.HTTPSPackageRetryLimit);
				downloader.RetryWaitTime = int.Parse(em.HTTPSPackageRetryWaitTime);
				string customHeader = em.HTTPCustomHeader;
				if (customHeader != null && customHeader != String.Empty)
					downloader.UserAgent = customHeader;
			}
			catch (Exception e)
			{
				logger.Logger.Log(Level.DEBUG, "An error ocurred while getting values from the Environment Manager. The default values will be used for the downloads", e);
			}
			return downloader;
		}
	}
}
