namespace Telrevex.ConnectionSettings
{
	using System;
    using System.Net;
    using System.IO;
	using System.Diagnostics;
	using System.Runtime.InteropServices;
	using System.Threading;
	using System.Data;
	using Telrevex.Util.Log;
	using System.Collections;
	using Microsoft.Win32;
	using System.Windows.Forms;
	using System.Drawing;

	/// <summary>
	/// This class implements the IConnectionSettings interface.
	/// This class is used to discover the connection type that the application should
	/// use to connect to an URI (url-based). The connection type can be
	/// DIRECT, PROXY or SOCKS
	/// </summary>
	public class ConnectionSettings: IConnectionSettings
	{
		private ILogger logger = null;
		private ConnectionSettingsBean connectionSettingsBean = null;
		private ArrayList connectionList = null;
		/// <summary>
		/// Static, so the ShowDialog setter affects every instance in the process.
		/// </summary>
		private static bool showDialog = true;
		private Form owner = null;
		
		/// <summary>
		/// Handed to ProxyAuthenticator as MaxFail when a 407 reply opens the dialog.
		/// </summary>
		int maxAttempts = 3;
		Icon icon = null;
		String dialogTitle = null;
		String dialogHeading = null;
		String dialogUser = null;
		String dialogPassword = null;
		String dialogSavePassword = null;
		String dialogOK = null;
		String dialogCancel = null;

		String user = null;
		String pssword = null;
		String proxyServer = "";
		String userAgent = null;
		/// <summary>
		/// These three fields carry data to and from the DynamicLoadAutoConfigURL thread. They are
		/// set before Start and read after Join.
		/// </summary>
		Uri connectionUri = null;
		String connectionAutoConfigURL = null;
		AutoScriptEvaluationException connectionException = null;

        public ConnectionSettings()
        {
        }


        /// <summary>
		/// <para>
		/// There are two types of proxy configuration.
		/// </para>
		/// <para>
		/// 1. Global one proxy to resolve all protocols.  In this case string
		/// looks like "IP:port".
		/// </para>
		/// <para>
		/// 2. Disparate proxy to resolve different protocols.  In
		/// this case string looks like
		/// "http=...;ftp=...;https=...;socks=...".
		/// </para>
		/// </summary>
		private void GetProxyType(String proxy)
		{
			char [] splitter = {';'};
			
			String [] connections = proxy.Split(splitter);
			
			foreach(String connection in connections) 
			{
				// Any entry containing "http", which includes "https", becomes a proxy, and
				// "socks" becomes SOCKS. Entries naming neither ftp nor gopher, such as a bare
				// "IP:port", become a proxy; ftp and gopher entries are dropped. Example:
				// "http=a:80;ftp=b:21;socks=c:1080" yields a proxy, then a SOCKS entry, with each
				// whole entry string passed on.
				if (connection.IndexOf("http=") >= 0 || connection.IndexOf("http") >= 0 || 
					connection.IndexOf("https=") >= 0 || connection.IndexOf("https") >= 0) 
					connectionList.Add(ConnectionType.ProxyConnection(connection));
				else if (connection.IndexOf("socks=") >= 0 || connection.IndexOf("socks") >= 0) 
					connectionList.Add(ConnectionType.SocksConnection(connection));
				else if (connection.IndexOf("ftp") < 0 && connection.IndexOf("gopher") < 0) 
					connectionList.Add(ConnectionType.ProxyConnection(connection));
        	}
		}


