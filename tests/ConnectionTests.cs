using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using Rendavan.FileDownloader;
using Telrevex.FileDownloader;
using Telrevex.Notification;
using Telrevex.UNC_Authenticator;
using UNCRemoting;
using Xunit;

namespace Rendavan.Tests
{
	/// <summary>
	/// Downloads over HTTP (loopback server), from a local folder and from a network share
	/// through UNCServer.exe, with their CRC check and resume; mail notifications.
	/// </summary>
	[Collection("Connection")]
	public class ConnectionTests : IDisposable
	{
		private const string INTERNET_SETTINGS = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";
		private readonly string work = Path.Combine(Path.GetTempPath(), "rendavan-conn-" + Guid.NewGuid().ToString("N"));
		private readonly byte[] content = new byte[100000];
		private readonly bool createdInternetSettings;

		public ConnectionTests()
		{
			Directory.CreateDirectory(work);
			new Random(7).NextBytes(content);
			// The connection settings read the proxy of this user from the Internet Settings key
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(INTERNET_SETTINGS))
				createdInternetSettings = key == null;
			if (createdInternetSettings)
				Registry.CurrentUser.CreateSubKey(INTERNET_SETTINGS).Close();
		}

		public void Dispose()
		{
			if (createdInternetSettings)
				Registry.CurrentUser.DeleteSubKeyTree(INTERNET_SETTINGS);
			Directory.Delete(work, true);
		}

		private static string Sha1(byte[] data)
		{
			using (SHA1 sha = SHA1.Create())
				return BitConverter.ToString(sha.ComputeHash(data)).Replace("-", "");
		}

		private static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		private FileToDownloadBean Bean(string serverPath, string crc)
		{
			FileToDownloadBean bean = new FileToDownloadBean();
			bean.ServerPath = serverPath;
			bean.LocalPath = Path.Combine(work, "tvsutemp", "pkg1", "pkg1.exe");
			bean.CRC = crc;
			return bean;
		}

		/// <summary>
		/// Serves content at /pkg1.exe on 127.0.0.1; the first GET is cut after half the file
		/// when breakFirst is set. Returns the listener and the Range header of every GET.
		/// </summary>
		private HttpListener Serve(int port, bool breakFirst, StringBuilder ranges)
		{
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			Thread thread = new Thread(delegate ()
			{
				bool broken = false;
				while (listener.IsListening)
				{
					HttpListenerContext context;
					try { context = listener.GetContext(); }
					catch (Exception) { return; }
					HttpListenerResponse response = context.Response;
					if (context.Request.Url.AbsolutePath != "/pkg1.exe")
					{
						response.StatusCode = 404;
						response.Close();
						continue;
					}
					string range = context.Request.Headers["Range"];
					int from = range == null ? 0 : int.Parse(range.Substring(6).TrimEnd('-'));
					if (context.Request.HttpMethod == "HEAD")
					{
						response.ContentLength64 = content.Length;
						response.Close();
						continue;
					}
					lock (ranges) ranges.Append(range).Append(';');
					if (from > 0)
					{
						response.StatusCode = 206;
						response.AddHeader("Content-Range", "bytes " + from + "-" + (content.Length - 1) + "/" + content.Length);
					}
					response.ContentLength64 = content.Length - from;
					if (breakFirst && !broken)
					{
						broken = true;
						response.OutputStream.Write(content, from, content.Length / 2);
						response.OutputStream.Flush();
						response.Abort();
						continue;
					}
					response.OutputStream.Write(content, from, content.Length - from);
					response.Close();
				}
			});
			thread.IsBackground = true;
			thread.Start();
			return listener;
		}

