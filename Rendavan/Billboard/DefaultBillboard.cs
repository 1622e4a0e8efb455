/*
 * Default billboard whose click opens a fixed web page, either through the running UNC server
 * process or, when that is not running, directly.
 */
using Telrevex.Util;
using Telrevex.UNC_Authenticator;
using Rendavan.Environment;

namespace Rendavan.Billboard
{
	public class DefaultBillboard : Billboard
	{
		
        public override void _OnClick()
        {
            string url = "http://www.vendor.example/tvsubillboard";
            if (ProcessRunningUtil.IsProcessRunning(EnvironmentManager.UncServerProcess))
            {
                // Passes the URL to the server over its connector instead of opening it from this
                // process.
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
