/*
 * Makes a network folder reachable before it is read. Nothing is done when the folder is already
 * visible. Otherwise a UNCAuthenticator connection is tried first, and if it throws
 * ConnectionFailureException, the share root is connected with WNetAddConnection2. The first WNet
 * attempt uses the credentials held in the static user and password fields. Each later attempt
 * asks through the login dialog and stores the answer in those fields. The static
 * ConnectFromConnector and ConnectFromMapDrv flags record which path succeeded, and connectedShare
 * records a WNet connection so that Disconnect can cancel it.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Rendavan.Environment;
using Rendavan.Gui.Util;
using Rendavan.Nls;
using Rendavan.Util.Log;
using Telrevex.UNC_Authenticator;
using Telrevex.Util.Log;

namespace Rendavan.UNC_Authenticator
{
	/// <summary>
	/// Connects a network share (\\server\share\folder) through UNCServer.exe, else as a
	/// network drive of this session; when the share refuses the current credentials the
	/// user is asked for other ones with the login dialog, up to the configured number of attempts.
	/// </summary>
	public class RendavanUNCAuthenticator : IUncAuthenticator
	{
		private const string FAILURE_MESSAGE = "Unable to access local repository";
		private const int RESOURCETYPE_DISK = 1;
		private const int NO_ERROR = 0;

		/// <summary>
		/// Passed to mpr.dll as a reference, so the field order must stay that of the Win32
		/// NETRESOURCE structure.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		private class NETRESOURCE
		{
			public int dwScope = 0;
			public int dwType = RESOURCETYPE_DISK;
			public int dwDisplayType = 0;
			public int dwUsage = 0;
			public string lpLocalName = null;
			public string lpRemoteName = null;
			public string lpComment = null;
			public string lpProvider = null;
		}

		[DllImport("mpr.dll", CharSet = CharSet.Auto)]
		private static extern int WNetAddConnection2(NETRESOURCE netResource, string password, string username, int flags);

		[DllImport("mpr.dll", CharSet = CharSet.Auto)]
		private static extern int WNetCancelConnection2(string name, int flags, bool force);

		/// <summary>
		/// Shared by all instances, so credentials typed for one share are tried first on the next
		/// connection. While they are null, WNetAddConnection2 uses the current user's credentials.
		/// </summary>
		private static string user = null;
		private static string password = null;

		private RendavanLogger logger = RendavanLogger.Instance;
		/// <summary>
		/// Set only when WNetAddConnection2 returns NO_ERROR. A connection made by UNCAuthenticator
		/// is not recorded here, so Disconnect leaves it alone.
		/// </summary>
		private string connectedShare = null;

		public RendavanUNCAuthenticator()
		{
		}

		public void Connect(string shareName)
		{
			if (shareName == null || shareName == string.Empty)
				throw new NullReferenceShareNameException("The share name can not be empty");
			// An already reachable folder needs no connection, and both flags are left unchanged.
			if (Directory.Exists(shareName))
				return;
			try
			{
				new UNCAuthenticator("TVSUAPPLICATION", shareName).Connect(shareName);
				UNCAuthenticator.ConnectFromConnector = true;
				UNCAuthenticator.ConnectFromMapDrv = false;
				return;
			}
			catch (ConnectionFailureException e)
			{
				logger.Info("Unable to connect " + shareName + " through UNCServer.exe", e);
			}

			string share = ShareRoot(shareName);
			int maxAttempts = 3;
			try
			{
				// A missing or non-numeric setting falls back to 3.
				maxAttempts = int.Parse(EnvironmentManager.Instance.CSMaxAttempts);
			}
			catch (Exception)
			{
				maxAttempts = 3;
			}

			// The attempt counter runs from 0 to maxAttempts inclusive. With 3, there is one try
			// with the held credentials and up to three with typed ones, four calls in all. A
			// negative value makes no attempt.
			for (int attempt = 0; attempt <= maxAttempts; attempt++)
			{
				if (attempt > 0)
				{
					// A null answer (no usable main window) or a cancel ends the retries, which
					// leads to the failure exception.
					LoginInfo info = AskCredentials(shareName);
					if (info == null || info.UserCanceled)
						break;
					user = info.UserName;
					password = info.Password;
				}
				try
				{
					NETRESOURCE resource = new NETRESOURCE();
					resource.lpRemoteName = share;
					int result = WNetAddConnection2(resource, password, user, 0);
					logger.Info("Connection to " + share + " returned " + result);
					// Even a NO_ERROR result is judged by Directory.Exists below; if the folder is
					// still not visible, the next attempt asks again.
					if (result == NO_ERROR)
						connectedShare = share;
				}
				catch (Exception e)
				{
					//No network provider on this system: only the folders already visible can be reached
					logger.Info("Unable to connect the network share " + share, e);
					break;
				}
				if (Directory.Exists(shareName))
				{
					UNCAuthenticator.ConnectFromConnector = false;
					UNCAuthenticator.ConnectFromMapDrv = true;
					return;
				}
			}
			// Reached after the last attempt, a cancel, or an exception from the WNet call.
			logger.Severe(FAILURE_MESSAGE + ": " + shareName);
			throw new ConnectionFailureException(FAILURE_MESSAGE);
		}

		public void Disconnect()
		{
			if (connectedShare == null)
				return;
			try
			{
				// The connection is cancelled with force set to true; its result is not checked,
				// and connectedShare is cleared either way.
				WNetCancelConnection2(connectedShare, 0, true);
			}
			catch (Exception e)
			{
				logger.Info("Unable to disconnect the network share " + connectedShare, e);
			}
			connectedShare = null;
		}

		/// <summary>
		/// \\server\share\folder -> \\server\share
		/// </summary>
		private string ShareRoot(string shareName)
		{
			// Leading slashes are stripped and both kinds of separator split the path, so
			// //srv/pub/x gives \\srv\pub. With fewer than two parts, as with "srv", the input is
			// returned unchanged.
			string[] parts = shareName.TrimStart('\\', '/').Split('\\', '/');
			if (parts.Length < 2)
				return shareName;
			return @"\\" + parts[0] + @"\" + parts[1];
		}

		private LoginInfo AskCredentials(string shareName)
		{
			// The dialog needs an owner form whose handle exists; without one null is returned and
			// no dialog appears.
			Form owner = ResourceManager.MainFrame as Form;
			if (owner == null || !owner.IsHandleCreated)
				return null;

			Telrevex.Nls.StringRepository strings = NlsResources.Instance.TranslatedStrings;
			return LoginDialog.GetLoginInfo(owner, ResourceManager.Icon,
				strings.GetString("UNC_DIALOG_TITLE"),
				strings.GetString("UNC_DIALOG_HEADING") + " " + shareName,
				strings.GetString("DIALOG_USER"),
				strings.GetString("DIALOG_PSSWORD"),
				strings.GetString("DIALOG_SAVE_PSSWORD"),
				strings.GetString("OK_TEXT"),
				strings.GetString("CANCEL_TEXT"),
				logger.Logger);
		}
	}
}
