using System;

namespace Telrevex.Nls
{
	/// <summary>
	/// Tells which step of the loading order of the <code>LanguageLoader</code>
	/// gave the active language: the language override, the OS language, the
	/// default language or English. Error means no language pack was found.
	/// </summary>
	public enum LanguageType
	{
		/// <summary>
		/// Error is first, so it is the value of an unset LanguageType.
		/// </summary>
		Error,
		Override,
		OS,
		Default,
		English
	}
}