		/// <summary>
		/// Tries entries in list order and returns on the first success. Each entry's exception is
		/// caught and logged so the next entry is tried. An exception escapes the loop only when
		/// the list has exactly one entry. An empty or exhausted list ends in
		/// ProxyConnectionException.
		/// </summary>
		private void Connect(Uri uri)
		{
			try 
			{
				for(int i=0; i<connectionList.Count ; i++) 
				{
					Connection connection = (Connection)connectionList[i];
					try 
					{
						switch(connection.ConnectionType) 
						{
							case CONNECTION_TYPE.SOCK:
								// This throw is caught by the per-entry catch below, so later
								// entries are still tried.
								if (SocksConnection(uri, connection)) return;
								else throw new SocksConnectionException("Unable to connect to the Socks Server");
							case CONNECTION_TYPE.DIRECT:
							case CONNECTION_TYPE.PROXY:
								if (HttpAndDirectConnection(uri, connection)) return;
								else break;
							default:
								logger.Log(Level.Warning, 
									String.Format("Uknown connection type: {0}", connection.ConnectionType));
								break;
						}
					}
					catch (Exception ex) 
					{
						logger.Log(Level.Severe, ex.Message);
						if (connectionList.Count == 1) 
							throw ex;
					}
				}
			}
			catch (Exception ex) 
			{
				throw ex;
			}

			throw new ProxyConnectionException("Unable to connect to the server");
		}
		
		
		/// <summary>
		/// On success the bean gets type SOCK plus this entry's host, and both authentication flags
		/// are cleared. Returns false when the request fails without an exception; any exception
		/// becomes SocksConnectionException.
		/// </summary>
		private bool SocksConnection(Uri uri, Connection connection)
		{
			bool retorno = false;
			try 
			{
				String str = String.Format("socks={0}:{1}", connection.HostIP, connection.HostPort);
				SocksSSLConnector.SocksConnector socksConnector = new SocksSSLConnector.SocksConnector();
				socksConnector.url = uri.ToString();
				socksConnector.ProxyName(str);
				socksConnector.ServerName(uri.Host);
				socksConnector.ObjectName(uri.AbsolutePath);
				socksConnector.SocksWebConnect();

				if (userAgent != null && userAgent != String.Empty) 
				{
					String userAgentString = "User-Agent: "+userAgent+"\n\r";
					socksConnector.AddRequestHeaders(userAgentString);
				}

				if (socksConnector.SocksWebRequest()) 
				{
					socksConnector.CloseInternetHandles();
					connectionSettingsBean.ConnectionType = CONNECTION_TYPE.SOCK;
					connectionSettingsBean.HostAddress = connection.HostIP;
					connectionSettingsBean.HostPort = connection.HostPort;
					connectionSettingsBean.NeedsAuthentication = false;
					connectionSettingsBean.StoreCredentials = false;
					retorno = true;
				}
			}
			catch (Exception) 
			{
				throw new SocksConnectionException("Error conecting to socks server");
			}

			return retorno;
		}


