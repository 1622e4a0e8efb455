using System;

namespace Rendavan.Engine.DataBaseExceptions
{
	/// <summary>
	/// An ecception that is thrown when a update status is not supported.
	/// </summary>
	public class UpdateStatusNotSupportedException: System.Exception
	{
		public UpdateStatusNotSupportedException():base()
		{}
		public UpdateStatusNotSupportedException(string msg):base(msg)
		{}
		/// <summary>
		/// Use this overload so the underlying cause stays attached as InnerException.
		/// </summary>
		public UpdateStatusNotSupportedException(string msg, Exception inner):base(msg, inner)
		{}
	}
}
