/*
 * Holds the outcome of connection discovery: connection type, host, port, whether authentication
 * is needed, and the credentials. Its only logic is NetworkCredential, which builds a
 * System.Net.NetworkCredential from a user name that may carry a domain.
 */
namespace Telrevex.ConnectionSettings
{
	/// <summary>
	/// This class implements a bean to store information about
	/// Connection Type, Address, Port, and Authentication of
	/// the connection
	/// </summary>
	public class ConnectionSettingsBean
	{
		private CONNECTION_TYPE type;
		private string hostAddress;
		private int hostPort;
		private bool needsAuthentication;
		private string user;
		private string password;
		private bool storecredentials;

		public ConnectionSettingsBean()
		{
		}

		public bool StoreCredentials
		{
			get 
			{
				return storecredentials;
			}

			set 
			{
				storecredentials = value;
			}
		}

		public CONNECTION_TYPE ConnectionType
		{
			get 
			{
				return type;
			}

			set 
			{
				type = value;
			}
		}


		public string HostAddress
		{
			get 
			{
				return hostAddress;
			}

			set 
			{
				hostAddress = value;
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


		public bool NeedsAuthentication
		{
			get 
			{
				return needsAuthentication;
			}

			set 
			{
				needsAuthentication = value;
			}
		}


		public string User 
		{
			get 
			{
				return user;
			}

			set 
			{
				user = value;
			}
		}


		public string Password
		{
			get 
			{
				return password;
			}

			set 
			{
				password = value;
			}
		}


		/// <summary>
		/// userName must not be null, since IndexOf is called on it. "CORP\bob" gives user "bob"
		/// with domain "CORP", and "bob@corp" gives user "bob" with domain "corp". The backslash
		/// form is checked first, so "CORP\bob@x" keeps "bob@x" as the user. A separator at
		/// position 0 is not &gt; 0, so such a name is passed whole, with no domain.
		/// </summary>
		public System.Net.NetworkCredential NetworkCredential(string userName, string password)
		{
			// Extract the security domain information from the user name
			int slashPos = userName.IndexOf("\\");
			int atPos = userName.IndexOf("@");
			if (slashPos > 0) 
			{
				string domain = userName.Substring(0, slashPos);
				userName = userName.Substring(slashPos + 1);
				return new System.Net.NetworkCredential(userName, password, domain);
			}
			else if (atPos > 0)
			{
				string domain = userName.Substring(atPos + 1);
				userName = userName.Substring(0, atPos);
				return new System.Net.NetworkCredential(userName, password, domain);
			}
			else 
				return new System.Net.NetworkCredential(userName, password);
		}
	}
}
