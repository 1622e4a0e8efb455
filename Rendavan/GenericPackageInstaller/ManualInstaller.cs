/*
 * Runs a package's manual install command through WindowsServiceInstaller, either as an executable
 * or through the shell, depending on the package's manual install type. The command is
 * path-expanded and split into cmd and args first. Files are extracted only when the package is
 * not preloaded and the command file is not already present. The working directory is the server
 * location for preloaded packages and the local path otherwise.
 */
using System;
using Rendavan.Beans;
using Rendavan.Engine;
using Rendavan.Util.Log;
using Telrevex.Util.Log;
using Telrevex.Util;
using Rendavan.Gur;

namespace Rendavan.GenericPackageInstaller
{
	/// <summary>
	/// Summary description for ManualInstaller.
	/// </summary>
	public class ManualInstaller : GenericPackageInstaller
	{
		public ManualInstaller(Update update):base(update)
		{
		}

		public override bool InstallUpdate()
		{
			ManualInstallCommands installCommands = null;
			
			try
			{
				installCommands = update.GetManualInstallCommands;
				if(installCommands.UserContext) 
				{
					if(!isAdiminstrator)
					{
						logger.Severe("The installation will be set to failed: you can't install under " + "the 'User Context' if the user belongs to a non-administrator group");
						return false;
					}
				}

				//Obtiene los comandos adecuados a partir de la concatenacion obtenida
				GetCmdArgs(PathExpander.getExpandedPath(installCommands.ManualInstallCommand), ref cmd, ref args);

				// Extraction is skipped when cmd already exists, so a command that is already on
				// disk runs without unpacking the package.
				if(update.RepositoryType!=RepositoryTypes.PRELOAD && !FileExist(cmd))
					this.ExtractFiles(installCommands.ExtractCommand);

				if(!FileExist(cmd))
				{
					logger.Logger.Log(Level.INFORM, string.Format("Update {0} manual install file is not exist", update.Title));
					return FILE_NOT_FOUND;
				}
				
				logger.Logger.Log(Level.INFORM, string.Format("Update {0} is being install using Windows Service", update.Title));

				// The return value of the service call is not checked. The method returns true
				// once a command of either type has been handed off, and also when the type is
				// neither, in which case nothing runs; only an exception gives false.
				if(update.Package.ManualInstall.Type == Telrevex.XmlPackageProcessor.ManualInstallType.EXECUTABLE)
				{
					if(update.RepositoryType==RepositoryTypes.PRELOAD)
						WindowsServiceInstaller.ExecuteCommand(update.ServerURL,cmd, args);
					else
						WindowsServiceInstaller.ExecuteCommand(update.LocalPath,cmd, args);
				}
				else
					if(update.Package.ManualInstall.Type == Telrevex.XmlPackageProcessor.ManualInstallType.SHELL)
				{
					if(update.RepositoryType==RepositoryTypes.PRELOAD)
						WindowsServiceInstaller.ExecuteShell(update.ServerURL, cmd, args);
					else
						WindowsServiceInstaller.ExecuteShell(update.LocalPath, cmd, args);
				}
			
			}
			catch (Exception)
			{
				logger.Logger.Log(Level.WARNING, string.Format("An error ocurred trying to install {0} update", update.Title));
				return false;
			}

			return true;
		}
	
	}
}
