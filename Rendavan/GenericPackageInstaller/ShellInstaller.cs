/*
 * Runs a package's install command through the shell helper and judges success by the exit code it
 * returns. After the user-context check and extraction for non-preloaded packages, the expanded
 * command is split into cmd and args. It is then run from the server location or the local path.
 * The exit code is checked against the package's return-code rules. With RETURN, success means the
 * code is one of the listed values; with FAILURE, success means it shares no bits with the listed
 * failure masks.
 */
using System;
using System.Collections;

using Rendavan.Beans;
using Rendavan.Engine;
using Rendavan.Gur;
using Rendavan.Util.Log;

using Telrevex.Util.Log;
using Telrevex.Util;

namespace Rendavan.GenericPackageInstaller
{
	/// <summary>
	/// Summary description for Shell_Installer.
	/// </summary>
	public class ShellInstaller : GenericPackageInstaller
	{
		/// <summary>
		/// Int64.MinValue marks that no exit code was received, for example when the run threw; the
		/// FAILURE check skips its loop in that case.
		/// </summary>
		private long output = Int64.MinValue;

		public ShellInstaller(Update update):base(update)
		{
		}
		
		public override bool InstallUpdate()
		{
			InstallCommands installCommands = null;
			bool validInstallation = false;
			bool bReturnValidate = false;
			int intIdx =  0;
			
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

				//Obtiene los comandos adecuados a partir de la concatenacion obtenida
				GetCmdArgs(PathExpander.getExpandedPath(installCommands.InstallCommand), ref cmd, ref args);

				if(!FileExist(cmd))
					validInstallation = FILE_NOT_FOUND;
											
				logger.Logger.Log(Level.INFORM, string.Format("Update {0} is being install using Windows Service", update.Title));
				
				if(update.RepositoryType==RepositoryTypes.PRELOAD)
					output = WindowsServiceInstaller.ExecuteShell(update.ServerURL, cmd, args);
				else
					output = WindowsServiceInstaller.ExecuteShell(update.LocalPath, cmd, args);
			}
			catch (Exception)
			{
				logger.Logger.Log(Level.WARNING, string.Format("An error ocurred trying to install {0} update", update.Title));
			}
			finally
			{
				progress = 100;
			}

			// Any return type other than RETURN or FAILURE leaves the result as it was set in the
			// try block.
			if(installCommands.ReturnType == Telrevex.XmlPackageProcessor.ReturnCodeType.RETURN)
			{
				bReturnValidate = StringUtilities.ValidateReturnCode(installCommands.RC);
				if(bReturnValidate == false)
				{
					validInstallation = false;
					logger.Logger.Log(Level.INFORM, string.Format("Error format of return codes"));
				}
				else
				{
					//Generacion de Array de valores retorno correctos
					long[] longRC = new long[0];
					longRC = StringUtilities.ExtractDataFromRCString(installCommands.RC);
					// With listed values 0 and 1, an exit code of 1 sets the result true and stops
					// the loop; an exit code of 5 leaves it false.
					for(intIdx=0 ; intIdx < longRC.Length ; intIdx ++)
					{
						if(longRC[intIdx]==output)
						{
							validInstallation = true;
							break;
						}
					}	
					logger.Logger.Log(Level.INFORM, string.Format("Expected return code: "+ installCommands.RC+ ", Installation return code: "+ output));
				}
			}
			else if(installCommands.ReturnType == Telrevex.XmlPackageProcessor.ReturnCodeType.FAILURE)
			{	
				bReturnValidate = StringUtilities.ValidateRCfailure(installCommands.RCfailure);
				if(bReturnValidate == false)
				{
					validInstallation = false;
					logger.Logger.Log(Level.INFORM, string.Format("Error format of failure return codes"));
				}
				else
				{
					long intOP=0;
					long[] longFR = new long[0];
					longFR = StringUtilities.ExtractDataFromRCFailureString(installCommands.RCfailure);
					for(intIdx=0 ; intIdx < longFR.Length && output != Int64.MinValue; intIdx ++)
					{
						// Each mask is ANDed with the exit code. A zero result passes and the loop
						// moves on, while any shared bit makes the result false and stops at that
						// mask.
						intOP = longFR[intIdx] & output;
						if(intOP == 0)
						{
							validInstallation = true;
						}
						else
						{
							//Generacion de array con posiciones de bit de cada rc
							validInstallation = false;
							// The shared bits become 1-based positions counted from the least
							// significant bit. Exit code 6 with mask 2 leaves 2, binary "10",
							// which records position 2.
							string bitRC = Convert.ToString(intOP, 2);
							ArrayList arrayRC = new ArrayList();				
							for(intIdx=bitRC.Length ; intIdx > 0 ; intIdx --)
							{
								string bitStr = bitRC.Substring(intIdx-1, 1);
								if (bitStr == "1")
								{
									arrayRC.Add(bitRC.Length+1 - intIdx);
								}
							}
							break;
						}

					}
	
					logger.Logger.Log(Level.INFORM, string.Format("Expected failure return code: "+ installCommands.RCfailure+ ", Installation return code: "+ output));
				}
			}
			return validInstallation; 
		}
	
	}
}
