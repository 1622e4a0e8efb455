/*
 * Factory that builds Connection objects for direct, proxy and SOCKS entries. The proxy and SOCKS
 * builders strip a scheme or "socks" prefix, then split host and port at the first colon. They
 * default the port to 8080 when there is no colon. A port that fails to parse is printed to the
 * console, and the partly filled Connection is still returned.
 */
namespace Telrevex.ConnectionSettings
{
	using System;

	/// <summary>
	/// This class creates connections to proxy, sock or direct
	/// </summary>
	public class ConnectionType
	{
		public static Connection DirectConnection() 
		{
			Connection conn = new Connection();
			conn.ConnectionType = CONNECTION_TYPE.DIRECT;
			
			return conn;
		}


		public static Connection ProxyConnection(String hostIP) 
		{
			hostIP = hostIP.Trim();
			Connection conn = new Connection();
			conn.ConnectionType = CONNECTION_TYPE.PROXY;
			int posTwoPoints = 0;
				
			// Each prefix is cut by its length from the start of the string, so the text is
			// expected to begin with the matched prefix.
			if (hostIP.IndexOf("https=") >= 0) 
				hostIP = hostIP.Substring(6);
			else if (hostIP.IndexOf("https") >= 0 || hostIP.IndexOf("http=") >= 0) 
				hostIP = hostIP.Substring(5);
			else if (hostIP.IndexOf("http") >= 0) 
				hostIP = hostIP.Substring(4);
			if (hostIP.StartsWith("://"))
				hostIP = hostIP.Substring(3);
		  
			try 
			{
				posTwoPoints = hostIP.IndexOf(":");
				// A colon at position 0 fails this test, so the whole string, colon included,
				// becomes HostIP with port 8080.
				if (posTwoPoints > 0) 
				{
					conn.HostIP = hostIP.Substring(0, posTwoPoints).Trim();
					// If parsing fails, e.g. for "h:80/", HostIP is already "h" and HostPort keeps
					// its initial 0.
					conn.HostPort = int.Parse(hostIP.Substring(posTwoPoints+1).Trim());
				}
				else 
				{
					conn.HostIP = hostIP.Trim();
					conn.HostPort = 8080;
				}
			}
			catch (Exception e) 
			{
				System.Console.WriteLine(e.Message);
			}
			return conn;
		}


		public static Connection SocksConnection(String hostIP) 
		{
			hostIP = hostIP.Trim();
			Connection conn = new Connection();
			conn.ConnectionType = CONNECTION_TYPE.SOCK;
			int posTwoPoints = 0;
				
			// "socks=h:1080" becomes "h:1080" here, then host "h" and port 1080 below.
			if (hostIP.IndexOf("socks=") >= 0) 
				hostIP = hostIP.Substring(6);
			else if (hostIP.IndexOf("socks") >= 0) 
				hostIP = hostIP.Substring(5);	
				
			try 
			{
				posTwoPoints = hostIP.IndexOf(":");
				if (posTwoPoints > 0) 
				{
					conn.HostIP = hostIP.Substring(0, posTwoPoints).Trim();
					conn.HostPort = int.Parse(hostIP.Substring(posTwoPoints+1).Trim());
				}
				else 
				{
					conn.HostIP = hostIP.Trim();
					// SOCKS entries without a port also get 8080, the same default used for HTTP
					// proxies.
					conn.HostPort = 8080;
				}
			}
			
			catch (Exception e) 
			{
				System.Console.WriteLine(e.Message);
			}
			return conn;
		}
	}
}
