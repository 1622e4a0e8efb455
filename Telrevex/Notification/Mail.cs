/*
 * Builds a plain-text message with System.Web.Mail, adds configuration fields for authentication,
 * port and SSL, and sends it through SmtpMail. Any send failure is logged and rethrown as
 * MailNotSentException carrying the original exception.
 */
using System;
using System.Web.Mail;

using Telrevex.Util.Log;

namespace Telrevex.Notification
{
	/// <summary>
	/// Class used to send email notifications.
	/// </summary>
	public class Mail : IMail
	{
		#region java_logger
		private static ILogger logger = new NullLogger();
		public static ILogger Logger
		{
			get{return logger;}
			set{logger = value;}
		}
		#endregion

		/// <summary>
		/// Constructor of Mail class
		/// </summary>
		public Mail()
		{
		}

		/// <summary>
		/// NO_CREDENTIALS is written to the authentication field when username or password is
		/// empty, and CREDENTIALS when both are given.
		/// </summary>
		private const string NO_CREDENTIALS = "0";
		private const string CREDENTIALS = "1";

		/// <summary>
		/// from, username, password, smtpPort and smtpSSL are compared with Equals(""), so a null
		/// for any of them throws NullReferenceException before sending. An empty from falls back
		/// to to, and an empty port or SSL value leaves that field unset.
		/// </summary>
		public void Send(string to, string from, string cc, string bcc, 
			string subject, string body, string username, 
			string password, string smtpServer, string smtpPort,string smtpSSL)
		{
			MailMessage myMail  = new MailMessage();
			myMail.To = to;

			// Set From attribute when is not set
			if(!from.Equals(""))
				myMail.From = from;
			else
				myMail.From = to;

			myMail.Cc = cc;
			myMail.Bcc = bcc;
			myMail.Subject = subject;
			myMail.Body = body;
			myMail.BodyFormat = MailFormat.Text;
			myMail.Priority = MailPriority.Normal;

			// Set credentials
			if(username.Equals("") || password.Equals(""))
				myMail.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpauthenticate", NO_CREDENTIALS);
			else
			{
				myMail.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpauthenticate", CREDENTIALS);
	 			myMail.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendusername", username);				
				myMail.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendpassword", password);				
			}

			// Set the smtp port
			if(!smtpPort.Equals(""))
				myMail.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpserverport", smtpPort);
			
			// Set smpt ssl
			if(!smtpSSL.ToString().Equals(""))
				myMail.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpusessl", smtpSSL.ToString());

			try
			{
				// SmtpServer is a static setting shared by the process, so it is assigned right
				// before each Send.
				SmtpMail.SmtpServer = smtpServer;
				SmtpMail.Send(myMail);
		    }
			catch(Exception ex)
			{
				logger.Log(Level.Severe,"Email Notification - An error occurred and the email couldn't be sent", ex);
				throw new MailNotSentException("Email Notification - An error occurred and the email couldn't be sent",ex);
			}
		}

	}

}
