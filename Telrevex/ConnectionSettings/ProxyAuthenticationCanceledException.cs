using System;

namespace Telrevex.ConnectionSettings {
	/// <summary>
	/// ProxyAuthenticationCanceledException is thrown when the LoginDialog is 
	/// canceled by the user.
	/// </summary>
	public class ProxyAuthenticationCanceledException : ApplicationException {
		/// <summary>
		/// The standard constructor set, so callers can pass a message and wrap an underlying
		/// cause.
		/// </summary>
		public ProxyAuthenticationCanceledException () : base () {
		}

		public ProxyAuthenticationCanceledException (string str) : base(str) {
		}

		public ProxyAuthenticationCanceledException (string str, Exception exc) : base(str, exc) {
		}
	}
}