		/// <summary>
		/// Sends a HEAD request through the entry's proxy, or with an empty proxy for DIRECT. It
		/// returns true or throws. Any reply other than 407 counts as reaching the server. A 407
		/// opens the credential dialog unless ShowDialog is false.
		/// </summary>
		private bool HttpAndDirectConnection(Uri uri, Connection connection)
		{
			bool retorno = false;
			HttpWebRequest request = null;
			HttpWebResponse response = null;

			logger.Log(Level.Info, 
				String.Format("proxy: {0} port: {1}", 
				connection.HostIP, connection.HostPort));

			try
			{
				// The bean is filled before the request, so it describes this entry even if the
				// request throws. The next entry overwrites it.
				connectionSettingsBean.ConnectionType = connection.ConnectionType;
				connectionSettingsBean.HostAddress = connection.HostIP;
				connectionSettingsBean.HostPort = connection.HostPort;
				connectionSettingsBean.StoreCredentials = false;
				connectionSettingsBean.NeedsAuthentication = false;

				request = (HttpWebRequest) WebRequest.Create(uri);
				if (userAgent != null && userAgent != String.Empty) request.UserAgent = userAgent;

				if (connection.ConnectionType == CONNECTION_TYPE.PROXY)
					request.Proxy = new WebProxy(connection.HostIP, connection.HostPort);
				else if (connection.ConnectionType == CONNECTION_TYPE.DIRECT)
					request.Proxy = GlobalProxySelection.GetEmptyWebProxy();

				Console.WriteLine(request.Proxy);
				// Credentials from User and Password are attached up front, so a proxy that needs
				// them should not answer 407. NetworkCredential splits off any domain part.
				if (user != null && user.Length > 0) 
				{
					request.Proxy.Credentials = connectionSettingsBean.NetworkCredential(user, pssword);
					connectionSettingsBean.User = user;
					connectionSettingsBean.Password = pssword;
					connectionSettingsBean.NeedsAuthentication = true;
				}

				request.Method = "HEAD";
				request.KeepAlive = false;
 				// Milliseconds: 30000 is 30 seconds.
 				request.Timeout = 30000;				
				response = (HttpWebResponse)request.GetResponse();

				retorno = true;
			}
			catch (WebException e) 
			{
				// Stays 0 unless an inner WebException carries an HTTP response.
				Int32 status = 0;
				
				if(e.StackTrace != null)
					logger.Log(Level.Info, "Debug Log:  ExceptionStack trace:" + e.StackTrace + " status:"+e.Status);

				if(e.InnerException != null)
				{
					logger.Log(Level.Severe, "Debug Log: InterExcpetion content string:"+e.InnerException.ToString() + " uri:" + uri.AbsoluteUri);

					if( e.InnerException is WebException)
					{
						WebException webException = e.InnerException as WebException;
						if(webException.Response != null)
						{
							status = (Int32)((HttpWebResponse)webException.Response).StatusCode;
							logger.Log(Level.Severe, "Debug Log: InterExcpetion is WebExcpetion, StatusCode is:" + status.ToString());
						}
						else
							logger.Log(Level.Severe, "Debug Log: InterExcpetion is WebExcpetion, response is null");
	
					}
					else
					{

						if(e.InnerException.StackTrace != null)
							logger.Log(Level.Severe, "Debug Log: InterExcpetion is not WebExcpetion StackTrace: " + e.InnerException.StackTrace);
						else 
							logger.Log(Level.Severe, "Debug Log: InterExcpetion is not WebExcpetion, stack trace is null");

						if(e.InnerException.Message != null)
							logger.Log(Level.Severe, "Debug Log: InterExcpetion is not WebExcpetion message: " + e.InnerException.Message);
						else 
							logger.Log(Level.Severe, "Debug Log: InterExcpetion is not WebExcpetion, Message is null");

						if(e.InnerException.Source != null)
							logger.Log(Level.Severe, "Debug Log: InterExcpetion is not WebExcpetion Source: " + e.InnerException.Source);
						else
							logger.Log(Level.Severe, "Debug Log: InterExcpetion is not WebExcpetion, source is null");
					}
				}
				else
				{
					logger.Log(Level.Severe, "Debug Log: InterException is null, uri:" +uri.AbsoluteUri);
				}

				// No 407 and no response means no HTTP reply arrived at all, so this route counts
				// as failed.
				if(status != 407 && e.Response == null)
				{
					logger.Log(Level.Severe, "Debug Log: starts to throw exception code:" + status.ToString());
					throw new ProxyConnectionException("Cannot connect to the proxy server");
				}

				HttpStatusCode proxyCode; 
				if(status == 407)
					proxyCode = (HttpStatusCode)407;
				else
					proxyCode = ((HttpWebResponse) e.Response).StatusCode;

				// Any other status, such as 404, still returns true because the host answered
				// through this route.
				if ( proxyCode == (HttpStatusCode)407 ) 
				{
					if (!showDialog) 
						throw new ProxyAuthenticationException("Error authenitcating with server");

					logger.Log(Level.Warning, "Proxy Authentication required");

					connectionSettingsBean.NeedsAuthentication = true;

					ProxyAuthenticator authenticator = new ProxyAuthenticator();
					authenticator.Owner = owner;
					authenticator.MaxFail = maxAttempts;
					authenticator.DialogTitle = dialogTitle;
					authenticator.DialogHeading = dialogHeading;
					authenticator.DialogUser = dialogUser;
					authenticator.DialogPassword = dialogPassword;
					authenticator.DialogSavePassword = dialogSavePassword;
					authenticator.DialogOk = dialogOK;
					authenticator.DialogCancel = dialogCancel;
					authenticator.DialogIcon = icon;
					authenticator.Logger = logger;

					if (!authenticator.Authenticate(uri, connectionSettingsBean)) 
					{
						if (authenticator.Canceled) 
							throw new ProxyAuthenticationCanceledException("The user canceled the authetincation");

						throw new ProxyAuthenticationException("Error authenitcating with server");
					}

					// Save user and password in order to set them a new time without user intervention
					// in the next connection
					ProxyAuthenticator.Proxy_user = connectionSettingsBean.User;
					ProxyAuthenticator.Proxy_password = connectionSettingsBean.Password;

					retorno = true;
				}
				else 
				{
					retorno = true;
				}
			}
			catch  (Exception exc) 
			{
				// Reached only by exceptions from the try block; exceptions thrown inside the
				// WebException handler above pass straight to the caller.
				logger.Log(Level.Severe, "System exception at HttpAndDirectConnection");
				throw exc;
			}
			finally 
			{
				if (response != null) response.Close();
			}

			return retorno;
		}

