/*
 * Read-only result of one login prompt: user name, password, save-password choice and cancel flag,
 * all fixed by the constructor.
 */
namespace Telrevex.ConnectionSettings {
	/// <summary>
	/// LoginInfo simply holds the values of the login transaction.
	/// </summary>
	public class LoginInfo {
		private string username;
		private string password;
		private bool savepassword;
		private bool usercanceled;

		public LoginInfo(string user, string pass, bool save, bool cancel) 
		{
			username = user;
			password = pass;
			savepassword = save;
			usercanceled = cancel;
		}

		public string UserName 
		{
			get { return username; }
		}
		public string Password 
		{
			get { return password; }
		}
		public bool SavePassword 
		{
			get { return savepassword; }
		}
		public bool UserCanceled 
		{
			get { return usercanceled; }
		}
	}
}
