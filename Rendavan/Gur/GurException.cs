using System;

namespace Rendavan.Gur
{
	/// <summary>
	/// Exception class for GUR.
	/// </summary>
	public class GurException : Exception
	{
		/// <summary>
		/// Creates an exception without specified message or cause
		/// </summary>
		public GurException() : base ()
		{
		}

		/// <summary>
		/// Creates an exception with specified message.
		/// </summary>
		public GurException(String message) : base (message)
		{
		}

		/// <summary>
		/// Creates an exception with specified message and cause.
		/// </summary>
		public GurException(String message, Exception cause) : base (message, cause)
		{
		}
	}
}
