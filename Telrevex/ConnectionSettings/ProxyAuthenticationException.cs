using System;

namespace Telrevex.ConnectionSettings 
{
	/// <summary>
	/// ProxyAuthenticationException is thrown when the ProxyAuthenticator
	/// fails to authenticate over the proxy server.
	/// </summary>
	public class ProxyAuthenticationException : ApplicationException {
		/// <summary>
		/// Connect throws this on a cancel and catches it itself, so it never leaves Connect.
		/// </summary>
		public ProxyAuthenticationException () : base () {
		}

		public ProxyAuthenticationException (string str) : base(str) {
		}

		public ProxyAuthenticationException (string str, Exception exc) : base(str, exc) {
		}
	}
}
