/*
 * Holds the read-only result of a login prompt: user name, password, the save-password choice and
 * whether the user canceled. All values are fixed at construction.
 */
namespace Telrevex.UNC_Authenticator
{
	public class LoginInfo
	{
		string username = null;
		string password = null;
		bool savepassword = false;
		bool usercanceled = false;

		public LoginInfo(string user, string pass, bool save, bool cancel)
		{
			username = user;
			password = pass;
			savepassword = save;
			usercanceled = cancel;
		}

		public string UserName
		{
			get{return username;}
		}

		public string Password
		{
			get{return password;}
		}

		public bool SavePassword
		{
			get{return savepassword;}
		}

		public bool UserCanceled
		{
			get{return usercanceled;}
		}
	}
}
