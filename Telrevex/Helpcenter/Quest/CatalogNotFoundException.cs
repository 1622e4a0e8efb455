using System;

namespace Telrevex.Helpcenter.Quest
{
	/// <summary>
	/// An exception thrown when the specified catalog is not found.
	/// </summary>
	/// <remarks>This exception is thrown from a call to the class <code>
	/// QuestClient</code> when the place (url) defined as a Quest Catalog does
	/// not provide a standard Quest system for Catalog services.
	/// </remarks>
	public class CatalogNotFoundException : Exception
	{
		/// <summary>
		/// Constructs a new instance of this exception.
		/// </summary>
		public CatalogNotFoundException() : base()
		{
		}

		/// <summary>
		/// Constructs a new instance of this exception with the specified
		/// message that can be used as cause description.
		/// </summary>
		/// <param name="message">The message to describe the cause of this
		/// exception.</param>
		public CatalogNotFoundException(string message) : base(message)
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
		public CatalogNotFoundException(string message, Exception cause)
			: base(message,cause)
		{
		}
	}
}
