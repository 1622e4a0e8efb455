using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;

using Telrevex.Util.Log;
using UNCRemoting;

namespace Telrevex.UNC_Authenticator
{
	/// <summary>
	/// Reaches network shares through the UNCServer.exe helper process: it starts
	/// the helper, hands it the credentials of the share and talks to the
	/// Connector it publishes on this machine's loopback (.NET Remoting).
	/// The statics tell the downloaders whether a repository is reached through
	/// the Connector (ConnectFromConnector) or through a mapped drive (ConnectFromMapDrv).
	/// </summary>
	public class UNCAuthenticator : IUncAuthenticator
	{
		private const string UNC_SERVER = "UNCServer.exe";
		/// <summary>
		/// Milliseconds StartServer waits for the first output line of the helper.
		/// </summary>
		private const int START_TIMEOUT = 30000;
		private const string FAILURE_MESSAGE = "Unable to access local repository";

		/// <summary>
		/// Shared by every instance: one helper process serves the whole application.
		/// </summary>
		private static Connector uncConnector = null;
		private static bool connectFromConnector = false;
		private static bool connectFromMapDrv = false;
		/// <summary>
		/// Guarded by its SyncRoot, because Connect records results outside serverLock.
		/// </summary>
		private static Hashtable connectStatusTable = new Hashtable();
		private static Process uncServer = null;
		private static object serverLock = new object();

		private static ILogger logger = new NullLogger();

		private string applicationID = null;
		private string shareName = null;

		public UNCAuthenticator(string applicationID, string shareName)
		{
			// The application ID is passed to the helper as its argument, so it must not be empty.
			if (applicationID == null || applicationID == string.Empty)
				throw new NullReferenceApplicationIDException("The application ID can not be empty");
			this.applicationID = applicationID;
			this.shareName = shareName;
		}

		#region Statics

		public static ILogger Logger
		{
			get { return logger; }
			set { logger = value; }
		}

		/// <summary>
		/// The Connector published by UNCServer.exe, null while the helper is not running
		/// </summary>
		public static Connector UNCConnector
		{
			get { return uncConnector; }
			set { uncConnector = value; }
		}

		public static bool ConnectFromConnector
		{
			get { return connectFromConnector; }
			set { connectFromConnector = value; }
		}

		public static bool ConnectFromMapDrv
		{
			get { return connectFromMapDrv; }
			set { connectFromMapDrv = value; }
		}

		/// <summary>
		/// Repository (share folder) -> true if it is reachable through the Connector
		/// </summary>
		public static Hashtable ConnectStatusTable
		{
			get { return connectStatusTable; }
		}

		#endregion

		/// <summary>
		/// Starts UNCServer.exe (from the current directory) with the credentials
		/// of the share; the shares are connected through it by Connect.
		/// </summary>
		public void StoreCredentials(string user, string password)
		{
			// Must run before Connect for the credentials to count, because Connect starts the
			// helper with empty credentials when none is running.
			StartServer(user, password);
		}

		/// <summary>
		/// Connects a share through the Connector, the result is kept in ConnectStatusTable
		/// </summary>
		public void Connect(string share)
		{
			if (share == null || share == string.Empty)
				throw new NullReferenceShareNameException("The share name can not be empty");

			bool success = false;
			try
			{
				// Starts a helper with empty credentials only when none is running.
				StartServer(string.Empty, string.Empty);
				uncConnector.DoEvent(UNCAction.Connect, share);
				// DoEvent leaves its outcome in Current, read here as a GeneralStatus.
				success = ((GeneralStatus)uncConnector.Current).IsSuccess;
			}
			catch (Exception e)
			{
				logger.Log(Level.Severe, "Unable to connect " + share + " through " + UNC_SERVER, e);
			}
			// A failure is recorded as false before the exception, so callers can still read it.
			lock (connectStatusTable.SyncRoot)
			{
				connectStatusTable[share] = success;
			}
			logger.Log(Level.Info, "Connection to " + share + " through " + UNC_SERVER + ": " + success);
			if (!success)
				throw new ConnectionFailureException(FAILURE_MESSAGE);
		}

