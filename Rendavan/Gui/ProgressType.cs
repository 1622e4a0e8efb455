/*
 * The phase a progress display belongs to: search, download or install.
 */
namespace Rendavan.Gui
{
	public enum ProgressType
	{
		SEARCH, DOWNLOADING, INSTALL,
	}
}
