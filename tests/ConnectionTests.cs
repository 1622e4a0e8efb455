/*
 * Tests the download, proxy, share and mail code against real local servers started by each test:
 * an HttpListener on a free loopback port, external proxy programs, an HTTPS server run by
 * python3, and a small SMTP responder on a thread. Each test instance gets its own temporary
 * folder and, when missing, the Internet Settings key, and Dispose removes both. The proxy tests
 * change registry values that the application reads through EnvironmentManager, along with this
 * user's proxy values, and restore them in finally blocks. They also clear the connection
 * settings' static state by reflection before and after, so a connection or login from one run is
 * not reused in the next.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using Rendavan.Environment;
using Rendavan.FileDownloader;
using Telrevex.ConnectionSettings;
using Telrevex.FileDownloader;
using Telrevex.Notification;
using Telrevex.UNC_Authenticator;
using Xunit;

namespace Rendavan.Tests
{
	/// <summary>
	/// Downloads over HTTP (loopback server, directly or through an HTTP or SOCKS proxy), from a local
	/// folder and from a network share through UNCServer.exe, with their CRC check and resume; mail notifications.
	/// </summary>
	[Collection("Connection")]
	public class ConnectionTests : IDisposable
	{
		/// <summary>
		/// Per-user key whose ProxyEnable and ProxyServer values ThroughProxy sets and restores.
		/// </summary>
		private const string INTERNET_SETTINGS = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";
		/// <summary>
		/// A unique folder per test instance; xUnit creates a new instance for each test, so tests
		/// do not share files.
		/// </summary>
		private readonly string work = Path.Combine(Path.GetTempPath(), "rendavan-conn-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// The payload served and compared by every download test.
		/// </summary>
		private readonly byte[] content = new byte[100000];
		/// <summary>
		/// True only when this instance created the key, so Dispose never deletes a key that
		/// existed before.
		/// </summary>
		private readonly bool createdInternetSettings;

		public ConnectionTests()
		{
			Directory.CreateDirectory(work);
			// A fixed seed gives the same bytes on every run.
			new Random(7).NextBytes(content);
			// The connection settings read the proxy of this user from the Internet Settings key
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(INTERNET_SETTINGS))
				createdInternetSettings = key == null;
			// Created empty so the proxy tests can open it for writing.
			if (createdInternetSettings)
				Registry.CurrentUser.CreateSubKey(INTERNET_SETTINGS).Close();
		}

		public void Dispose()
		{
			if (createdInternetSettings)
				Registry.CurrentUser.DeleteSubKeyTree(INTERNET_SETTINGS);
			// Deletes the folder recursively, including every downloaded file.
			Directory.Delete(work, true);
		}

		private static string Sha1(byte[] data)
		{
			// Upper-case hex with the dashes removed, the form given to the beans as their CRC.
			using (SHA1 sha = SHA1.Create())
				return BitConverter.ToString(sha.ComputeHash(data)).Replace("-", "");
		}

		private static int FreePort()
		{
			// Port 0 lets the system pick a free port, which is released at once so a server can
			// bind it.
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
			// Every bean downloads to the same path under the test folder, and the folders above
			// it are not created here.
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
			// A background thread, so a listener left open does not keep the process alive; the
			// loop ends when Close makes GetContext throw.
			Thread thread = new Thread(delegate ()
			{
				bool broken = false;
				while (listener.IsListening)
				{
					HttpListenerContext context;
					try { context = listener.GetContext(); }
					catch (Exception) { return; }
					HttpListenerResponse response = context.Response;
					// Any other path gets 404, which the missing-file case relies on.
					if (context.Request.Url.AbsolutePath != "/pkg1.exe")
					{
						response.StatusCode = 404;
						response.Close();
						continue;
					}
					string range = context.Request.Headers["Range"];
					// Only the form bytes=N- is parsed: the first six characters are cut and the
					// trailing dash dropped. Example: bytes=50000- gives 50000, and no header
					// gives 0.
					int from = range == null ? 0 : int.Parse(range.Substring(6).TrimEnd('-'));
					// HEAD gets only the length and is not recorded in ranges.
					if (context.Request.HttpMethod == "HEAD")
					{
						response.ContentLength64 = content.Length;
						response.Close();
						continue;
					}
					// Every GET appends its Range header and a semicolon, under a lock against the
					// test reading at the same time.
					lock (ranges) ranges.Append(range).Append(';');
					// A nonzero start gets 206 with a Content-Range for the rest of the file,
					// while a start of 0 stays 200.
					if (from > 0)
					{
						response.StatusCode = 206;
						response.AddHeader("Content-Range", "bytes " + from + "-" + (content.Length - 1) + "/" + content.Length);
					}
					// The declared length is the whole remainder even for the cut response, so the
					// client receives a short body.
					response.ContentLength64 = content.Length - from;
					if (breakFirst && !broken)
					{
						broken = true;
						// Writes half the content (50000 of the 100000 bytes) from the requested
						// start, and only for the first GET.
						response.OutputStream.Write(content, from, content.Length / 2);
						response.OutputStream.Flush();
						// Abort drops the connection instead of completing the response.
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
				// The CRC of the served bytes, so this download must pass the check.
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
				// The listener answers 404 for this path, so the download fails without raising
				// the name-resolution flag.
				missing.Size = 10;
				GeneralDownloader downloader = new GeneralDownloader();
				Assert.False(downloader.Download(missing));
				Assert.False(downloader.DnsResolveErrorFlag);

				// a downloader given no logger logs nothing
				IFileDownloader direct = FactoryFileDownloader.GetInstance(new ConnectionSettingsBean());
				direct.connectionSettingsBean = new ConnectionSettingsBean();
				direct.fileToDownloadBean = good;
				// Runs the download directly through the factory's downloader and writes over
				// good's local file again.
				direct.StartDownload();
				Assert.Equal(200, direct.ResponseStatus);
				Assert.Equal(content, File.ReadAllBytes(good.LocalPath));
			}
			finally
			{
				// Closing the listener also ends its serving thread.
				listener.Close();
			}
		}

		[Fact]
		public void HttpDownloadResumesWhereTheBrokenConnectionStopped()
		{
			int port = FreePort();
			StringBuilder ranges = new StringBuilder();
			// The first GET is cut halfway.
			HttpListener listener = Serve(port, true, ranges);
			try
			{
				FileToDownloadBean bean = Bean("http://127.0.0.1:" + port + "/pkg1.exe", Sha1(content));
				Assert.True(new GeneralDownloader().Download(bean));
				Assert.Equal(content, File.ReadAllBytes(bean.LocalPath));
				// The first GET asks from 0 and is cut at 50000 bytes; the second must ask from
				// exactly 50000, which shows the partial file was kept and resumed.
				Assert.Equal("bytes=0-;bytes=" + content.Length / 2 + "-;", ranges.ToString());
			}
			finally
			{
				listener.Close();
			}
		}

		/// <summary>
		/// Starts a proxy program on 127.0.0.1:port, names it in this user's Internet Settings with the
		/// settings' proxy login and domain among the accepted domains, and runs the downloads.
		/// </summary>
		private void ThroughProxy(string program, string arguments, int port, string proxyServer, string domain, Action downloads)
		{
			// Relative to HKEY_LOCAL_MACHINE; these are the keys EnvironmentManager writes for
			// HTTPSPackageDomains, User and Password.
			const string PREFERENCES = @"Software\Evritra\System Update\Preferences\";
			string[][] values = {
				new string[] { PREFERENCES + @"UCSettings\HTTPSPackageSettings", "Domains" },
				new string[] { PREFERENCES + @"UserSettings\Connection", "User" },
				new string[] { PREFERENCES + @"UserSettings\Connection", "Password" } };
			// Old values are saved so finally can restore them, or delete a value that did not
			// exist before.
			object[] saved = new object[values.Length];
			for (int i = 0; i < values.Length; i++)
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(values[i][0]))
					saved[i] = key == null ? null : key.GetValue(values[i][1]);
			// Opened for writing; the key exists because the constructor makes sure of it.
			RegistryKey internet = Registry.CurrentUser.OpenSubKey(INTERNET_SETTINGS, true);
			object enable = internet.GetValue("ProxyEnable"), server = internet.GetValue("ProxyServer");

			// Started without the shell so the process handle can be killed in finally.
			Process proxy = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false });
			try
			{
				// Waits up to 100 tries of 100 ms, about 10 seconds, for the proxy port to accept
				// connections.
				for (int i = 0; i < 100 && !Listening(port); i++)
					Thread.Sleep(100);
				// Set through EnvironmentManager so the password is stored protected, as the
				// application stores it.
				EnvironmentManager.Instance.HTTPSPackageDomains = new string[] { domain };
				EnvironmentManager.Instance.User = "rendavan";
				EnvironmentManager.Instance.Password = "secret";
				internet.SetValue("ProxyEnable", 1, RegistryValueKind.DWord);
				internet.SetValue("ProxyServer", proxyServer);
				// Runs after the settings change so the cached login and connections follow the
				// new values.
				ResetConnectionSettings();
				downloads();
			}
			finally
			{
				proxy.Kill();
				proxy.WaitForExit();
				// CreateSubKey reopens or recreates each key, and a value absent before the test
				// is deleted instead of keeping the test's value.
				for (int i = 0; i < values.Length; i++)
					using (RegistryKey key = Registry.LocalMachine.CreateSubKey(values[i][0]))
						if (saved[i] != null)
							key.SetValue(values[i][1], saved[i]);
						else if (key.GetValue(values[i][1]) != null)
							key.DeleteValue(values[i][1]);
				// DeleteValue with false does not throw when the value is missing.
				if (enable == null) internet.DeleteValue("ProxyEnable", false); else internet.SetValue("ProxyEnable", enable);
				if (server == null) internet.DeleteValue("ProxyServer", false); else internet.SetValue("ProxyServer", server);
				internet.Close();
				// Runs again so later tests do not reuse a proxy connection or login from this
				// one.
				ResetConnectionSettings();
			}
		}

		/// <summary>
		/// Downloads pkg1.exe from url with its CRC and returns how the connection settings reached it
		/// </summary>
		private CONNECTION_TYPE DownloadPkg1(string url)
		{
			FileToDownloadBean bean = Bean(url, Sha1(content));
			Assert.True(new GeneralDownloader().Download(bean));
			Assert.Equal(content, File.ReadAllBytes(bean.LocalPath));
			// A new ConnectionSettings reports which connection type serves the url after the
			// download.
			return new Rendavan.ConnectionSettings.ConnectionSettings().GetConnectionForURL(url).ConnectionType;
		}

		private static bool Listening(int port)
		{
			// A refused connection means the port is not listening yet; other exceptions
			// propagate.
			try { new TcpClient("127.0.0.1", port).Close(); return true; }
			catch (SocketException) { return false; }
		}

		/// <summary>
		/// The connection settings keep one connection per host and the stored proxy login for the
		/// whole run: start them again from the settings, as a new run of the program does.
		/// </summary>
		private static void ResetConnectionSettings()
		{
			// The private static fields connectionList, user and pssword are reached by
			// reflection, so renaming any of them makes GetField return null and this method
			// throw.
			BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Static;
			Type type = typeof(Rendavan.ConnectionSettings.ConnectionSettings);
			((Hashtable)type.GetField("connectionList", flags).GetValue(null)).Clear();
			// Password is read through EnvironmentManager, so the field gets the unprotected text,
			// trimmed.
			type.GetField("user", flags).SetValue(null, EnvironmentManager.Instance.User.Trim());
			type.GetField("pssword", flags).SetValue(null, EnvironmentManager.Instance.Password.Trim());
		}

		[Fact]
		public void HttpDownloadGoesThroughTheProxyWithTheStoredLogin()
		{
			// squid (Debian package squid) asking for a Basic login; the framework never sends a loopback
			// address through a proxy, so the server is named update.rendavan.test in the proxy's own hosts file
			int port = FreePort(), serverPort = FreePort();
			// Hosts file read only by the proxy, mapping the test name to loopback.
			File.WriteAllText(Path.Combine(work, "hosts"), "127.0.0.1 update.rendavan.test\n");
			// Credential file for the proxy's Basic login check, read by its helper program.
			File.WriteAllText(Path.Combine(work, "passwd"), "rendavan:$apr1$rendavan$5vx9xEQU7Kwo8lsl1qdUX1\n");
			// The proxy listens on the chosen port, keeps no cache or logs, requires a login for
			// every request and rewrites Host to the loopback server's port.
			File.WriteAllText(Path.Combine(work, "squid.conf"), string.Format(
				"http_port 127.0.0.1:{0}\npid_filename none\ncache_log /dev/null\naccess_log none\ncache deny all\n" +
				"shutdown_lifetime 0\nhosts_file {1}/hosts\nauth_param basic program /usr/lib/squid/basic_ncsa_auth {1}/passwd\n" +
				"acl login proxy_auth REQUIRED\nhttp_access allow login\nhttp_access deny all\n" +
				"request_header_access Host deny all\nrequest_header_replace Host 127.0.0.1:{2}\n", port, work, serverPort));
			HttpListener listener = Serve(serverPort, false, new StringBuilder());
			try
			{
				// the proxy given as host:port, and as a url
				foreach (string proxyServer in new string[] { "127.0.0.1:" + port, "http://127.0.0.1:" + port })
					ThroughProxy("squid", "-N -f " + Path.Combine(work, "squid.conf"), port, proxyServer, "update.rendavan.test",
						delegate
						{
							// The download must succeed through the proxy and report a PROXY
							// connection.
							Assert.Equal(CONNECTION_TYPE.PROXY, DownloadPkg1("http://update.rendavan.test:" + serverPort + "/pkg1.exe"));
							// the stored login's password is not kept as it is typed
							using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Evritra\System Update\Preferences\UserSettings\Connection"))
								Assert.NotEqual("secret", key.GetValue("Password"));
						});
			}
			finally
			{
				listener.Close();
			}
		}

		[Fact]
		public void HttpsDownloadThroughTheSocksProxyNeedsAnAcceptedCertificate()
		{
			// microsocks (Debian package microsocks); the https update server's stand-in (stubs/httpsserver)
			// serves pkg1.exe with a certificate for update.rendavan.test, a plain http server serves it too:
			// without a certificate no name is accepted, not even the url's own
			File.WriteAllBytes(Path.Combine(work, "pkg1.exe"), content);
			int port = FreePort(), httpsPort = FreePort(), httpPort = FreePort();
			ProcessStartInfo server = new ProcessStartInfo("python3", Path.Combine(GuiControlsTests.RepositoryRoot(), "stubs", "httpsserver", "serve.py") +
				" " + httpsPort + " " + work) { UseShellExecute = false };
			// its key and certificate go with the test's folder
			server.EnvironmentVariables["TMPDIR"] = work;
			Process https = Process.Start(server);
			HttpListener http = Serve(httpPort, false, new StringBuilder());
			try
			{
				// Waits up to about 10 seconds for the HTTPS port.
				for (int i = 0; i < 100 && !Listening(httpsPort); i++)
					Thread.Sleep(100);
				string url = "https://127.0.0.1:" + httpsPort + "/pkg1.exe";
				// The SOCKS proxy is named as socks=host:port; with update.rendavan.test accepted,
				// the HTTPS download must succeed and report a SOCK connection.
				ThroughProxy("microsocks", "-i 127.0.0.1 -p " + port, port, "socks=127.0.0.1:" + port, "update.rendavan.test",
					delegate { Assert.Equal(CONNECTION_TYPE.SOCK, DownloadPkg1(url)); });
				// Two refused cases: the HTTPS url with only another name accepted, and a plain
				// HTTP url with its own host accepted; each must throw
				// CertificateValidationException.
				foreach (string[] refused in new string[][] { new string[] { url, "other.rendavan.test" },
					new string[] { "http://127.0.0.1:" + httpPort + "/pkg1.exe", "127.0.0.1" } })
					ThroughProxy("microsocks", "-i 127.0.0.1 -p " + port, port, "socks=127.0.0.1:" + port, refused[1],
						delegate { Assert.Throws<CertificateValidationException>(delegate () { new GeneralDownloader().Download(Bean(refused[0], Sha1(content))); }); });
			}
			finally
			{
				// Stops both servers whether or not the assertions passed.
				http.Close();
				https.Kill();
				https.WaitForExit();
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
			// No .tmp file may remain next to the result after a successful copy.
			Assert.False(File.Exists(good.LocalPath + ".tmp"));

			File.Delete(good.LocalPath);
			FileToDownloadBean bad = Bean(source, Sha1(new byte[] { 1 }));
			Assert.False(new GeneralDownloader().Download(bad));
			// The failed local copy must end with status Failed and no file left.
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

			// The same downloader is used for both calls.
			GeneralDownloader downloader = new GeneralDownloader();
			long stoppedAt = 0;
			// The progress callback stops the download on its first call and records the byte
			// count it reported.
			downloader.Download(bean, delegate (long bytes)
			{
				if (stoppedAt == 0)
				{
					stoppedAt = bytes;
					downloader.Stop();
				}
			});
			// After Stop the destination file does not exist yet.
			Assert.False(File.Exists(bean.LocalPath));
			Assert.True(stoppedAt > 0 && stoppedAt < content.Length);

			long resumedFrom = -1;
			// Records the first progress value of the second call, which must equal where the
			// first call stopped.
			downloader.Download(bean, delegate (long bytes)
			{
				if (resumedFrom < 0)
					resumedFrom = bytes;
			});
			Assert.Equal(stoppedAt, resumedFrom);
			Assert.Equal(Telrevex.FileDownloader.DownloadStatus.Downloaded, bean.Status);
			Assert.Equal(content, File.ReadAllBytes(bean.LocalPath));
			// No .log file may be left after the download completes.
			Assert.False(File.Exists(bean.LocalPath + ".log"));
		}

		[Fact]
		public void LocalDownloadFromAnUnreachableRepositoryRaisesConnectException()
		{
			// This folder is never created, so the repository cannot be reached.
			FileToDownloadBean bean = Bean(Path.Combine(work, "nowhere", "pkg1", "pkg1.exe"), null);
			// The missing source raises ConnectException instead of returning false, and the
			// status is still set to Failed.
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
			// Set in this process before the share server is used, so that \\host\share\repo maps
			// to the folder made above.
			System.Environment.SetEnvironmentVariable("UNCSERVER_SHARE_ROOT", root);
			UNCAuthenticator unc = new UNCAuthenticator("TVSUAPPLICATION", @"\\host\share\repo");
			// a server left by another test serves another root
			unc.Shutdown();
			try
			{
				unc.StoreCredentials("user", "secret");
				unc.Connect(@"\\host\share\repo");
				// A successful Connect records true for its path in ConnectStatusTable.
				Assert.True((bool)UNCAuthenticator.ConnectStatusTable[@"\\host\share\repo"]);

				FileToDownloadBean bean = Bean(@"\\host\share\repo\pkg1\pkg1.exe", Sha1(content));
				// Names the share the file comes from, so the download goes through the connection
				// made above.
				bean.RepositoryLocation = @"\\host\share\repo";
				// The local folder is created here before the share download.
				Directory.CreateDirectory(Path.GetDirectoryName(bean.LocalPath));
				Assert.True(new GeneralDownloader().Download(bean));
				Assert.Equal(content, File.ReadAllBytes(bean.LocalPath));

				Exception e = Assert.Throws<ConnectionFailureException>(delegate () { unc.Connect(@"\\host\missing"); });
				Assert.Equal("Unable to access local repository", e.Message);
				// A failed Connect records false for that path as well as throwing.
				Assert.False((bool)UNCAuthenticator.ConnectStatusTable[@"\\host\missing"]);
			}
			finally
			{
				unc.Shutdown();
				// Removed so later tests start without it.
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
			// A minimal SMTP responder: it greets, answers 250 to each command and 354 to DATA,
			// takes message lines until a lone dot, and stops on QUIT; every received line is
			// recorded.
			Thread thread = new Thread(delegate ()
			{
				using (TcpClient client = server.AcceptTcpClient())
				using (StreamReader reader = new StreamReader(client.GetStream()))
				using (StreamWriter writer = new StreamWriter(client.GetStream()))
				{
					// AutoFlush sends each reply at once, as the client waits for it before its
					// next command.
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
			// Not a background thread, since the test joins it below.
			thread.Start();
			try
			{
				// The first address must reach RCPT TO and both texts must reach the message; host
				// and port point at the responder.
				new Mail().Send("admin@example.org", "update@example.org", "", "", "Updates installed", "3 updates",
					"", "", "127.0.0.1", port.ToString(), "");
				// Passes once the conversation ends, by QUIT or by the client closing, within 10
				// seconds.
				Assert.True(thread.Join(10000));
			}
			finally
			{
				// Stops the listener even when the join timed out.
				server.Stop();
			}
			string text = received.ToString();
			// The space after RCPT TO: is removed before the check, so both spacings pass.
			Assert.Contains("RCPT TO:<admin@example.org>", text.Replace(": <", ":<"));
			Assert.Contains("Updates installed", text);
			Assert.Contains("3 updates", text);
		}
	}
}
