// Stands in for UNCServer.exe, the product's network share helper: a separate process that
// holds the credentials of a network share and answers the client's UNCRemoting.Connector
// actions (exists, list files and folders, file info, copy a file, open an url) with real
// file operations. It publishes one Connector over .NET Remoting on 127.0.0.1 (free port).
//
// Protocol with Telrevex.UNC_Authenticator.UNCAuthenticator: the client writes the share user
// and password as two lines on the standard input; the server answers with one line, the url
// of its Connector (tcp://127.0.0.1:<port>/UNCConnector), then serves until its standard input
// is closed or it is killed.
//
// This machine has no SMB file server behind \\host\share paths: a path \\host\share\rest
// (or //host/share/rest) is served from <root>/host/share/rest, where <root> is, in this order,
// the folder after -root on the command line, the UNCSERVER_SHARE_ROOT environment variable,
// or the "shares" folder beside this program. Other paths are used as they are.
using System;
using System.Collections;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;

using Telrevex.FileDownloader;
using UNCRemoting;

namespace UNCServer
{
	public class UNCServer
	{
		private const string CONNECTOR_URI = "UNCConnector";
		private static string shareRoot = null;

		public static int Main(string[] args)
		{
			shareRoot = System.Environment.GetEnvironmentVariable("UNCSERVER_SHARE_ROOT");
			for (int i = 0; i < args.Length - 1; i++)
				if (args[i] == "-root")
					shareRoot = args[i + 1];
			if (shareRoot == null || shareRoot == "")
				shareRoot = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "shares");

			// The credentials of the share: the folders of this machine need none.
			string user = Console.In.ReadLine();
			string password = Console.In.ReadLine();

			Hashtable properties = new Hashtable();
			properties["name"] = "tcp";
			properties["port"] = 0;
			properties["bindTo"] = "127.0.0.1";
			properties["machineName"] = "127.0.0.1";
			TcpServerChannel channel = new TcpServerChannel(properties, new BinaryServerFormatterSinkProvider());
			ChannelServices.RegisterChannel(channel, false);

			Connector connector = new Connector();
			connector.UNCEvent += new Connector.UNCEventHandler(OnUNCEvent);
			RemotingServices.Marshal(connector, CONNECTOR_URI);

			Console.Out.WriteLine(channel.GetUrlsForUri(CONNECTOR_URI)[0]);
			Console.Out.Flush();

			while (Console.In.ReadLine() != null)
			{
			}
			return 0;
		}

		/// <summary>
		/// \\host\share\rest -> root/host/share/rest
		/// </summary>
		private static string MapPath(string path)
		{
			if (!(path.StartsWith(@"\\") || path.StartsWith("//")))
				return path;
			string[] parts = path.Substring(2).Split(new char[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
			string local = shareRoot;
			foreach (string part in parts)
				local = Path.Combine(local, part);
			return local;
		}

		/// <summary>
		/// The names found in a folder, as full paths written the way the client wrote the folder
		/// </summary>
		private static string[] ClientPaths(string folder, string[] localPaths)
		{
			string separator = folder.IndexOf('\\') >= 0 ? @"\" : "/";
			string prefix = folder.EndsWith(separator) ? folder : folder + separator;
			string[] result = new string[localPaths.Length];
			for (int i = 0; i < localPaths.Length; i++)
				result[i] = prefix + Path.GetFileName(localPaths[i]);
			Array.Sort(result);
			return result;
		}

		private static void OnUNCEvent(object sender, UNCEventArgs e)
		{
			Connector connector = (Connector)sender;
			switch (e.CurrentAction)
			{
				case UNCAction.Connect:
				case UNCAction.IsFolderExist:
				{
					GeneralStatus status = new GeneralStatus();
					status.Path = (string)e.CurrentEventObject;
					status.IsSuccess = Directory.Exists(MapPath(status.Path));
					connector.Current = status;
					break;
				}
				case UNCAction.IsFileExist:
				{
					GeneralStatus status = new GeneralStatus();
					status.Path = (string)e.CurrentEventObject;
					status.IsSuccess = File.Exists(MapPath(status.Path));
					connector.Current = status;
					break;
				}
				case UNCAction.CheckFileOrFolderExist:
				{
					GeneralStatus status = new GeneralStatus();
					status.Path = (string)e.CurrentEventObject;
					string local = MapPath(status.Path);
					status.IsSuccess = File.Exists(local) || Directory.Exists(local);
					connector.Current = status;
					break;
				}
				case UNCAction.GetFilesInFolder:
				case UNCAction.GetSubFolder:
				{
					FileOrFolderStatus status = new FileOrFolderStatus();
					status.Path = (string)e.CurrentEventObject;
					string local = MapPath(status.Path);
					if (Directory.Exists(local))
					{
						if (e.CurrentAction == UNCAction.GetFilesInFolder)
							status.Files = ClientPaths(status.Path, Directory.GetFiles(local));
						else
							status.Folders = ClientPaths(status.Path, Directory.GetDirectories(local));
						status.IsSuccess = true;
					}
					connector.Current = status;
					break;
				}
				case UNCAction.QueryFile:
				{
					FileStatus status = new FileStatus();
					status.Path = (string)e.CurrentEventObject;
					FileInfo file = new FileInfo(MapPath(status.Path));
					if (file.Exists)
					{
						status.Extension = file.Extension;
						status.FileSize = file.Length;
						status.FullName = status.Path;
						status.FileShortName = file.Name;
						status.IsSuccess = true;
					}
					connector.Current = status;
					break;
				}
				case UNCAction.DownloadBean:
				case UNCAction.DownloadFile:
				{
					UNCRemoting.DownloadStatus status = new UNCRemoting.DownloadStatus();
					FileToDownloadBean bean = (FileToDownloadBean)e.CurrentEventObject;
					status.Path = bean.ServerPath;
					try
					{
						string target = bean.TempLocalPath;
						File.Copy(MapPath(bean.ServerPath), target, true);
						status.DownloadSize = new FileInfo(target).Length;
						status.IsSuccess = true;
					}
					catch (Exception ex)
					{
						Console.Error.WriteLine("UNCServer: unable to copy " + bean.ServerPath + ": " + ex.Message);
					}
					connector.Current = status;
					break;
				}
				case UNCAction.LaunchIE:
				{
					GeneralStatus status = new GeneralStatus();
					status.Path = (string)e.CurrentEventObject;
					try
					{
						Telrevex.Util.URLUtility.RunURL(status.Path);
						status.IsSuccess = true;
					}
					catch (Exception ex)
					{
						Console.Error.WriteLine("UNCServer: unable to open " + status.Path + ": " + ex.Message);
					}
					connector.Current = status;
					break;
				}
				default:
					connector.Current = new GeneralStatus();
					break;
			}
		}
	}
}
