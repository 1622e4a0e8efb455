using System;

namespace Telrevex.Helpcenter.Quest
{
	/// <summary>
	/// An exception thrown when the requested catalog has been moved to a new
	/// url permanently.
	/// </summary>
	/// <remarks>This exception is thrown from a call to the class
	/// <code>Solvalia.QuestClient</code> when it receives the
	/// combination of status and reason 301-Moved Permanently. The Quest
	/// Client must update the url to the new one received within this
	/// exception (thown in <code>getLocation()</code>).
	/// </remarks>
	public class MovedPermanentlyException : Exception
	{
		/// <summary>
		/// No constructor fills this, so it stays null until the thrower sets Url.
		/// </summary>
		private string url;

		/// <summary>
		/// Constructs a new instance of this exception.
		/// </summary>
		public MovedPermanentlyException() : base()
		{
		}

		/// <summary>
		/// Constructs a new instance of this exception with the specified
		/// message that can be used as cause description.
		/// </summary>
		/// <param name="message">The message to describe the cause of this
		/// exception.</param>
		public MovedPermanentlyException(string message) : base(message)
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
		public MovedPermanentlyException(string message, Exception cause)
			: base(message,cause)
		{
		}

		/// <summary>
		/// Retrieves the URL where the requested catalog has moved permanently.
		/// </summary>
		/// <remarks> Note that the URL must be a complete URL; relative URLs are
		/// not allowed.
		/// </remarks>
		public string Url
		{
			// Returned exactly as stored; nothing here checks that it is a complete URL, so
			// whoever throws this must set one. Callers are expected to use it in place of the old
			// catalog url.
			get{return url;}
			set{url = value;}
		}
	}
}