		/// <summary>
		/// The shares stay connected by UNCServer.exe until Shutdown
		/// </summary>
		public void Disconnect()
		{
		}

		/// <summary>
		/// Stops the UNCServer.exe started by this application and forgets the connected shares
		/// </summary>
		public void Shutdown()
		{
			// serverLock keeps StartServer from starting a helper while the state is being
			// cleared.
			lock (serverLock)
			{
				uncConnector = null;
				connectFromConnector = false;
				connectFromMapDrv = false;
				lock (connectStatusTable.SyncRoot)
				{
					connectStatusTable.Clear();
				}
				if (uncServer != null)
				{
					try
					{
						if (!uncServer.HasExited)
						{
							// Closes the input of the helper first, then kills it if it has not
							// exited within 5 seconds.
							uncServer.StandardInput.Close();
							if (!uncServer.WaitForExit(5000))
								uncServer.Kill();
						}
					}
					catch (Exception e)
					{
						logger.Log(Level.Warning, "Unable to stop " + UNC_SERVER, e);
					}
					uncServer = null;
				}
			}
		}

		private static string FindServer()
		{
			// The current directory is tried first, then the base directory of the application.
			string path = Path.Combine(System.Environment.CurrentDirectory, UNC_SERVER);
			if (!File.Exists(path))
				path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, UNC_SERVER);
			if (!File.Exists(path))
				throw new FileNotFoundException("Unable to find " + UNC_SERVER, UNC_SERVER);
			return path;
		}

		/// <summary>
		/// Starts UNCServer.exe if it is not running yet: the credentials go to its
		/// standard input, it answers with the url of its Connector.
		/// </summary>
		private void StartServer(string user, string password)
		{
			lock (serverLock)
			{
				// A running helper is reused only while its Connector is known; otherwise a new
				// helper is started.
				if (uncServer != null && !uncServer.HasExited && uncConnector != null)
					return;

				// The application ID is quoted so that spaces keep it one argument.
				ProcessStartInfo info = new ProcessStartInfo(FindServer(), "\"" + applicationID + "\"");
				info.UseShellExecute = false;
				info.CreateNoWindow = true;
				info.RedirectStandardInput = true;
				info.RedirectStandardOutput = true;
				logger.Log(Level.Info, "Starting " + info.FileName);
				Process server = Process.Start(info);
				// Credentials go in as two lines, user then password; null becomes an empty line.
				server.StandardInput.WriteLine(user == null ? string.Empty : user);
				server.StandardInput.WriteLine(password == null ? string.Empty : password);
				server.StandardInput.Flush();

				System.Threading.Tasks.Task<string> answer = server.StandardOutput.ReadLineAsync();
				// Gives up after START_TIMEOUT, or when the output closes without a line, and
				// kills the helper so it is not left running.
				if (!answer.Wait(START_TIMEOUT) || answer.Result == null)
				{
					try
					{
						server.Kill();
					}
					catch (Exception)
					{
					}
					throw new ConnectionFailureException(UNC_SERVER + " did not start");
				}

				// RegisterChannel throws if a channel of the same name exists, so the TCP client
				// channel is registered once per application domain.
				if (ChannelServices.GetChannel("tcp") == null)
					ChannelServices.RegisterChannel(new TcpClientChannel(), false);
				// The answer line is the URL of the Connector; GetObject only builds a proxy and
				// does not contact the helper.
				uncConnector = (Connector)Activator.GetObject(typeof(Connector), answer.Result.Trim());
				// Stored only after a successful start, so a failed start leaves uncServer
				// unchanged.
				uncServer = server;
				logger.Log(Level.Info, UNC_SERVER + " publishes the connector at " + answer.Result);
			}
		}
	}
}
