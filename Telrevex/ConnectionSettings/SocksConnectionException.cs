using System;

namespace Telrevex.ConnectionSettings 
{
	/// <summary>
	/// SocksConnectionException is thrown when the client fails to connect 
	/// through the proxy server.
	/// </summary>
	public class SocksConnectionException : ApplicationException {
		/// <summary>
		/// Offers the usual three constructors, so a message and an inner exception can be carried.
		/// </summary>
		public SocksConnectionException () : base () {
		}

		public SocksConnectionException (string str) : base(str) {
		}

		public SocksConnectionException (string str, Exception exc) : base(str, exc) {
		}
	}
}
