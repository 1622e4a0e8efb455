/*
 * Installs an update and reports the outcome as a bool.
 */
namespace Rendavan.GenericPackageInstaller
{
	public interface IUpdateInstaller
	{
		bool InstallUpdate();
	}
}