		/// <summary>
		/// Set the user name in order to avoid user intervention.
		/// If the user is not set, the class will call dialog
		/// box to get information about user.
		/// </summary>
		public String User 
		{
			set
			{
				user = value;
			}
		}


		/// <summary>
		/// Set the password in order to avoid user intervention.
		/// If the password is not set, the class will call dialog
		/// box to get information about password.
		/// </summary>
		public String Password 
		{
			set
			{
                pssword = value;
			}
		}


		/// <summary>
		/// Set the logger class to output debug information
		/// </summary>
		public ILogger Logger 
		{
			set
			{
				logger = value;
			}
		}


		/// <summary>
		/// Turn on and off the user interface for getting user and password
		/// dialog box. If false, the user must call method setUser() and setPassword()
		/// If this value is not set, the default value is true.
		/// </summary>
		public static bool ShowDialog
		{
			set
			{
				showDialog = value;
			}
		}

		public int MaxFail 
		{
			set 
			{
				maxAttempts = value;
			}
		}

		public Icon DialogIcon 
		{
			set 
			{
				icon = value;
			}
		}

		public String DialogTitle 
		{
			set 
			{
				dialogTitle = value;
			}
		}

		public String DialogHeading 
		{
			set 
			{
				dialogHeading = value;
			}
		}

		public String DialogUser 
		{
			set 
			{
				dialogUser = value;
			}
		}

		public String DialogPassword 
		{
			set 
			{
				dialogPassword = value;
			}
		}

		public String DialogSavePassword 
		{
			set 
			{
				dialogSavePassword = value;
			}
		}

		public String DialogOk 
		{
			set 
			{
				dialogOK = value;
			}
		}

		public String DialogCancel 
		{
			set 
			{
				dialogCancel = value;
			}
		}

		public Form Owner 
		{
			get 
			{
				return owner;
			}
			set 
			{
				owner = value;
			}
		}

		public String UserAgent 
		{
			set 
			{
				userAgent = value;
			}
		}

