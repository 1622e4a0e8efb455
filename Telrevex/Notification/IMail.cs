/*
 * One Send call carries the addresses, message, credentials and SMTP server, port and SSL flag,
 * all as strings.
 */
namespace Telrevex.Notification
{
	/// <summary>
	/// Sends email notifications.
	/// </summary>
	public interface IMail
	{
		void Send(string to, string from, string cc, string bcc, 
			string subject, string body, string username, 
			string password, string smtpServer, string smtpPort,string smtpSSL);
	}
}
