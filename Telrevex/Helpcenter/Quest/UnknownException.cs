using System;

namespace Telrevex.Helpcenter.Quest
{
	/// <summary>
	/// An uncontrolled exception thrown when handling Quest protocol
	/// circumstances
	/// </summary>
	/// <remarks>This exception is thrown when the class <code>Solvalia.
	/// QuestClient</code> gets an unknown Quest circumstance, or if it is
	/// already identified but not it has not been planned how to handle it.
	/// The Quest protocol defines the following list of circumstances:
	/// - Unknown exception
	/// - Invalid certificate exception.
	/// - Moved permanently exception.
	/// - Moved temporarily exception.
	/// - No results found exception.
	/// - Service unavailable exception.
	/// </remarks>
	public class UnknownException : Exception
	{
		/// <summary>
		/// Constructs a new instance of this exception.
		/// </summary>
		public UnknownException() : base()
		{
		}

		/// <summary>
		/// Constructs a new instance of this exception with the specified
		/// message that can be used as cause description.
		/// </summary>
		/// <param name="message">The message to describe the cause of this
		/// exception.</param>
		public UnknownException(string message) : base(message)
		{
		}
		
		/// <summary>
		/// Constructs a new instance of this exception with the specified
		/// message and cause exception.
		/// </summary>
		/// <param name="message">The message to describe the cause of this
		/// exception.</param>
		/// <param name="cause">The exception that caused this exception to be
		/// thrown.</param>
		public UnknownException(string message, Exception cause)
			: base(message,cause)
		{
		}
	}
}