		[Fact]
		public void HttpDownloadChecksTheCrc()
		{
			int port = FreePort();
			HttpListener listener = Serve(port, false, new StringBuilder());
			try
			{
				FileToDownloadBean good = Bean("http://127.0.0.1:" + port + "/pkg1.exe", Sha1(content));
				Assert.True(new GeneralDownloader().Download(good));
				Assert.Equal(Telrevex.FileDownloader.DownloadStatus.Downloaded, good.Status);
				Assert.Equal(content, File.ReadAllBytes(good.LocalPath));

				// The same file with a CRC it does not match is deleted and marked failed
				File.Delete(good.LocalPath);
				FileToDownloadBean bad = Bean("http://127.0.0.1:" + port + "/pkg1.exe", Sha1(new byte[] { 1 }));
				Assert.False(new GeneralDownloader().Download(bad));
				Assert.Equal(Telrevex.FileDownloader.DownloadStatus.FAILED, bad.Status);
				Assert.False(File.Exists(bad.LocalPath));

				FileToDownloadBean missing = Bean("http://127.0.0.1:" + port + "/missing.exe", null);
				missing.Size = 10;
				GeneralDownloader downloader = new GeneralDownloader();
				Assert.False(downloader.Download(missing));
				Assert.False(downloader.DnsResolveErrorFlag);
			}
			finally
			{
				listener.Close();
			}
		}

		[Fact]
		public void HttpDownloadResumesWhereTheBrokenConnectionStopped()
		{
			int port = FreePort();
			StringBuilder ranges = new StringBuilder();
			HttpListener listener = Serve(port, true, ranges);
			try
			{
				FileToDownloadBean bean = Bean("http://127.0.0.1:" + port + "/pkg1.exe", Sha1(content));
				Assert.True(new GeneralDownloader().Download(bean));
				Assert.Equal(content, File.ReadAllBytes(bean.LocalPath));
				Assert.Equal("bytes=0-;bytes=" + content.Length / 2 + "-;", ranges.ToString());
			}
			finally
			{
				listener.Close();
			}
		}

		[Fact]
		public void LocalFolderDownloadChecksTheCrc()
		{
			string source = Path.Combine(work, "repository", "pkg1", "pkg1.exe");
			Directory.CreateDirectory(Path.GetDirectoryName(source));
			File.WriteAllBytes(source, content);

			FileToDownloadBean good = Bean(source, Sha1(content));
			Assert.True(new GeneralDownloader().Download(good));
			Assert.Equal(content, File.ReadAllBytes(good.LocalPath));
			Assert.False(File.Exists(good.LocalPath + ".tmp"));

			File.Delete(good.LocalPath);
			FileToDownloadBean bad = Bean(source, Sha1(new byte[] { 1 }));
			Assert.False(new GeneralDownloader().Download(bad));
			Assert.Equal(Telrevex.FileDownloader.DownloadStatus.Failed, bad.Status);
			Assert.False(File.Exists(bad.LocalPath));
		}

		[Fact]
		public void LocalDownloadResumesAfterAStop()
		{
			string source = Path.Combine(work, "repository", "pkg1", "pkg1.exe");
			Directory.CreateDirectory(Path.GetDirectoryName(source));
			File.WriteAllBytes(source, content);
			FileToDownloadBean bean = Bean(source, Sha1(content));

			GeneralDownloader downloader = new GeneralDownloader();
			long stoppedAt = 0;
			downloader.Download(bean, delegate (long bytes)
			{
				if (stoppedAt == 0)
				{
					stoppedAt = bytes;
					downloader.Stop();
				}
			});
			Assert.False(File.Exists(bean.LocalPath));
			Assert.True(stoppedAt > 0 && stoppedAt < content.Length);

			long resumedFrom = -1;
			downloader.Download(bean, delegate (long bytes)
			{
				if (resumedFrom < 0)
					resumedFrom = bytes;
			});
			Assert.Equal(stoppedAt, resumedFrom);
			Assert.Equal(Telrevex.FileDownloader.DownloadStatus.Downloaded, bean.Status);
			Assert.Equal(content, File.ReadAllBytes(bean.LocalPath));
			Assert.False(File.Exists(bean.LocalPath + ".log"));
		}

		[Fact]
		public void LocalDownloadFromAnUnreachableRepositoryRaisesConnectException()
		{
			FileToDownloadBean bean = Bean(Path.Combine(work, "nowhere", "pkg1", "pkg1.exe"), null);
			Assert.Throws<ConnectException>(delegate () { new GeneralDownloader().Download(bean, null); });
			Assert.Equal(Telrevex.FileDownloader.DownloadStatus.Failed, bean.Status);
		}

