using System;

namespace Rendavan.Engine
{
	/// <summary>
	/// This class represents an unknown exception in the session class.
	/// </summary>
	public class UnknownException: System.Exception
	{
		public UnknownException():base()
		{}
		public UnknownException(string msg):base(msg)
		{}
		/// <summary>
		/// Keeps the original error as the inner exception.
		/// </summary>
		public UnknownException(string msg, Exception inner):base(msg, inner)
		{}
	}
}
