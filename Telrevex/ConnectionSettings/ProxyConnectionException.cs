/*
 * Application exception whose three constructors forward to the matching ApplicationException base
 * constructors.
 */
using System;

namespace Telrevex.ConnectionSettings {
	public class ProxyConnectionException : ApplicationException {
		public ProxyConnectionException () : base () {
		}

		public ProxyConnectionException (string str) : base(str) {
		}

		public ProxyConnectionException (string str, Exception exc) : base(str, exc) {
		}
	}
}