		/// <summary>
		/// This is just a "workaround" to avoid a windows forms bug.
		/// For some reason, running the autoscript diretly, will cause a 
		/// error in the MDI of the commons class.
		/// In other words, if use launch this commons from a windows form
		/// (like bios configuration), or even form a 'normal' processes
		/// (C# generated) the autoconfiguration script will cause a error
		/// in the application.
		/// </summary>
		private void DynamicLoadAutoConfigURL()
		{
			// Cleared first so an exception from an earlier call is not rethrown. Only
			// AutoScriptEvaluationException is handed back. Any other exception is swallowed and
			// leaves connectionList as the empty list GetConnectionForURL created, which Connect
			// then rejects.
			connectionException = null;
			// The engine's logger is static and must be set before the script runs.
			AutoScriptEngine.Logger = logger;
			try 
			{
				connectionList = AutoScriptEngine.RunAutoScript(
					connectionUri.ToString(), connectionUri.Host, connectionAutoConfigURL);
			}
			catch (AutoScriptEvaluationException autoex) 
			{
				connectionException = autoex;
			}
			catch {}
		}

		/// <summary>
		/// Return a ConnectionSettingsBean (return types, authentication, proxy address and port)
		/// to be used by the URIManager in order to allow a connection to the specif URI
		/// </summary>
		public ConnectionSettingsBean GetConnectionForURL (String url) 
		{
			int iProxyEnable = 0;
			String pacFile = "";
			// The bean and list are instance fields replaced on every call, so one instance should
			// serve one call at a time.
			connectionSettingsBean = new ConnectionSettingsBean();
			connectionList = new ArrayList();
			Uri uri = null;

			try 
			{
				uri = new Uri(url);
			} 
			catch (FormatException) 
			{
				logger.Log(Level.Severe, "Invalid Uri Format");
				throw new FormatException("Invalid Uri Format");
			} 
			catch (ArgumentNullException) 
			{
				logger.Log(Level.Severe, "Uri set to null reference");
				throw new ArgumentNullException("Url set to null reference");
			}

			// The per-user proxy settings under
			// HKCU\Software\Microsoft\Windows\CurrentVersion\Internet Settings.
			RegistryKey rkTempKey = Registry.CurrentUser.OpenSubKey("Software").OpenSubKey("Microsoft").OpenSubKey("Windows").OpenSubKey("CurrentVersion").OpenSubKey("Internet Settings");

			if (rkTempKey != null) 
			{
				if (rkTempKey.GetValue("AutoConfigURL") != null) 
					pacFile = (String)rkTempKey.GetValue("AutoConfigURL");


				// ProxyEnable is a DWORD, which the registry returns as int.
				if (rkTempKey.GetValue("ProxyEnable") != null)
					iProxyEnable = (int)rkTempKey.GetValue("ProxyEnable");

				if (rkTempKey.GetValue("ProxyServer") != null)
					proxyServer = (String)rkTempKey.GetValue("ProxyServer");
			}

			// Precedence: a PAC script wins over the fixed proxy, which wins over direct. The
			// fixed proxy is used only when ProxyEnable is above 0 and ProxyServer is not blank.
			if (pacFile != null && pacFile.Trim().Length > 0) 
			{
				logger.Log(Level.Info, "AutoConfiguration script found");

				connectionUri = uri;
				connectionAutoConfigURL = pacFile;

				Thread trdAutoConfigURL = new Thread(new ThreadStart(DynamicLoadAutoConfigURL));
				trdAutoConfigURL.Start();
				// Join makes the call synchronous, so connectionList and connectionException are
				// ready below.
				trdAutoConfigURL.Join();

				if (connectionException != null)
					throw connectionException;
				// End of workaround

				Connect(uri);
			}
			else if (iProxyEnable > 0 && proxyServer != null && proxyServer.Trim() != String.Empty)
			{
				logger.Log(Level.Info, " proxy found " + proxyServer);
				GetProxyType(proxyServer);
				Connect(uri);
			}
			else 
			{
				// No test connection is made here, so the returned bean keeps its default values.
				connectionList.Add(ConnectionType.DirectConnection());
				logger.Log(Level.Info, "Direct connection found");
			}
		
			// In the PAC and proxy branches Connect either filled the bean from a working entry or
			// threw, so a returned bean reflects that route.
			return connectionSettingsBean;
		}
	}
}