		[Fact]
		public void ShareDownloadGoesThroughUNCServer()
		{
			string root = Path.Combine(work, "shares");
			string source = Path.Combine(root, "host", "share", "repo", "pkg1", "pkg1.exe");
			Directory.CreateDirectory(Path.GetDirectoryName(source));
			File.WriteAllBytes(source, content);
			System.Environment.SetEnvironmentVariable("UNCSERVER_SHARE_ROOT", root);
			UNCAuthenticator unc = new UNCAuthenticator("TVSUAPPLICATION", @"\\host\share\repo");
			try
			{
				unc.StoreCredentials("user", "secret");
				Assert.True((bool)UNCAuthenticator.ConnectStatusTable[@"\\host\share\repo"]);

				Connector connector = UNCAuthenticator.UNCConnector;
				connector.DoEvent(UNCAction.CheckFileOrFolderExist, @"\\host\share\repo\pkg1");
				Assert.True(((GeneralStatus)connector.Current).IsSuccess);
				connector.DoEvent(UNCAction.Files, @"\\host\share\repo\pkg1");
				Assert.Equal(new string[] { @"\\host\share\repo\pkg1\pkg1.exe" }, ((FileOrFolderStatus)connector.Current).Files);

				FileToDownloadBean bean = Bean(@"\\host\share\repo\pkg1\pkg1.exe", Sha1(content));
				bean.RepositoryLocation = @"\\host\share\repo";
				Directory.CreateDirectory(Path.GetDirectoryName(bean.LocalPath));
				Assert.True(new GeneralDownloader().Download(bean));
				Assert.Equal(content, File.ReadAllBytes(bean.LocalPath));

				Exception e = Assert.Throws<ConnectionFailureException>(delegate () { unc.Connect(@"\\host\missing"); });
				Assert.Equal("Unable to access local repository", e.Message);
				Assert.False((bool)UNCAuthenticator.ConnectStatusTable[@"\\host\missing"]);
			}
			finally
			{
				unc.Shutdown();
				System.Environment.SetEnvironmentVariable("UNCSERVER_SHARE_ROOT", null);
			}
		}

		[Fact]
		public void MailIsDeliveredToTheSmtpServer()
		{
			TcpListener server = new TcpListener(IPAddress.Loopback, 0);
			server.Start();
			int port = ((IPEndPoint)server.LocalEndpoint).Port;
			StringBuilder received = new StringBuilder();
			Thread thread = new Thread(delegate ()
			{
				using (TcpClient client = server.AcceptTcpClient())
				using (StreamReader reader = new StreamReader(client.GetStream()))
				using (StreamWriter writer = new StreamWriter(client.GetStream()))
				{
					writer.AutoFlush = true;
					writer.Write("220 localhost\r\n");
					bool data = false;
					for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
					{
						received.Append(line).Append('\n');
						if (data)
						{
							if (line == ".") { data = false; writer.Write("250 queued\r\n"); }
							continue;
						}
						if (line.StartsWith("DATA")) { data = true; writer.Write("354 go on\r\n"); }
						else if (line.StartsWith("QUIT")) { writer.Write("221 bye\r\n"); break; }
						else if (line.StartsWith("EHLO")) writer.Write("250-localhost\r\n250 OK\r\n");
						else writer.Write("250 OK\r\n");
					}
				}
			});
			thread.Start();
			try
			{
				new Mail().Send("admin@example.org", "update@example.org", "", "", "Updates installed", "3 updates",
					"", "", "127.0.0.1", port.ToString(), "");
				Assert.True(thread.Join(10000));
			}
			finally
			{
				server.Stop();
			}
			string text = received.ToString();
			Assert.Contains("RCPT TO:<admin@example.org>", text.Replace(": <", ":<"));
			Assert.Contains("Updates installed", text);
			Assert.Contains("3 updates", text);
		}
	}
}
