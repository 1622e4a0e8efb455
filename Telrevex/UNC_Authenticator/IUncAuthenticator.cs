using System;

namespace Telrevex.UNC_Authenticator
{
	/// <summary>
	/// Gives access to a network share (\\server\share\folder)
	/// </summary>
	public interface IUncAuthenticator
	{
		/// <summary>
		/// shareName is a UNC path such as \\server\share\folder.
		/// </summary>
		void Connect(string shareName);
		void Disconnect();
	}
}
