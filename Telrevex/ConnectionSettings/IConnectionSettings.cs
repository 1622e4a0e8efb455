namespace Telrevex.ConnectionSettings
{
	/// <summary>
	/// Finds out how to reach an URL: directly, through a proxy or through a socks server
	/// </summary>
	public interface IConnectionSettings
	{
		/// <summary>
		/// Queried once per file URL, so each file can take its own route.
		/// </summary>
		ConnectionSettingsBean GetConnectionForURL(string url);
	}
}
