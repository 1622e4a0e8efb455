using System;

namespace Telrevex.Helpcenter.Quest
{
	/// <summary>
	/// An exception thrown when the Catalog reports an error (and not a
	/// espected circumstance) on a request.
	/// </summary>
	/// <remarks>This exception is thrown when the class <code>Solvalia.QuestClient</code>
	/// gets an error from the Quest catalog.
	/// </remarks>
	public class CatalogErrorException : Exception
	{
		/// <summary>
		/// Constructs a new instance of this exception.
		/// </summary>
		public CatalogErrorException() : base()
		{
		}

		/// <summary>
		/// Constructs a new instance of this exception with the specified
		/// message that can be used as cause description.
		/// </summary>
		/// <param name="message">The message to describe the cause of this
		/// exception.</param>
		public CatalogErrorException(string message) : base(message)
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
		public CatalogErrorException(string message, Exception cause)
			: base(message,cause)
		{
		}
	}
}
