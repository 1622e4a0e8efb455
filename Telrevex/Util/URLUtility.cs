using System;
using System.Diagnostics;

namespace Telrevex.Util
{
	/// <summary>
	/// Opens addresses in the browser of the user.
	/// </summary>
	public class URLUtility
	{
		private URLUtility()
		{
		}

		/// <summary>
		/// Opens the url with the program the system has for it (xdg-open off Windows, which
		/// takes a file path, not an address, with '/' separators).
		/// </summary>
		public static void RunURL(string url)
		{
			PlatformID platform = System.Environment.OSVersion.Platform;
			if (platform == PlatformID.Unix || platform == PlatformID.MacOSX)
			{
				int colon = url.IndexOf(':');
				if (colon < 0 || !Uri.CheckSchemeName(url.Substring(0, colon)))
					url = url.Replace('\\', '/');
				// Quotes become %22 so the whole address stays one quoted argument.
				ProcessStartInfo info = new ProcessStartInfo("xdg-open", "\"" + url.Replace("\"", "%22") + "\"");
				info.UseShellExecute = false;
				Process.Start(info);
			}
			else
				Process.Start(url);
		}
	}
}
