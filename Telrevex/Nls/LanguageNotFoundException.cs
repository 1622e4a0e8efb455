using System;

namespace Telrevex.Nls
{
	/// <summary>
	/// An exception thrown when the language to be loaded is not found.
	/// </summary>
	/// <remarks>This exception is thrown from a call to the class
	/// <code>Solvalia.Nls.LanguageLoader</code>.
	/// </remarks>
	public class LanguageNotFoundException : Exception
	{
		/// <summary>
		/// Constructs a new instance of this exception.
		/// </summary>
		public LanguageNotFoundException() : base()
		{
		}

		/// <summary>
		/// Constructs a new instance of this exception with the specified
		/// message that can be used as cause description.
		/// </summary>
		/// <param name="msg">The message to describe the cause of this
		/// exception.</param>
		public LanguageNotFoundException(string msg) : base(msg)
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
		public LanguageNotFoundException(string msg, Exception inner) : base(msg,inner)
		{
		}

	}
}
