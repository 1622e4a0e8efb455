/*
 * Installs a driver package from an INF file through WindowsServiceInstaller. InstallUpdate first
 * checks the user-context rule and extracts the package unless it is preloaded. It then resolves
 * the INF path and lets INFParser pick the host hardware IDs that the INF's applicable model
 * section lists. Each ID is tried with ExecuteInf. Only if none succeeds is the same list tried
 * again with ExecuteInfByCompatibleID. The first call returning a positive value ends the search
 * and makes the method return true.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

using Telrevex.Util.Log;
using Telrevex.Util;	
using Rendavan.Beans;
using Rendavan.Environment;
using Rendavan.Egather;
using Rendavan.Engine;
using Rendavan.Gur;
using Rendavan.Util.Log;

namespace Rendavan.GenericPackageInstaller
{
	/// <summary>
	/// Summary description for Inf_Installer.
	/// </summary>
	public class InfInstaller : GenericPackageInstaller
	{
		/// <summary>
		/// Placeholder put in front of the INF name and expanded by PathExpander, so an INF inside
		/// the package folder is found before the name is used as given.
		/// </summary>
		private const string PACKAGEPATH="%PACKAGEPATH%";

		[MarshalAs(UnmanagedType.LPStr)]
		private string infFilePath;
		
		public InfInstaller(Update update):base(update)
		{
			
		}

		public override bool InstallUpdate()
		{
			char[] semiColonDelimiter = new char[]{','};
			bool hardwareIDMatched = false;
			InstallCommands installCommands = null;
			String[] hardwareAuxArray = null;

			// Any exception is logged and leaves the result false, because the result is only set
			// true after a successful install. This includes the exceptions INFParser throws when
			// a section, a device line or a matching hardware ID is missing.
			try
			{
				installCommands = update.GetInstallCommands;

				if(installCommands.UserContext) 
				{
					if(!isAdiminstrator)
					{
						logger.Severe("The installation will be set to failed: you can't install under " + "the 'User Context' if the user belongs to a non-administrator group");
						return false;
					}
				}

				if(update.RepositoryType!=RepositoryTypes.PRELOAD)
					this.ExtractFiles(installCommands.ExtractCommand);

				progress = 75;

				// Preloaded packages are not extracted, so the working directory moves to the
				// server location to make relative INF paths resolve there.
				if(update.RepositoryType==RepositoryTypes.PRELOAD)
					System.Environment.CurrentDirectory = update.ServerURL;
					
				//Validate if the path of the install file does not contains %PACKAGEPATH%
				if(GenericPackageInstaller.FileExist(PathExpander.getExpandedPath(PACKAGEPATH+"\\"+installCommands.InfFile)))
				{
					infFilePath = PathExpander.getExpandedPath(PACKAGEPATH+"\\"+installCommands.InfFile);
					installCommands.InfFile = PathExpander.getExpandedPath(PACKAGEPATH+"\\"+installCommands.InfFile);
				}
				else
					infFilePath = installCommands.InfFile;
								
				// This check uses installCommands.InfFile, which was replaced above by the
				// expanded path when that path exists; otherwise the original value is checked.
				if(!GenericPackageInstaller.FileExist(installCommands.InfFile))
				{
					logger.Logger.Log(Level.INFORM, string.Format("File {0} do not exist", installCommands.InfFile));
					hardwareIDMatched = FILE_NOT_FOUND;
				}
				else
				{
					// Construction does all the parsing; HardwareID then holds the matching host
					// IDs joined by commas, which the split turns into one install try per ID.
					INFParser infParser = new INFParser(installCommands.InfFile, installCommands.Manufacturer, installCommands.DeviceDescriptors);
				
					//parses the hardware IDs of the file
					hardwareAuxArray = infParser.HardwareID.Split(semiColonDelimiter);
				
					//If the id matches then install
					foreach (string compatId in hardwareAuxArray)
					{
						logger.Info(string.Format("Installing {0} update with hardware id: {1}", update.Title, compatId));
					
						logger.Logger.Log(Level.DEBUG,"Values to use for the INF installation (the windows service is required)-> " +
							"INF path: "+installCommands.InfFile+", "+"HardwareID: "+compatId);
						
						if(WindowsServiceInstaller.ExecuteInf(EnvironmentManager.InstallDirectory, installCommands.InfFile, compatId) > 0)
						{
							hardwareIDMatched = true;
							logger.Logger.Log(Level.INFORM, string.Format("{0}update with hardware ID {1} was installed succesfully under windows service", update.Title, compatId));
							break;
						}
						else
							logger.Logger.Log(Level.WARNING, string.Format("{0} update installation failed with hardware id {1}", update.Title, compatId));
					}

					// the inf file was not install with a valid PnP except. Now try with com. Ids
					if(!hardwareIDMatched)
					{
						foreach (string compatId in hardwareAuxArray)
						{
							logger.Info(string.Format("Installing {0} update with compatible id: {1}", update.Title, compatId));
						 
							if(WindowsServiceInstaller.ExecuteInfByCompatibleID(EnvironmentManager.InstallDirectory, installCommands.InfFile, compatId) > 0)
							{
								hardwareIDMatched = true;
								logger.Logger.Log(Level.INFORM, string.Format("{0}update with compatible hardware ID {1} was installed succesfully under windows service", update.Title, compatId));
								break;
							}
							else
								logger.Logger.Log(Level.WARNING, string.Format("{0} update installation failed with hardware id {1}", update.Title, compatId));
						}
					}
				}
			}
			catch (Exception)
			{
				logger.Logger.Log(Level.WARNING, string.Format("An error ocurred trying to install {0} update", update.Title));
			}
			finally
			{
				progress = 100;
			}
			
			return hardwareIDMatched; 
		}	
	}


}
