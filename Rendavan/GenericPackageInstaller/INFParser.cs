using System;
using System.IO;
using System.Text;
using System.Globalization;
using System.Collections;

using Telrevex.Util.Log;
using Telrevex.Util;

using Rendavan.Environment;
using Rendavan.Egather;
using Rendavan.Util.Log;

	namespace Rendavan.GenericPackageInstaller 
	
	{
		
	/// <summary>
	/// Summary description for INFParser.
	/// </summary>
	public class INFParser
		{
		private RendavanLogger loger = RendavanLogger.Instance;
		private SectionModel system = null;
		private char[] commaDelimiter = new char[]{','};
		private char[] semiColonDelimiter = new char[]{';'};
		private char[] newLineDelimiter = new char[]{'\n'};

		//The device description parameter
		private string[] deviceDescription=null;
		//For example: [Manufacturer]
		private string INFManufacturerSection = "";
		//For example:
		/*  
		 * %Generic.Mfg% = Generic.Mfg.NTx86,NTamd64  (the line returned is %Generic.Mfg.NTx86%,%Generic.Mfg.NTamd64)
		 */
		private string INFManufacturerLine = "";
		//For example: [AtmelSection.NTx86.1,AtmelSection.NTx86.5 ...]
		private string INFModelsSectionLine = "";
		//For example: AtmelSection.NTx86.1
		private string INFApplicableModelSection = "";

		//For example: [AtmelSection.NTx86.1]
		/*		%tpmdesc% = ST19NP18TPM,    
				PnPID: NTamd64 & Window XP tienen atmelTpm:ST19NP18 FW2.1, H2.0, BA7.3 PCA/PnP    ** New Three Letter mfg code required ** . */
		private string INFSectionContent = "";
		//For example: of the device driver that applies to the platform = %tpmdesc% = ST19NP18TPM
		private string INFApplicableDeviceLines = "";
        //For example: ST19NP18TPM\T_A0E11814&FW_03.80&CODE_22&BUILD_00049
		private string INFHardwareIDs = "";
		//For example: ST19NP18TPM\T_A0E11814&FW_03.80&CODE_22&BUILD_00049,ST19NP18TPM\*_T_A0E11814&FW_03.80
		private string hardwareID = "";
		
		private string infFile = "";
		private string manufacturer = "";
			
		/// <summary>
		/// Creates a INFParser object
		/// </summary>
		/// <param name="infFile">The inf file path</param>
		/// <param name="manufacturer">The manufacturer to be installed</param>
		public INFParser(string infFile, string manufacturer, string[] deviceDescription)
		{
			// Each step feeds the next, and an empty result at any step throws with its own
			// message, so the constructor either leaves a non-empty HardwareID or throws. The host
			// model must exist before getApplicableSection, which tests decorations against it.
			// Its constructor throws when Egather gives no data.
			system = new SectionModel();
			
			// A null path or manufacturer throws here. The manufacturer is trimmed because
			// getManufacturerLine matches it as a line prefix, e.g. "\t\t%ATMEL%  " becomes
			// "%ATMEL%".
			this.infFile = infFile.Trim();
			this.manufacturer = manufacturer.Trim();
			this.deviceDescription = deviceDescription;
			/*For example file Atmeltpm.inf*/
			//[Manufacturer]
			//%Generic.Mfg% = Generic.Mfg.NTx86,NTamd64
			//%INTEL% = INTEL.Mfg.NTx86
			//---------------------------------------

			this.INFManufacturerSection = getSection("[Manufacturer]");
			if(INFManufacturerSection.Equals(""))
			{
				loger.Logger.Log(Level.ERROR, @"No [Manufacturer] section found");
				throw new Exception("Manufacturer section not found.");
			}

			loger.Logger.Log(Level.INFORM, string.Format("Manufacturer section: {0}", INFManufacturerSection));

			//For example: %INTEL%    =INTEL.Mfg.NTx86
			this.INFManufacturerLine = getManufacturerLine(INFManufacturerSection);
			
			if(INFManufacturerLine.Equals(""))
			{
				loger.Logger.Log(Level.ERROR, @"The Manufacturer section content is empty");
				throw new Exception(string.Format("The manufacturer {0} was not found.", manufacturer));
			}
			
			loger.Logger.Log(Level.INFORM, string.Format("Manufacturer line: {0}", INFManufacturerLine));

			//For example: [AtmelSection.NTx86.1,AtmelSection.NTx86.5 ...]
			this.INFModelsSectionLine = this.getModelsForManufacturer();

			if(INFModelsSectionLine.Equals(""))
			{
				loger.Logger.Log(Level.ERROR, @"No model sections found for the manufacturer");
				throw new Exception(string.Format("There are not sections defined for manufacturer: {0}", manufacturer));
			}

			loger.Logger.Log(Level.INFORM, string.Format("Models: {0}", INFModelsSectionLine));

            //Select the section that must be used to extract the applicable version (for example: AtmelSection.NTx86.1)
			this.INFApplicableModelSection = getApplicableSection();
			
			if(INFApplicableModelSection.Equals(""))
			{
				loger.Logger.Log(Level.ERROR, "No sections applicable for "+manufacturer+" were found.");
				throw new Exception(string.Format("No sections applicable for {0} were found.", manufacturer));
			}
			
			loger.Logger.Log(Level.INFORM, string.Format("Applicable model section: {0}", INFApplicableModelSection));

			//For example: [AtmelSection.NTx86.1]
			this.INFSectionContent = this.getSection(string.Format("[{0}]", INFApplicableModelSection));
			
			//For example: %tpmdesc% = ST19NP18TPM
			//             %tpmFW1.1% = ST19NP18TPM_1
			if(INFSectionContent.Equals(""))
			{
				loger.Logger.Log(Level.ERROR, "The models section is empty");
				throw new Exception(string.Format("The models section is empty for this device: {0}", this.deviceDescription));
			}

			loger.Logger.Log(Level.INFORM, string.Format("Section {0} content: {1}", INFApplicableModelSection, INFSectionContent));

			//Search  for tpmdesc string in the list of devicedecs= .  For example: 
            //%tpmFW1.1% = ST19NP18TPM_1
            //%tpmdesc% = ST19NP18TPM
			this.INFApplicableDeviceLines = this.getLinesStartingWith(INFSectionContent, this.deviceDescription);

			if(INFApplicableDeviceLines.Equals(""))
			{
				loger.Logger.Log(Level.ERROR, "The corresponding install section does not contains DeviceDecs for the current Package");
				throw new Exception(string.Format("The corresponding install section for: {0} does not contain entries for it.", this.deviceDescription));
			}

			loger.Logger.Log(Level.INFORM, string.Format("Device description lines: {0}", INFApplicableDeviceLines));

			//For example: %tpmdesc% = ST19NP18TPM
			//             %tpmFW1.1% = ST19NP18TPM_1
			//Parses the hardware IDs list based on the outcome of the previous function
			this.INFHardwareIDs = this.getHardwareIDList();
			
			//The INF file was inconsistent in terms of the device definitions
			if(INFHardwareIDs == null || INFHardwareIDs.Equals(""))
			{
				loger.Logger.Log(Level.ERROR, "Now hardware IDs defined for the current data.");
				throw new Exception("Now hardware IDs defined for the current data.");
			}
			// INFHardwareIDs ends with a comma, so the split yields a trailing empty element.
			string[] infHwIds = INFHardwareIDs.Split(commaDelimiter);

			loger.Logger.Log(Level.INFORM,string.Format("Hardware IDs: {0}", INFHardwareIDs));

			EgatherParser egather = EgatherManager.Egather;
			string[] pnpids = egather.PnPIDs;

			// Built only for the log line below.
			string hardwareList = "";
			foreach( string name in pnpids)
				hardwareList +=  String.Format("{0} \n\r", name);
			
			loger.Logger.Log(Level.INFORM, string.Format("Hardware ids return by Egather = {0}", hardwareList));
			
			//The order to verify is begin in strict and ultimate in wide mode
			foreach (string pnpid in pnpids)
			{
				// An INF ID beginning with '*' matches a host ID ending with the rest of it,
				// ignoring case. Otherwise StringUtilities.Compare is tried, then a
				// case-insensitive prefix match. For example, host "ACPI\ABC0102" matches both
				// "*0102" and "ACPI\ABC". In every branch the host ID is skipped when the INF ID
				// text already occurs in the collected list, and ConcatIfNotIncluded drops
				// repeats.
				foreach(string compatId in infHwIds)
				{
					// if it begins with a '*' then it could be present as coincidence
					if(compatId.StartsWith("*")) 
					{
						if(pnpid.ToLower(System.Globalization.CultureInfo.InvariantCulture).EndsWith(compatId.Substring(1).ToLower(System.Globalization.CultureInfo.InvariantCulture)) && 
							hardwareID.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf(compatId.ToLower(System.Globalization.CultureInfo.InvariantCulture)) < 0)
							ConcatIfNotIncluded(pnpid);
					}
					//Looks for a match in strict mode any position
					else if(StringUtilities.Compare(pnpid, compatId, true))
					{
						if(hardwareID.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf(compatId.ToLower(System.Globalization.CultureInfo.InvariantCulture)) < 0)
							ConcatIfNotIncluded(pnpid);
					}
					else if(pnpid.ToLower(System.Globalization.CultureInfo.InvariantCulture).StartsWith(compatId.ToLower(System.Globalization.CultureInfo.InvariantCulture)) && 
						hardwareID.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf(compatId.ToLower(System.Globalization.CultureInfo.InvariantCulture)) < 0) 
					{
						ConcatIfNotIncluded(pnpid);
					}
				}
			}

			// Every append adds "id,", so only the final comma is dropped: "A,B," becomes "A,B".
			if(hardwareID.EndsWith(","))
				hardwareID = hardwareID.Substring(0,hardwareID.Length-1);
							
			if(hardwareID.Equals(""))
			{
				loger.Logger.Log(Level.ERROR, "NO Hardware IDS applicables ofr the target system were found");
				throw new Exception("No hardware id found in the target machine.");
			}
			

			hardwareList = "";
			string[] hwAux = hardwareID.Split(commaDelimiter);
			
			foreach( string item in hwAux)
				hardwareList += String.Format("{0} \n\r", item);
			
			loger.Logger.Log(Level.INFORM,string.Format("Hardware ID's that apply to the system = {0}", hardwareList));
		}

		/// <summary>
		/// The hardwareIDs list to be installed
		/// </summary>
		public string HardwareID
		{
			get{ return hardwareID; }
		}
		
		/// <summary>
		/// Appends id with a trailing comma unless StringUtilities.Compare matches it to a
		/// collected entry. An empty list splits into one empty entry.
		/// </summary>
		private void ConcatIfNotIncluded(string id)
		{
			string[] ids = hardwareID.Split(commaDelimiter);
			foreach(string element in ids)
				if(StringUtilities.Compare(id, element, true))
					return;
			hardwareID = hardwareID + id + ",";
		}

		/// <summary>
		/// Returns all the substrings of the content that start with the given substring
		/// </summary>
		/// <param name="content">The content to look in</param>
		/// <param name="substring">The substring to look for</param>
		/// <returns>The string lines starting with the given substring</returns>
		private string getLinesStartingWith(string content, string[] substring)
		{
			// Each kept line is trimmed and ends with '\n', so splitting the result gives a
			// trailing empty entry, which getHardwareIDList skips.
			StringBuilder sb = new StringBuilder("");
			string[] lines = content.Split(newLineDelimiter);
 
			foreach(string line in lines)
			{
				if(startsWithInArrayElement(line.Trim(), substring))
					sb.Append(line.Trim()+"\n");
			}
			
			return sb.ToString();
		}
		
		
		
		private bool startsWithInArrayElement(string cad, string[] array)
		{
			// Prefix match ignoring case and surrounding spaces. An empty or blank element matches
			// every line.
			foreach(string element in array)
			{
				if(cad.Trim().ToLower(System.Globalization.CultureInfo.InvariantCulture).StartsWith(element.Trim().ToLower(System.Globalization.CultureInfo.InvariantCulture)))
					return true;
			}

			return false;
		}

    
		/// <summary>
		/// Gets the desired section from the current INF file
		/// </summary>
		/// <param name="sectionName">The section to be taken</param>
		/// <returns>The searched section</returns>
		private string getSection(string sectionName)
		{
			// The whole file is scanned on each call. Headers are compared ignoring case after
			// comments are cut, so "[Manufacturer] ; x" matches. Every section with that header
			// contributes lines, because the '[' line that ends the inner loop is itself tested as
			// a header.
			StringBuilder sb = new StringBuilder("");
			StreamReader sr = null;
			
			try
			{
				// true lets the reader pick the encoding from a byte order mark.
				sr = new StreamReader(infFile, true);
				string line = removeComments(sr.ReadLine());

				while(line != null)
				{
					//if the section is found then retrieve the lines behind
					if(String.Compare(line, sectionName, true, CultureInfo.InvariantCulture) == 0)
					{
						line = removeComments(sr.ReadLine());

						while(line != null && !line.StartsWith(@"["))//continue while the next section isn't found
						{
							if(!line.StartsWith(";") && line.Length > 0)
								sb.Append(line+"\n");
							
							line = removeComments(sr.ReadLine());
						}
					}
					else
						line = removeComments(sr.ReadLine());
				}

				sr.Close();
			}
			catch (IOException)
			{
				// A missing or unreadable file yields an empty string, which the constructor
				// reports as a missing section.
				loger.Logger.Log(Level.INFORM,string.Format("Cannot find file: "+infFile));
			}
				
			return sb.ToString();
		}

		/// <summary>
		/// Gets a list of hardware ids in the given section
		/// </summary>
		/// <returns>The hardware ids list</returns>
		private string getHardwareIDList()
		{
			// Keeps the trimmed text after the first comma of each device line, plus a comma:
			// "%tpmdesc% = ST19NP18TPM,ID1,ID2" gives "ID1,ID2,". Lines with no comma after
			// position 0, including the trailing empty one, add nothing.
			string[] strLines = this.INFApplicableDeviceLines.Split(newLineDelimiter);
			string hardwareIDList = "";
		
			foreach(string line in strLines)
			{
				int index = line.IndexOf(",");
					
				if(index > 0)
     					hardwareIDList = hardwareIDList + line.Substring(index+1).Trim()+",";
			}

			return hardwareIDList;
		}

		/// <summary>
		/// Gets the line that contains a matching entry to the manufacturer defined
		/// </summary>
		/// <param name="manufacturerSection">The full section text that represents the manufacturer entry</param>
		/// <returns>The specific line where the manufacturer entry exists</returns>
		private string getManufacturerLine(string manufacturerSection)
		{
			// The first line starting with the manufacturer token, ignoring case, wins.
			string[] lines = manufacturerSection.Split(newLineDelimiter);

			foreach(string line in lines)
				if(line.ToLower(System.Globalization.CultureInfo.InvariantCulture).StartsWith(manufacturer.ToLower(System.Globalization.CultureInfo.InvariantCulture)))
					return line;

			return "";
		}

		/// <summary>
		/// Gets the section in the INF file that can be used.  The algorithm used is discussed at:
		/// http://msdn2.microsoft.com/en-us/library/ms791479.aspx
		/// </summary>
		/// <returns>The section applicable for the system.  If there are no section applicable for the system empty is returned</returns>
		private string getApplicableSection()
		{
			// The first entry is the models section name and the rest are platform decorations. On
			// hosts below version 5.1 the undecorated name is used.
			string modelsSectionLine = this.INFModelsSectionLine;
			ArrayList candidates = new ArrayList();
			string[] modelsAux = modelsSectionLine.Split(commaDelimiter);

			foreach(string similar in modelsAux)
				candidates.Add(similar.Trim());
      
			if(candidates.Count == 1)
				return (string)candidates[0];
			else if(candidates.Count == 0)
				return "";
			else if(system.MajorVersion < 5)
				return (string)candidates[0];
			else if(system.MajorVersion == 5 && system.MinorVersion == 0)
				return (string)candidates[0];
			else
			{
				// Example: "Models,NTx86,NTamd64" on a 6.x amd64 host drops NTx86 and returns
				// "Models.NTamd64". If no decoration applies, the bare name is returned.
				string pivot = (string)candidates[0];
				StringBuilder basePivot = new StringBuilder(pivot);
				int pivotModelIndex = 0;
				bool found = false;

				// Finds the first applicable decoration. Rejected entries are removed and index
				// stepped back so the next entry is not skipped. On a hit the base name is
				// removed, leaving the pivot at position 0.
				for(int index = 1; index < candidates.Count; index++)
				{
					string temp = (string)candidates[index];
        
					if(isPivot(temp))
					{
						pivot = temp;
						candidates.RemoveAt(pivotModelIndex);
						pivotModelIndex = index = index-1;
						found = true;

						break;
					}
					else
					{
						candidates.RemoveAt(index);index--;
					}
				}
       
				if(!found)
					return pivot;
				else if(candidates.Count == 1)
					return basePivot + "."+ pivot;
				else
				{
					// Invariant: candidates[0] is the best decoration so far and every examined
					// entry has been removed, so i stays at 1 while entries are consumed. A better
					// one replaces position 0.
					for(int i = 1; i < candidates.Count; i++)
					{

						string tempPivot = (string)candidates[i];
           
						if(isPivot(tempPivot))
						{
							if(comparePivots(tempPivot, pivot))
							{
								pivot = tempPivot;i--;
								candidates.RemoveAt(0);
							}
							else
							{
								candidates.RemoveAt(i);i--;
							}
						}
						else
						{
							candidates.RemoveAt(i);i--;
						}
					}
       
					return basePivot + "."+ pivot;
				}
			}
		}

		/// <summary>
		/// True when tempPivot is more specific than currentPivot, tested in this order: major,
		/// minor, product type, suite mask, architecture. A missing field (-1 or empty) loses to a
		/// present one, and a higher major or minor version wins. On a full tie the current pivot
		/// stays.
		/// </summary>
		private bool comparePivots(string tempPivot, string currentPivot)
		{
			SectionModel tempModel = new SectionModel(tempPivot);
			SectionModel pivotModel = new SectionModel(currentPivot);
      
			if(tempModel.MajorVersion == -1 && pivotModel.MajorVersion != -1)
				return false;
			else if(tempModel.MajorVersion > pivotModel.MajorVersion)// mayor major version
				return true;
			else if(tempModel.MinorVersion == -1 && pivotModel.MinorVersion != -1)
				return false;
			else if(tempModel.MinorVersion > pivotModel.MinorVersion)// mayor minor version
				return true;
			else if(tempModel.ProductType == -1 && pivotModel.ProductType != -1)
				return false;
			else if (tempModel.ProductType != -1 && pivotModel.ProductType == -1)//mayor product
				return true;
			else if(tempModel.SuiteMask == -1 && pivotModel.SuiteMask != -1)
				return false;
			else if(tempModel.SuiteMask != -1 && pivotModel.SuiteMask == -1)//mayor product
				return true;
			else if(pivotModel.Architecture.Equals("") && !tempModel.Architecture.Equals(""))
				return true;//the temp model is the pivot    
			else
				return false;
		}

		/// <summary>
		/// A decoration applies when each field it sets fits the host. Major and minor must each be
		/// no higher than the host's, the product type must be equal, and every suite mask bit must
		/// be set on the host (0x0001 fits host 0x0101). The architecture must match ignoring case.
		/// Unset fields (-1 or empty) always fit.
		/// </summary>
		private bool isPivot(string tempPivot)
		{
			SectionModel tempModel = new SectionModel(tempPivot);
      
			if(tempModel.MajorVersion != -1 && tempModel.MajorVersion > system.MajorVersion)
				return false;
			else if(tempModel.MinorVersion != -1 && tempModel.MinorVersion > system.MinorVersion)
				return false;
			else if(tempModel.ProductType != -1 && tempModel.ProductType != system.ProductType)
				return false;
			else if(tempModel.SuiteMask != -1 && (tempModel.SuiteMask & system.SuiteMask) != tempModel.SuiteMask)
				return false;
			else if(!tempModel.Architecture.Equals("") && String.Compare(tempModel.Architecture, system.Architecture, true) != 0)
				return false;
			else
				return true;
		}


		/// <summary>
		/// Removes all comments and empty spaces from the provided string
		/// </summary>
		/// <param name="s">The string to be cleaned</param>
		/// <returns>A clean string</returns>
		public string removeComments(string s)
		{
			// Null passes through so ReadLine's end-of-file null still ends the loops in
			// getSection. Everything from the first ';' is cut: "%A% = B ; note" becomes "%A% =
			// B".
			if(s != null)
			{
				s = s.Trim();

				int clausula = s.IndexOf(";");
				if(clausula != -1)
					s = s.Substring(0, clausula).Trim();
			}

			return s;
		}

		/// <summary>
		/// Gets the manufacturers applicable sections
		/// </summary>
		/// <returns></returns>
		public string getModelsForManufacturer()
		{
			string model = "";
			try
			{
				// With no '=', IndexOf gives -1 and Substring(0) returns the whole line, which the
				// comparison below turns into "". Example: "%INTEL% = INTEL.Mfg.NTx86" gives
				// "INTEL.Mfg.NTx86".
				model=INFManufacturerLine.Substring(INFManufacturerLine.IndexOf("=")+1);
			}
			catch(ArgumentOutOfRangeException)
			{
				return "";
			}

			if(String.Compare(model, INFManufacturerLine, true, CultureInfo.InvariantCulture) == 0)
				return "";
			else 
				return removeComments(model);
		}

		
		private static void Main()
		{
			// The padded values are trimmed before matching and act as "%ATMEL%" and "%TPMDESC%".
			string INFFile="C:\\Atmel\\AtmelTpm.inf";
			string manufacturer="\t\t%ATMEL%  ";
			string[] deviceDescription={"%TPMDESC%  "};
			
			INFParser trade = new INFParser(INFFile, manufacturer, deviceDescription);
		}
	}

	}
