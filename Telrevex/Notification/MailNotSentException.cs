using System;

namespace Telrevex.Notification
{
	/// <summary>
	/// Represents a exception thron when the mail is not sent.
	/// </summary>
	public class MailNotSentException : Exception
	{
		/// <summary>
		/// Constructor of the MailNotSentException class.
		/// </summary>
		public MailNotSentException() : base()
		{}

		/// <summary>
		/// Constructor of the MailNotSentException class.
		/// </summary>
		/// <param name="message">Message that appears with the exception</param>
		public MailNotSentException(string message) : base(message)
		{}

		/// <summary>
		/// Constructor of the MailNotSentException class.
		/// </summary>
		/// <param name="message">Message that appears with the exception</param>
		/// <param name="innerException">Inner exception</param>
		public MailNotSentException(string message, Exception innerException) : base(message,innerException)
		{}
	}
}
