using System;

namespace Telrevex.Helpcenter.Quest
{
	/// <summary>
	/// An exception thrown when the Catalog does not provide service.
	/// </summary>
	/// <remarks>This exception is thrown when the class <code>Solvalia.
	/// QuestClient</code> gets a service unavailable reply from the Quest
	/// Catalog.
	/// </remarks>
	public class ServiceUnavailableException : Exception
	{
		/// <summary>
		/// Zero unless set through Time; the message-and-cause constructor assigns zero explicitly,
		/// which equals the default.
		/// </summary>
		private int time;
		
		/// <summary>
		/// Constructs a new instance of this exception.
		/// </summary>
		public ServiceUnavailableException() : base()
		{
		}

		/// <summary>
		/// Constructs a new instance of this exception with the specified
		/// message that can be used as cause description.
		/// </summary>
		/// <param name="message">The message to describe the cause of this
		/// exception.</param>
		public ServiceUnavailableException(string message) : base(message)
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
		public ServiceUnavailableException(string message, Exception cause)
			: base(message,cause)
		{
			time = 0;
		}

		/// <summary>
		/// Holds whatever the thrower sets; this class gives it no unit or range.
		/// </summary>
		public int Time
		{
			get{return time;}
			set{time = value;}
		}
	}
}
