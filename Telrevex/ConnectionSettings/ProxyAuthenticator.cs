using System;
using System.Net;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using Telrevex.Util.Log;

namespace Telrevex.ConnectionSettings
{
	/// <summary>
	/// This code file handles negotiation with the proxy server.
	/// A login dialog queries the user for a username and password,
	/// which are then tried against the proxy server.
	/// </summary>
	///
	/// There are a handful of settings on this class which can be set
	/// to control the appearance of the dialog and control some of the
	/// operation.
	public class ProxyAuthenticator
	{
		/// Indicates if the user canceled the authorization
		private bool canceled = false;

		/// Set icons
		///
		/// The DialogIcon allows the system to set the icon for the dialog
		///
		private Icon icon = null;

		/// Set dialog title
		///
		/// The DialogTitle sets the titlebar's caption for this dialog
		///
		private string dialogTitle = null;

		/// Set dialog heading
		///
		/// The DialogHeading sets a heading for the login dialog
		///
		private string dialogHeading = null;

		/// Set dialog user field display text
		///
		/// The DialogUser switches the text display for the user field
		///
		private string dialogUser = null;

		/// Set dialog password field display text
		///
		/// The DialogPassword switches the text display for the password
		/// field.
		///
		private string dialogPassword = null;

		/// Set the dialog save password button display text
		///
		/// The DialogSavePassword sets the display button for the save
		/// password checkbutton.
		///
		private string dialogSavePassword = null;

		/// Set the dialog ok button display text
		///
		/// The DialogOk sets the dispay button for the OK button.
		///
		private string dialogOk = null;

		/// Set the dialog cancel button
		///
		/// The DialogCancel sets the display button for the Cancel button.
		///
		private string dialogCancel = null;

		/// <summary>
		/// Result of the latest dialog. LoadDialog sets it on the owner's thread before Connect
		/// reads it.
		/// </summary>
		private LoginInfo loginDialog = null;

		private Form owner = null;
		/// <summary>
		/// Each attempt shows the dialog once. A value of 0 or less means no attempt is made and
		/// Authenticate returns false.
		/// </summary>
		private int maxAttempts = 3;
		/// <summary>
		/// Must be set before Authenticate, since it is used without a null check.
		/// </summary>
		private ILogger logger = null;

		/// <summary>
		/// Static, so these values are shared by every instance.
		/// </summary>
		static private string proxy_user = string.Empty;
		static private string proxy_password = string.Empty;

		public ProxyAuthenticator()
		{
		}

		public Icon DialogIcon { set { icon = value; } }
		public string DialogTitle { set { dialogTitle = value; } }
		public string DialogHeading { set { dialogHeading = value; } }
		public string DialogUser { set { dialogUser = value; } }
		public string DialogPassword { set { dialogPassword = value; } }
		public string DialogSavePassword { set { dialogSavePassword = value; } }
		public string DialogOk { set { dialogOk = value; } }
		public string DialogCancel { set { dialogCancel = value; } }
		public ILogger Logger { set { logger = value; } }

		/// <summary>
		/// Returns true if user cancel authetication
		/// </summary>
		public bool Canceled 
		{
			get { return canceled; }
		}
		public static string Proxy_user 
		{
			get { return proxy_user; }
			set { proxy_user = value; }
		}
		public static string Proxy_password 
		{
			get { return proxy_password; }
			set { proxy_password = value; }
		}
		public Form Owner 
		{
			get { return owner; }
			set 
			{
				// Owner is required, because the dialog is marshalled onto its thread through
				// Invoke.
				if (value == null) throw new System.NullReferenceException("The owner can not be null");
				owner = value;
			}
		}
		public int MaxFail 
		{
			set { maxAttempts = value; }
		}

