using System;

namespace Telrevex.Nls
{
	/// <summary>
	/// An exception thrown when something wrong happens loading the strings
	/// from the RPO (Resource Packed Object).
	/// </summary>
	/// <remarks>This exception is thrown from a call to the class
	/// <code>Solvalia.Nls.StringRepository</code>.
	/// </remarks>
	public class ResourceNotLoadedException : Exception
	{
		/// <summary>
		/// Constructs a new instance of this exception.
		/// </summary>
		public ResourceNotLoadedException() : base()
		{
		}

		/// <summary>
		/// Constructs a new instance of this exception with the specified
		/// message that can be used as cause description.
		/// </summary>
		/// <param name="msg">The message to describe the cause of this
		/// exception.</param>
		public ResourceNotLoadedException(string msg) : base(msg)
		{
		}
		
		/// <summary>
		/// Constructs a new instance of this exception with the specified
		/// message and cause exception.
		/// </summary>
		/// <param name="msg">The message to describe the cause of this
		/// exception.</param>
		/// <param name="inner">The exception that caused this exception to be
		/// thrown.</param>
		public ResourceNotLoadedException(string msg, Exception inner) : base(msg,inner)
		{
		}

	}
}
