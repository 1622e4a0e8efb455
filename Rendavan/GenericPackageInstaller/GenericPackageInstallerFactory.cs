using System;

using Rendavan.Beans;
using Telrevex.XmlPackageProcessor;

namespace Rendavan.GenericPackageInstaller
{
	/// <summary>
	/// Gives the installer that fits the install type of an update.
	/// </summary>
	public class GenericPackageInstallerFactory
	{
		/// <summary>
		/// Private: only the static methods are meant to be used.
		/// </summary>
		private GenericPackageInstallerFactory()
		{
		}

		/// <summary>
		/// INF installs go to the InfInstaller, command installs to the ShellInstaller
		/// </summary>
		public static GenericPackageInstaller GetInstaller(Update update)
		{
			// A package with no Install element, or any other install type, gets the
			// ShellInstaller.
			if(update.Package.Install != null && update.Package.Install.Type == InstallType.inf)
				return new InfInstaller(update);

			return new ShellInstaller(update);
		}

		/// <summary>
		/// The installer of the manual install command of an update
		/// </summary>
		public static GenericPackageInstaller GetManualInstaller(Update update)
		{
			return new ManualInstaller(update);
		}
	}
}
