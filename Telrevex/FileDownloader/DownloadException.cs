using System;

namespace Telrevex.FileDownloader {
	/// <summary>
	/// Defines a type of Exception that is thrown
	/// when an error happens while downloading
	/// </summary>
	public class DownloadException : Exception {
		
		/// <summary>
		/// Creates a new instance of this class
		/// </summary>
		public DownloadException():base() {

		}

		/// <summary>
		/// Creates a new instance of this class with a message that will
		/// be returned with the Message property
		/// </summary>
		/// <param name="msg">
		/// The message to return with the exception when thrown
		/// </param>
		public DownloadException(string msg):base(msg) {

		}

		/// <summary>
		/// Creates a new instance of this class with a message that will
		/// be returned with the Message property and the underling exception
		/// that caused this exception
		/// </summary>
		/// <param name="msg">
		/// The message to return with the exception when thrown
		/// </param>
		/// <param name="inner">
		/// The inner ecxeption that caused this exception instance
		/// </param>
		public DownloadException(string msg, Exception inner):base(msg, inner) {

		}
	}
}
