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
		/// Opens the url with the program the system has for it (xdg-open off Windows).
		/// </summary>
		public static void RunURL(string url)
		{
			PlatformID platform = System.Environment.OSVersion.Platform;
			if (platform == PlatformID.Unix || platform == PlatformID.MacOSX)
			{
				ProcessStartInfo info = new ProcessStartInfo("xdg-open", "\"" + url.Replace("\"", "%22") + "\"");
				info.UseShellExecute = false;
				Process.Start(info);
			}
			else
				Process.Start(url);
		}
	}
}
