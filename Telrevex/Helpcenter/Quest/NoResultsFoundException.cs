using System;

namespace Telrevex.Helpcenter.Quest
{
	/// <summary>
	/// An exception thrown when the Catalog does not have the requested
	/// resource.
	/// </summary>
	/// <remarks>This exception is thrown when the class <code>Solvalia.
	/// QuestClient</code> gets this specific combination of status/reason
	/// sent from the Quest Catalog when the requested resource/s is not found.
	/// </remarks>
	public class NoResultsFoundException : Exception
	{
		/// <summary>
		/// Constructs a new instance of this exception.
		/// </summary>
		public NoResultsFoundException() : base()
		{
		}

		/// <summary>
		/// Constructs a new instance of this exception with the specified
		/// message that can be used as cause description.
		/// </summary>
		/// <param name="message">The message to describe the cause of this
		/// exception.</param>
		public NoResultsFoundException(string message) : base(message)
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
		public NoResultsFoundException(string message, Exception cause)
			: base(message,cause)
		{
		}
	}
}