		/// <summary>
		/// Returns true on the first attempt the proxy does not answer with 407. With the default
		/// of 3, the user is prompted at most three times.
		/// </summary>
		public bool Authenticate(Uri uri, ConnectionSettingsBean connectionSettingsBean)
		{
			int tries = 0;
			canceled = false;
			// A cancel makes Connect return false and set canceled, which ends the loop without
			// more prompts.
			for(;(tries<maxAttempts)&&(!canceled);tries++) 
				if (Connect(uri, connectionSettingsBean)) return true;
			logger.Log(Level.Info, "Could not authenticate to the Http proxy server");
			return false;
		}

		/// <summary>
		/// Returns true only for a WebException carrying a response whose status is not 407. A null
		/// argument or any other exception gives false.
		/// </summary>
		private bool ExceptionForAuthRequired(Exception exc) 
		{
			bool status = false;
			if (exc is WebException) 
			{
				WebException webexc = exc as WebException;
				if (webexc.Response != null) 
				{
					HttpStatusCode code = ((HttpWebResponse)webexc.Response).StatusCode;
					Console.WriteLine(((HttpWebResponse)webexc.Response).StatusDescription);
					Console.WriteLine(webexc.Status);
					Console.WriteLine(code);
					// Proxy authentication failures return 407
					if (code != HttpStatusCode.ProxyAuthenticationRequired) status = true;
				}
			}
			return status;
		}
		private bool Connect(Uri uri, ConnectionSettingsBean connection) 
		{
			HttpWebRequest proxyWebRequest = null;
			HttpWebResponse proxyResponse = null;
			string proxyHost = connection.HostAddress;
			int proxyPort = connection.HostPort;
			bool auth = false;

			try 
			{
				// HEAD fetches only headers, which is enough to read the proxy's status.
				proxyWebRequest = WebRequest.Create(uri) as HttpWebRequest;
				proxyWebRequest.Method = "HEAD";
				// provide the application log to the LoginDialog log 
				// mechanism.
				LoginDialog.Logger = logger;
				// Invoke blocks until LoadDialog has finished, so loginDialog is current on the
				// next line.
				owner.Invoke(new MethodInvoker(LoadDialog));
				if (loginDialog.UserCanceled) 
				{
					canceled = true;
					logger.Log(Level.Fine, "The user pressed cancel");
					// Caught by the catch below, which logs it and returns false.
					throw new ProxyAuthenticationException("User Cancel authentication");
				}
				// Set the credentials 
				WebProxy proxy = new WebProxy(proxyHost, proxyPort);
				proxy.Credentials = connection.NetworkCredential(loginDialog.UserName, loginDialog.Password);
				proxyWebRequest.Proxy = proxy;
				// These are assigned before the request, so the settings hold the last entered
				// values however the request ends.
				connection.User = loginDialog.UserName;
				connection.Password = loginDialog.Password;
				connection.StoreCredentials = loginDialog.SavePassword;
				proxyResponse = (HttpWebResponse) proxyWebRequest.GetResponse();
				auth = true;
			} 
			catch(Exception ne) 
			{
				// status code will be 407 on a proxy authentication required.
				if (this.ExceptionForAuthRequired(ne.InnerException) || this.ExceptionForAuthRequired(ne)) 
				{
					// Any other status code means the proxy accepted the credentials
					auth = true;
					connection.User = loginDialog.UserName;
					connection.Password = loginDialog.Password;
				} 
				else 
				{
					// Reached on a 407, a cancel, or a failure with no HTTP response. Authenticate
					// decides whether to try again.
					logger.Log(Level.Info, "Could not authenticate to the server", ne);
				}
			}
			finally 
			{
				// Closing the response releases the connection.
				if(proxyResponse != null) proxyResponse.Close();
			}
			return auth;
		}
		private void LoadDialog() 
			=> this.loginDialog = LoginDialog.GetLoginInfo(owner, this.icon, this.dialogTitle, this.dialogHeading, this.dialogUser, this.dialogPassword, this.dialogSavePassword, this.dialogOk, this.dialogCancel);
	}
}
