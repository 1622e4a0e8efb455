using System.Diagnostics;
using System.Drawing;
using Telrevex.Util;
using Telrevex.UNC_Authenticator;
using Rendavan.Environment;
using Rendavan.Gui.Util;

namespace Rendavan.Billboard
{
	/// <summary>
	/// An image shown by the BillboardControl and the page it opens when the
	/// user clicks on it.
	/// </summary>
	public class Billboard
	{
		/// <summary>
		/// Set when the application is closing, so a click still waiting on the
		/// program it started stops waiting.
		/// </summary>
		public static bool Exited = false;

		protected Process clickProc = null;
		private Image image = null;
		private string url = null;

		public Billboard()
		{
		}

		/// <summary>
		/// The image of the billboard; the default billboard image until one is set.
		/// </summary>
		public Image BillboardImage
		{
			get
			{
				if (image == null)
					image = ResourceManager.DefaultBillboard;
				return image;
			}
			set { image = value; }
		}

		/// <summary>
		/// The page opened when the billboard is clicked; null opens nothing.
		/// </summary>
		public string URL
		{
			get { return url; }
			set { url = value; }
		}

		/// <summary>
		/// Click handler that subclasses can override. The base version opens URL, and does nothing
		/// when URL is null or empty.
		/// </summary>
		public virtual void _OnClick()
		{
			OpenPage(url);
		}

		/// <summary>
		/// Opens a page: through the UNC server when it runs, otherwise here.
		/// A null or empty page opens nothing.
		/// </summary>
		public static void OpenPage(string url)
		{
			if (url == null || url.Length == 0)
				return;
			// While the UNC server process runs, the page is opened through its remoting connector
			// instead of from this process.
			if (ProcessRunningUtil.IsProcessRunning(EnvironmentManager.UncServerProcess))
			{
				UNCRemoting.Connector connector = UNCAuthenticator.UNCConnector;
				connector.DoEvent(UNCRemoting.UNCAction.RUN_URL, url);
			}
			else
			{
				Telrevex.Util.URLUtility.RunURL(url);
			}
		}
	}
}
