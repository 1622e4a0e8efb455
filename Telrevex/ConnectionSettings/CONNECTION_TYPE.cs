namespace Telrevex.ConnectionSettings
{
	/// <summary>
	/// The kind of connection used to reach an URL, DIRECT is the default
	/// </summary>
	public enum CONNECTION_TYPE
	{
		/// <summary>
		/// DIRECT is 0, so a default-initialized value means a direct connection.
		/// </summary>
		DIRECT = 0,
		PROXY,
		SOCK
	}
}
