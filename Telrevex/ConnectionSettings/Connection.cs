namespace Telrevex.ConnectionSettings
{
	using System;

	/// <summary>
	/// This class just store information about a connection gotten from proxy
	/// Autoconfiguration script.
	/// It stores the connection type, like DIRECT, PROXY, SOCK. It also stores
	/// proxy Address and proxy host, if the ConnectionType is PROXY or SOCK.
	/// </summary>
	public class Connection
	{
		/// <summary>
		/// A new instance describes a direct connection with no host address and port 0.
		/// </summary>
		CONNECTION_TYPE connectionType = CONNECTION_TYPE.DIRECT;
		String hostIP = null;
		/// <summary>
		/// HostIP and HostPort are needed only for PROXY and SOCK entries, where they are used to
		/// reach the server.
		/// </summary>
		int hostPort = 0;

		public Connection()
		{

		}

		public CONNECTION_TYPE ConnectionType 
		{
			get 
			{
				return connectionType;
			}

			set 
			{
				connectionType = value;
			}
		}


		public String HostIP 
		{
			get
			{
				return hostIP;
			}

			set
			{
				hostIP = value;
			}
		}

		public int HostPort 
		{
			get 
			{
				return hostPort;
			}

			set
			{
				hostPort = value;
			}
		}
	}	
}
