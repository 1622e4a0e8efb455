/*
 * Returns connection settings for a URL and keeps one settings bean per host name in a static
 * table. On a miss it configures a Telrevex ConnectionSettings with localized dialog texts, the
 * main window as owner, a retry limit and the last credentials used, then asks it for the bean.
 * The credentials in that bean replace the static user and password, so the next new host starts
 * from them. They are also written back to the EnvironmentManager when the bean says to store
 * them. All state is static, so every instance shares the cache and the credentials.
 */
using System;
using System.Collections;
using System.Drawing;
using Rendavan.Gui.Util;
using Rendavan.Environment;
using Rendavan.Nls;
using Telrevex.ConnectionSettings;
using Telrevex.FileDownloader;
using Telrevex.Util.Log;
using Rendavan.Util.Log;


namespace Rendavan.ConnectionSettings
{
	public class ConnectionSettings : IConnectionSettings
	{
		private static Icon icon = ResourceManager.Icon;

		/// <summary>
		/// The dialog texts are looked up once, when the type is first used, not on each call.
		/// </summary>
		private static string DIALOG_TITLE = NlsResources.Instance.TranslatedStrings.GetString("CS_DIALOG_TITLE");
		private static string DIALOG_HEADING = NlsResources.Instance.TranslatedStrings.GetString("CS_DIALOG_HEADING");
		private static string DIALOG_USER = NlsResources.Instance.TranslatedStrings.GetString("DIALOG_USER");
		private static string DIALOG_PASSWORD = NlsResources.Instance.TranslatedStrings.GetString("DIALOG_PSSWORD");
		private static string DIALOG_SAVE_PASSWORD = NlsResources.Instance.TranslatedStrings.GetString("DIALOG_SAVE_PSSWORD");
		private static string DIALOG_OK = NlsResources.Instance.TranslatedStrings.GetString("OK_TEXT");
		private static string DIALOG_CANCEL = NlsResources.Instance.TranslatedStrings.GetString("CANCEL_TEXT");
		private static int maxAttempts = 3;

		/// <summary>
		/// These start as the trimmed environment values and are overwritten after each new bean,
		/// so they hold the credentials entered most recently.
		/// </summary>
		private static string user = EnvironmentManager.Instance.User.Trim();
		private static string pssword = EnvironmentManager.Instance.Password.Trim();
		private static RendavanLogger logger = RendavanLogger.Instance;

		/// <summary>
		/// The key is uri.Host alone, so URLs that differ only in scheme, port or path share one
		/// bean.
		/// </summary>
		private static Hashtable connectionList = new Hashtable();

		public Telrevex.ConnectionSettings.ConnectionSettingsBean GetConnectionForURL(string url)
		{
			Telrevex.ConnectionSettings.ConnectionSettingsBean cs = null;
			try
			{
				// The limit is read again on every call; a missing or non-numeric value falls back
				// to 3 and is logged.
				maxAttempts = int.Parse(EnvironmentManager.Instance.CSMaxAttempts);
			}
			catch (Exception ex)
			{
				maxAttempts = 3;
				logger.Logger.Log(Level.ERROR, "Error ocurred reading from Environment Manager property HttpsPackageRetryLimit");
			}

			try
			{
				System.Uri uri = new System.Uri(url);
				// Hashtable yields null for an absent key, which takes the creation branch.
				cs = (Telrevex.ConnectionSettings.ConnectionSettingsBean) connectionList[uri.Host];
				if (cs == null)
				{
					logger.Logger.Log(Level.DEBUG, System.String.Format("Creating a new Connection Settings Bean instance to Host: {0}",uri.Host));

					Telrevex.ConnectionSettings.ConnectionSettings css = new Telrevex.ConnectionSettings.ConnectionSettings();
					css.Logger = RendavanLogger.Instance.Logger;
					css.Owner = ResourceManager.MainFrame as System.Windows.Forms.Form;
					css.DialogIcon = icon;
					css.DialogTitle = DIALOG_TITLE;
					css.DialogHeading = DIALOG_HEADING;
					css.DialogUser = DIALOG_USER;
					css.DialogPassword = DIALOG_PASSWORD;
					css.DialogSavePassword = DIALOG_SAVE_PASSWORD;
					css.DialogOk = DIALOG_OK;
					css.DialogCancel = DIALOG_CANCEL;
					css.MaxFail = maxAttempts;
					css.User =  user;
					css.Password = pssword;
					css.UserAgent = EnvironmentManager.Instance.HTTPCustomHeader;
					// If this returns null, reading cs.User below throws NullReferenceException,
					// which the handler turns into a ConnectException.
					cs = css.GetConnectionForURL(url);
					user = cs.User;
					pssword = cs.Password;
					if (cs.StoreCredentials)
					{
						EnvironmentManager.Instance.User = cs.User;
						EnvironmentManager.Instance.Password = cs.Password;
					}
					// The bean is cached only after the lookup and the credential copy succeed, so
					// a failed attempt is tried again on the next call.
					connectionList.Add(uri.Host, cs);
				}
				else
					logger.Logger.Log(Level.DEBUG, System.String.Format("Connection settings bean found for {0}",uri.Host));
					
			}
			catch (Exception e)
			{
				logger.Logger.Log(Level.ERROR,"An error ocurred getting a connection settings bean: ", e);
				// Only NullReferenceException is mapped to ConnectException; other errors, such as
				// a malformed URL from the Uri constructor, are rethrown after logging.
				if( e is NullReferenceException )
					throw new Telrevex.FileDownloader.ConnectException("An error ocurred trying to get a Connection Settings bean.");
				throw e;
			}

			return cs;
		}
	}
}
