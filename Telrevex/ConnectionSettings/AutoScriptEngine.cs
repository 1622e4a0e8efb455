/*
 * Turns a proxy auto-config (PAC) evaluation into an ordered list of Connection objects.
 * RunAutoScript passes the URL, host and PAC location to the native GetURLProxy. A null reply, or
 * a call that throws, yields a single direct connection. A reply equal to one of the four error
 * markers raises AutoScriptEvaluationException. Any other reply is split on ';' and each entry is
 * added through InsertToConnectionList. The list and the logger are static fields shared by these
 * methods. Logger must be set before RunAutoScript, because every path logs without a null check.
 */
namespace Telrevex.ConnectionSettings
{
	using System;
	using System.Collections;
	using System.Runtime.InteropServices;
	using Telrevex.Util.Log;

	/// <summary>
	/// Documents and runs the AutoConfigScripts (PAC files)
	/// 
	/// This class just declared the information about a dll that
	/// implement the ProxyAutoconfig functionality.
	/// </summary>
	public class AutoScriptEngine
	{
		/// <summary>
		/// Get the Proxy Setting declared in the autoconfiguration file
		/// using the native dll
		/// <returns>The proxy IP or the PROXY_NOT_FOUND</returns>
		/// </summary>
		[DllImport("Tools.dll")]
		public static extern string GetURLProxy(String url, String host, String pac);

		private static ArrayList connectionList = null;
		private const String JSPROXY_LIBRARY_LOAD_ERROR = "JSPROXY_LIBRARY_LOAD_ERROR";
		private const String INITIALIZE_AUTO_PROXY_DLL_ERROR = "INITIALIZE_AUTO_PROXY_DLL_ERROR";
		private const String DEINITIALIZE_AUTO_PROXY_DLL_ERROR = "DEINITIALIZE_AUTO_PROXY_DLL_ERROR";
		private const String INTERNET_PROXY_INFO_ERROR = "INTERNET_PROXY_INFO_ERROR";
		private static ILogger logger = null;
		
		public static ArrayList RunAutoScript(String serverUrl, String serverHost, String pacFile)
		{
			// The shared list is replaced on each call, so a caller keeps whatever list was
			// returned to it, while InsertToConnectionList fills the new one.
			connectionList = new ArrayList();
			String script_return = null;

			char [] splitter = { ';' };

			try 
			{
				// If the native call throws, the exception is only logged and script_return stays
				// null, so the result falls back to a direct connection.
				script_return = GetURLProxy(serverUrl, serverHost, pacFile);
				
			} 
			catch(Exception exc) 
			{
				logger.Log(Level.Severe, "An error ocurred while executing the autoconfiguration script", exc);
			}
			
			if (script_return == null)
			{
				connectionList.Add(ConnectionType.DirectConnection());
				logger.Log(Level.Info, "Autoconfiguration script returned a NULL");
			}
			else 
			{
				if (!IsThereAnyErrorAutoScript(script_return))
				{
					logger.Log(Level.Info, "Autoconfiguration script returned: "+script_return);
					// For example, "PROXY host:3128; DIRECT" yields a proxy entry followed by a
					// direct entry. Entries holding none of the keywords, such as an empty piece
					// after a trailing ';', add nothing.
					String [] connections = script_return.Split (splitter);
					foreach (String connection in connections) 
						InsertToConnectionList(connection);
				
				
				}
				else 
				{
					throw new AutoScriptEvaluationException("Error executing autoconfiguration script file");
				}
			}

			return connectionList;
		}

		private static bool IsThereAnyErrorAutoScript(String configurationString)
		{
			// IsInterned returns null for text not in the intern pool, which falls to default. A
			// reply equal to a marker is in the pool because the constants are literals, so it
			// matches its case.
			switch (String.IsInterned(configurationString))
			{
				case JSPROXY_LIBRARY_LOAD_ERROR:
					logger.Log(Level.Severe, "Auto-Script-Engine returned: "+JSPROXY_LIBRARY_LOAD_ERROR);
					return true;
				case INITIALIZE_AUTO_PROXY_DLL_ERROR:
					logger.Log(Level.Severe, "Auto-Script-Engine returned: "+INITIALIZE_AUTO_PROXY_DLL_ERROR);
					return true;
				case DEINITIALIZE_AUTO_PROXY_DLL_ERROR:
					logger.Log(Level.Severe, "Auto-Script-Engine returned: "+DEINITIALIZE_AUTO_PROXY_DLL_ERROR);
					return true;
				case INTERNET_PROXY_INFO_ERROR:
					logger.Log(Level.Severe, "Auto-Script-Engine returned: "+INTERNET_PROXY_INFO_ERROR);
					return true;
				default:
					return false;
			}
		}

		private static void InsertToConnectionList(String connection)
		{
			connection = connection.Trim();
			// The keywords are tested case-sensitively, in the order DIRECT, PROXY, SOCKS,
			// anywhere in the entry. For proxy and SOCKS entries, the text from the first space
			// onward is passed on, e.g. " host:3128", and ConnectionType trims it.
			if (connection.IndexOf("DIRECT") >= 0) 
				connectionList.Add(ConnectionType.DirectConnection());
			else if (connection.IndexOf("PROXY") >= 0) 
				connectionList.Add(ConnectionType.ProxyConnection(connection.Substring(connection.IndexOf(" "))));
			else if (connection.IndexOf("SOCKS") >= 0) 
				connectionList.Add(ConnectionType.SocksConnection(connection.Substring(connection.IndexOf(" "))));
		}

		public static ILogger Logger
		{
			set
			{
				logger = value;
			}
		}
	}
}
