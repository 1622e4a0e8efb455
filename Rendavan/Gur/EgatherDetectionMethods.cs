/*
 * Evaluates hardware and software detection rules against the inventory held by an EgatherParser,
 * plus a few values read from EnvironmentManager. Each public Eval method takes one or more
 * descriptor patterns and returns true as soon as any of them matches, and false when none do or
 * the pattern array is empty. Array overloads loop over private single-pattern overloads, which
 * hand the real matching to LevelVersionParser or StringUtilities. The driver methods can also
 * require a matching date through CompareDate, which normalises dates with FormatDate. Most
 * methods log their inputs and result at DEBUG level after the loop ends.
 */
using System;
using System.Globalization;
using System.Management;

using Telrevex.Util.Log;
using Telrevex.Util;
using Rendavan.Util.Log;
using Rendavan.Egather;
using Rendavan.Environment;

namespace Rendavan.Gur
{
	public class EgatherDetectionMethods
	{
		private static RendavanLogger logger = RendavanLogger.Instance;
		private const String US_CULTURE="en-US";
		private static readonly char[] DATE_SEPARATOR = new char[]{'/'};

		/// <summary>
		/// Inventory source that every Eval method reads, apart from the language and system-model
		/// checks; it is set once by the constructor.
		/// </summary>
		private EgatherParser parser = null;
		public EgatherDetectionMethods(EgatherParser parser)
		{
			this.parser = parser;
		}


		/// <summary>
		/// Builds a log-friendly string. A null array gives "null", null elements are skipped, and
		/// each other element is quoted and followed by ", " and a newline, so {"a", null} becomes
		/// {"a", newline}.
		/// </summary>
		private static String ArrayToString(object[] array)
		{
			if (array == null)
				return "null";

			System.Text.StringBuilder arrayString  =  new System.Text.StringBuilder();

			arrayString.Append("{");       
			for (int index  =  0; index < array.Length; index++)
			{
				if (array[index] != null)
					arrayString.Append("\"" + array[index].ToString() + "\", " + System.Environment.NewLine);
			}
			arrayString.Append("}");

			return arrayString.ToString();
		}

		/// <summary>
		/// Returns true if any requested product ID equals any installed product code. The scan
		/// stops at the first hit, so later IDs are not checked or logged.
		/// </summary>
		public bool EvalAddRemovePrograms(String[] productIDs)
		{
			bool result = false;
			String[] productCodes = parser.AddRemoveProgramsProductCodes;

			for (int index  =  0; index < productIDs.Length; index++)
			{		
				result = EvalAddRemovePrograms(productIDs[index],productCodes);
				if (result == true)
				{
					break;
				}
			}

			logger.Logger.Log(Level.DEBUG,"Product IDs to search: " + ArrayToString(productIDs) + " Product codes: " + ArrayToString(productCodes));
			return result;
		}

		/// <summary>
		/// Compares the ID with every product code, ignoring case with the invariant culture, so
		/// "abc" matches "ABC". An empty code list gives false.
		/// </summary>
		private bool EvalAddRemovePrograms(String productID, String[] productCodes)
		{
			bool result = false;
			for (int index = 0; index < productCodes.Length; index++)
			{
				result = String.Compare(productID, productCodes[index], true, CultureInfo.InvariantCulture) == 0;

				if (result == true)
				{
					break;
				}
			}

			logger.Logger.Log(Level.DEBUG, "Product: " + productID + " partial result: " + result);
			return result;
		}


		/// <summary>
		/// True when any level pattern matches the BIOS string. The pattern syntax is left to
		/// LevelVersionParser.parseLevel.
		/// </summary>
		public bool EvalBiosByLevel(String[] levelPatterns)
		{
			bool result=false;
			
			for (int index  =  0; index < levelPatterns.Length; index++)
			{
				if (EvalBiosByLevel(levelPatterns[index]))
				{
					result  =  true;
					break;
				}
			}

			logger.Logger.Log(Level.DEBUG,"Result-> " + result);
			
			return result;
		}

		
		/// <summary>
		/// Same short-circuit loop as EvalBiosByLevel, but each pattern goes through
		/// LevelVersionParser.parseVersion.
		/// </summary>
		public bool EvalBiosByVersion(String[] versionPatterns)
		{
			bool result=false;
			
			for (int index  =  0; index < versionPatterns.Length; index++)
			{
				if (EvalBiosByVersion(versionPatterns[index]))
				{
					result  =  true;
					break;
				}
			}

			logger.Logger.Log(Level.DEBUG,"Result-> " + result);
			return result;
		}

		private bool EvalBiosByLevel(String levelPattern)
		{
			String bios       = parser.Bios;
			bool result    = LevelVersionParser.parseLevel(levelPattern,bios);
        
			logger.Logger.Log(Level.DEBUG,"Level pattern-> " + levelPattern + 
				" Bios: " + bios + "Partial result-> " + result);

			return result;
		}


		private bool EvalBiosByVersion(String versionPattern)
		{
			String bios       = parser.Bios;
			bool result    = LevelVersionParser.parseVersion(versionPattern,bios);

			logger.Logger.Log(Level.DEBUG,"Version pattern-> " + versionPattern + 
				" Bios: " + bios + "Partial result-> " + result);
	
			return result;
		}

		/// <summary>
		/// Matches the BIOS date, after FormatDate, by exact case-sensitive string equality.
		/// Descriptor dates must therefore already be in FormatDate's output form with zero-padded
		/// parts, such as "2005-03-07". FormatDate throws ArgumentException for a malformed BIOS
		/// date, and that exception propagates to the caller.
		/// </summary>
		public bool EvalBiosDate(string[] dates)
		{
			String biosDateE   = FormatDate(parser.BiosDate);
			bool result = false;
        
			for (int index  =  0; index < dates.Length; index++)
			{
				if (String.Equals(biosDateE,dates[index]))
				{
					result  =  true;
					break;
				}
			}

			logger.Logger.Log(Level.DEBUG,"Dates-> " + ArrayToString(dates) + " BiosDate-> " + biosDateE + " Result: " + result);
			return result;
		}

		/// <summary>
		/// Turns a slash-separated date of at most 10 characters into third-second-first order
		/// joined by dashes. The first two fields are padded to two digits; the third is kept as
		/// is. For example, "3/7/2005" splits into ["3","7","2005"] and becomes "2005-03-07". Input
		/// longer than 10 characters, or with a field count other than three, throws
		/// ArgumentException.
		/// </summary>
		private static String FormatDate(String date)
		{
			String fdate;
			String[] fields  = date.Split(DATE_SEPARATOR);

			// The length is checked after Split, so a null date fails on the Split call with
			// NullReferenceException, not with this ArgumentException.
			if (date.Length  >  10 || fields.Length != 3)
				throw new ArgumentException("Invalid date format: " + date);

			String part1  =   fields[0];
			String part2  =   fields[1];
			String part3  =   fields[2];

			part1 =part1.Length == 1?"0" + part1:part1;
			part2 =part2.Length == 1?"0" + part2:part2;

			fdate  = part3  + "-" + part1 + "-" + part2;
			return fdate;
		}

		/// <summary>
		/// A null descriptor date means no date constraint, so it returns true. Otherwise only the
		/// first 10 characters of the timestamp are normalised, and the three dash-separated parts
		/// are compared as integers. For example, "2005-3-7" matches a timestamp beginning
		/// "03/07/2005". Any failure, such as a timestamp shorter than 10 characters, a null
		/// timestamp, non-numeric parts or fewer than three parts, is logged and yields false.
		/// </summary>
		private bool CompareDate(String date, String timeStampDate)
		{
			bool result          = false;
          
			if (date == null)
				result               = true;
			else
			{
				try
				{   				
					String egatheDate    =  FormatDate(timeStampDate.Substring(0,10));
					String[] segatheDate = egatheDate.Split('-');
					String[] sdate       = date.Split('-');
					result               = Convert.ToInt32(segatheDate[0]) == Convert.ToInt32(sdate[0]) &&
						Convert.ToInt32(segatheDate[1]) == Convert.ToInt32(sdate[1]) &&
						Convert.ToInt32(segatheDate[2]) == Convert.ToInt32(sdate[2]);
				} 
				catch (Exception e)
				{
					logger.Logger.Log(Level.ERROR,"Problem parsing date. " +
						"Egather date: " + timeStampDate +
						" descriptor date: " + date +" Problem: "
						, e);
				}
			}
			return result;
		}

		/// <summary>
		/// Finds a driver whose service name equals the given name, ignoring case; whose date
		/// passes CompareDate; and whose version matches the pattern. The conditions short-circuit
		/// left to right, so dates are parsed, and date errors logged, only for entries whose name
		/// matches.
		/// </summary>
		public bool EvalDriverByServiceNameByVersion(String serviceName, String versionPattern, String date)
		{
			EgatherParser.DriverInformation[] dInfos = parser.DriverInfo;
			bool result                            = false;
        
			for (int index  =  0; index < dInfos.Length; index++)
			{
				if (String.Compare(serviceName,dInfos[index].ServiceName,true,CultureInfo.InvariantCulture) == 0 &&
					CompareDate(date,dInfos[index].ServiceDate)  && 
					LevelVersionParser.parseVersion(versionPattern,dInfos[index].ServiceVersion)==true)
				{
					result  =  true;
					logger.Logger.Log(Level.DEBUG,"(Service Name: " + serviceName + 
						" version pattern: " + versionPattern + " date: " + date + ")"
						+  " match (Service Name: " + dInfos[index].ServiceName + " version: " +
						dInfos[index].ServiceVersion + " date: " + dInfos[index].ServiceDate +
						")");	    
					break;
				}
			}
			logger.Logger.Log(Level.DEBUG," result: " + result);
			return result;
		}

		/// <summary>
		/// Same as EvalDriverByServiceNameByVersion, except that the driver version is tested with
		/// parseLevel. The log text still labels the pattern as a version pattern.
		/// </summary>
		public bool EvalDriverByServiceNameByLevel(String serviceName, String levelPattern, String date)
		{
			EgatherParser.DriverInformation[] dInfos = parser.DriverInfo;
			bool result                            = false;
        
			for (int index  =  0; index < dInfos.Length; index++)
			{
				if (String.Compare(serviceName,dInfos[index].ServiceName,true,CultureInfo.InvariantCulture) == 0  &&
					CompareDate(date,dInfos[index].ServiceDate)  && 
					LevelVersionParser.parseLevel(levelPattern,dInfos[index].ServiceVersion)==true)
				{
					result  =  true;
					logger.Logger.Log(Level.DEBUG,"(Service Name: " + serviceName + 
						" version pattern: " + levelPattern + " date: " + date + ")"
						+  " match (Service Name: " + dInfos[index].ServiceName + " version: " +
						dInfos[index].ServiceVersion + " date: " + dInfos[index].ServiceDate +
						")");	    
					break;
				}
			}

			logger.Logger.Log(Level.DEBUG," result: " + result);
			return result;
		}

		/// <summary>
		/// The file is first expanded by PathExpander. Drivers whose trimmed path contains no
		/// backslash are skipped entirely. For the rest, the file may match either the whole driver
		/// path or only the part after the last backslash, so "x.sys" matches a driver at
		/// "C:\dir\x.sys". The version is checked before the date here.
		/// </summary>
		public bool EvalDriverByFileByVersion(String file, String versionPattern, String date)
		{
			file = PathExpander.getExpandedPath(file);
			EgatherParser.DriverInformation[] dInfos = parser.DriverInfo;
			bool result                            = false;
			for (int index  =  0; index < dInfos.Length; index++)
			{
				int pathIndex = dInfos[index].DriverPath.Trim().LastIndexOf('\\');
				if (pathIndex != -1)
				{
					if (StringUtilities.Compare(file.Trim(),dInfos[index].DriverPath.Trim(),true) ||
						StringUtilities.Compare(file.Trim(),dInfos[index].DriverPath.Trim().Substring(pathIndex+1),true))
					{
						if (LevelVersionParser.parseVersion(versionPattern,dInfos[index].ServiceVersion)==true &&
							CompareDate(date,dInfos[index].ServiceDate))
						{
							result  =  true;
							logger.Logger.Log(Level.DEBUG,"(File: " + file + 
								" version pattern: " + versionPattern + " date: " + date + ")"
								+  " match (File: " + dInfos[index].DriverPath + " version: " +
								dInfos[index].ServiceVersion + " date: " + dInfos[index].ServiceDate +
								")");	    
							break;
						} // if matches version
					} // if match name 1
				} // if(pathIndex != -1)				
			}
			logger.Logger.Log(Level.DEBUG," result: " + result);
			return result;
		}

		/// <summary>
		/// Unlike the version variant, this matches only the full trimmed driver path, with no
		/// file-name-only match and no backslash requirement. The level check runs before the date
		/// check.
		/// </summary>
		public bool EvalDriverByFileByLevel(String file, String levelPattern, String date)
		{
			file = PathExpander.getExpandedPath(file);
			EgatherParser.DriverInformation[] dInfos = parser.DriverInfo;
			bool result                            = false;
        
			for (int index  =  0; index < dInfos.Length; index++)
			{
				if (StringUtilities.Compare(file.Trim(),dInfos[index].DriverPath.Trim(),true)  && 
					LevelVersionParser.parseLevel(levelPattern,dInfos[index].ServiceVersion)==true &&
					CompareDate(date,dInfos[index].ServiceDate))
				{

					result  =  true;
					logger.Logger.Log(Level.DEBUG,"(File: " + file + 
						" version pattern: " + levelPattern + " date: " + date + ")"
						+  " match (File: " + dInfos[index].DriverPath + " version: " +
						dInfos[index].ServiceVersion + " date: " + dInfos[index].ServiceDate +
						")");	    
					break;
				}
			}

			logger.Logger.Log(Level.DEBUG," result: " + result);
			return result;
		}

		/// <summary>
		/// True when any version pattern matches the embedded controller version string. The first
		/// match ends the loop.
		/// </summary>
		public bool EvalEmbeddedControllerVersionByVersion(String[] versionPatterns)
		{
			bool result = false;

			for (int index = 0; index < versionPatterns.Length; index++)
			{
				result = EvalEmbeddedControllerVersionByVersion(versionPatterns[index]);
				if (result == true)
				{
					break;
				}
			}
			logger.Logger.Log(Level.DEBUG,"Patterns received: " + ArrayToString(versionPatterns)
				+ "Result: " + result);

			return result;
		}

		/// <summary>
		/// Level-pattern counterpart of EvalEmbeddedControllerVersionByVersion, with the same
		/// first-match exit.
		/// </summary>
		public bool EvalEmbeddedControllerVersionByLevel(String[] levelPatterns)
		{
			bool result = false;

			for (int index = 0; index < levelPatterns.Length; index++)
			{
				result = EvalEmbeddedControllerVersionByLevel(levelPatterns[index]);
				if (result == true)
				{
					break;
				}
			}
			logger.Logger.Log(Level.DEBUG,"Patterns received: " + ArrayToString(levelPatterns)
				+ "Result: " + result);

			return result;
		}

		private bool EvalEmbeddedControllerVersionByVersion(String versionPattern)
		{
			String embededController = parser.EmbededControllerVersion;
			bool result = LevelVersionParser.parseVersion(versionPattern,embededController);
			logger.Logger.Log(Level.DEBUG,"versionPattern: " + versionPattern + " embeddedController: " +
				embededController + " result: " + result);

			return result;
		}

		private bool EvalEmbeddedControllerVersionByLevel(String levelPattern)
		{
			String embededController = parser.EmbededControllerVersion;
			bool result = LevelVersionParser.parseLevel(levelPattern,embededController);
			logger.Logger.Log(Level.DEBUG,"levelPattern: " + levelPattern + " embeddedController: " +
				embededController + " result: " + result);

			return result;
		}

		/// <summary>
		/// HDDFirmware and HDDModel are read as parallel arrays, where entry i of each describes
		/// the same drive. The loop runs over the firmware array's length. The model must equal the
		/// entry exactly, case-sensitive, before the firmware is tested against the pattern.
		/// </summary>
		public bool EvalHDDByVersion(String model, String versionPattern)
		{
			String[] hddFirwmare = parser.HDDFirmware;
			String[] hddModel = parser.HDDModel;
			bool result = false;

			for (int index = 0; index < hddFirwmare.Length; index++)
			{
				if (model == hddModel[index] && LevelVersionParser.parseVersion(versionPattern, hddFirwmare[index]))
				{
					result = true;
					break;
				}
			}

			logger.Logger.Log(Level.DEBUG,"model: " + model + " versionPattern: " + versionPattern + " hddModel: " +
				ArrayToString(hddModel) + " hddFirmware: " + ArrayToString(hddFirwmare) + " result: " + result);

			return result;
		}

		public bool EvalHDDByLevel(String model, String levelPattern)
		{
			String[] hddFirwmare = parser.HDDFirmware;
			String[] hddModel = parser.HDDModel;
			bool result = false;

			for (int index = 0; index < hddFirwmare.Length; index++)
			{
				if (model == hddModel[index] && LevelVersionParser.parseLevel(levelPattern, hddFirwmare[index]))
				{
					result = true;
					break;
				}
			}

			logger.Logger.Log(Level.DEBUG,"model: " + model + " levelPattern: " + levelPattern + " hddModel: " +
				ArrayToString(hddModel) + " hddFirmware: " + ArrayToString(hddFirwmare) + " result: " + result);

			return result;
		}

		/// <summary>
		/// Matches OS patterns with parseLevel. A pattern ending in ".*" has that suffix replaced
		/// by "*" before matching. For example, "WXP-PRO.*" (9 characters) becomes "WXP-PRO" plus
		/// "*", giving "WXP-PRO*". A bare ".*" (length 2) and "*.*" are passed through unchanged.
		/// </summary>
		public bool EvalOs(String[] oSs)
		{

			String os           = parser.OS;
			bool result         = false;
			       

			for (int index = 0; index < oSs.Length; index++)
			{
				string oSs_id ;

				oSs_id = oSs[index];
				if ( oSs_id.EndsWith(".*") && oSs_id.Length > 2 && oSs_id != "*.*" )
					oSs_id = oSs_id.Substring (0, oSs_id.Length - 2) + "*";

				if (LevelVersionParser.parseLevel(oSs_id,os))
				{

					result = true;
					break;
				}
			}

			logger.Logger.Log(Level.DEBUG," oSs: " + ArrayToString(oSs) + " os: " + os + " result: " + result);
			return result;
		}

		/// <summary>
		/// The OS language comes from EnvironmentManager, not from the parser. A null value becomes
		/// the literal "null" so that parseOsLang and the log line always receive a string.
		/// </summary>
		public bool EvalOsLangs(String[] osLangs)
		{
			String osLang         = EnvironmentManager.Instance.NLSOSLang;
			if(osLang ==null)osLang="null";

			bool result           = false;
        
			for (int index  =  0; index < osLangs.Length; index++)
			{
				if (LevelVersionParser.parseOsLang(osLangs[index],osLang))
				{
					result  =   true;
					break;
				}
			}

			logger.Logger.Log(Level.DEBUG,"osLangs: " + ArrayToString(osLangs) + " osLang: " + 
				osLang + " result: " + result);
			return result;
		}

		/// <summary>
		/// Each entry and the environment value are trimmed, then compared with a case-insensitive
		/// String.Compare under the current culture. Because a missing value is replaced by "null",
		/// an entry reading "NULL" matches when no value is available.
		/// </summary>
		public bool EvalOsNLangs(String[] osLangs)
		{
			String osNLang         = EnvironmentManager.Instance.NLSOSNLang;
			if(osNLang ==null)osNLang="null";
			else osNLang = osNLang.Trim();

			bool result           = false;
        
			for (int index  =  0; index < osLangs.Length; index++)
			{
				if (String.Compare(osLangs[index].Trim(),osNLang, true) == 0)
				{
					result  =   true;
					break;
				}
			}

			logger.Logger.Log(Level.DEBUG,"osLangs: " + ArrayToString(osLangs) + " osNLang: " + 
				osNLang + " result: " + result);
			return result;
		}

		public bool EvalPnPID(String[] pnpIDs)
		{
			bool result = false;
			for (int index = 0; index < pnpIDs.Length; index++)
			{
				if (EvalPnPID(pnpIDs[index]))
				{
					result = true;
					break;
				}
			}
			
			logger.Logger.Log(Level.DEBUG," result: " + result);
			return result;
		}

		/// <summary>
		/// Both sides are lower-cased with the en-US culture and trimmed, then checked with
		/// StartsWith. A descriptor ID "abc" therefore matches an installed ID "ABC1".
		/// </summary>
		private bool EvalPnPID(String pnpID)
		{
			CultureInfo usCulture = new CultureInfo(US_CULTURE, false);
			String[] pnpIDs  = parser.PnPIDs;
			//Because there could be an extra character in some machines, we will check if the id begins
			//with the id we need.
			String pnp = pnpID.ToLower(usCulture).Trim();


			bool result = false;
			for (int index = 0; index < pnpIDs.Length; index++)
			{
				if (pnpIDs[index].ToLower(usCulture).Trim().StartsWith(pnp))
				{
					result = true;
					logger.Logger.Log(Level.DEBUG,"pnpID: " + pnpID + " match " + pnpIDs[index]);
					break;
				}
			}
			logger.Logger.Log(Level.DEBUG,"Result for " + pnpID + " = " + result);
			return result;
		}

		/// <summary>
		/// Compares against the MTM value from EnvironmentManager, not from the parser, using
		/// LevelVersionParser.parseSypportedSystems for each entry.
		/// </summary>
		public bool EvalSupportedSystems(String[] systems)
		{
			String system        = EnvironmentManager.Instance.MTM;
			bool result          = false;
        
			for (int index  =  0; index < systems.Length; index++)
			{
				if (LevelVersionParser.parseSypportedSystems(systems[index],system))
				{
					result  =  true;
					break;
				}
			}
			logger.Logger.Log(Level.DEBUG,"systems: " + ArrayToString(systems) + " system: " + system +
				" result: " + result);
			return result;
		}


		/// <summary>
		/// Vendor patterns are matched against the parser's SystemVendor with parseLevel, so they
		/// use the same pattern rules as the BIOS level checks.
		/// </summary>
		public bool EvalSystemVendor(String[] vendors)
		{
			String systemVendor  = parser.SystemVendor;
			bool result          = false;
        
			for (int index  =  0; index < vendors.Length; index++)
			{
				if (LevelVersionParser.parseLevel(vendors[index],systemVendor))
				{
					result  =  true;
					break;
				}
			}

			logger.Logger.Log(Level.DEBUG,"vendors: " + ArrayToString(vendors) + " vendor: " + systemVendor +
				" result: " + result);
			return result;
		}

		
		/// <summary>
		/// Console harness that runs EvalOs on a range of OS patterns, including wildcard forms,
		/// and then runs one vendor check against the current egather data.
		/// </summary>
		private static void Main()
		{
			EgatherParser parser = EgatherManager.Egather;
			EgatherDetectionMethods detect = new EgatherDetectionMethods(parser);
			Console.WriteLine(detect.EvalOs(new String[]{"*"}));
			Console.WriteLine(detect.EvalOs(new String[]{"WXP-PRO.SP2"}));
			Console.WriteLine(detect.EvalOs(new String[]{"WXP-HOME.SP1"}));
			Console.WriteLine(detect.EvalOs(new String[]{"WXP-PRO.*"}));
			Console.WriteLine(detect.EvalOs(new String[]{"*.SP1"}));
			Console.WriteLine(detect.EvalOs(new String[]{"*.SP2"}));
			Console.WriteLine(detect.EvalOs(new String[]{"*.*"}));
			Console.WriteLine(detect.EvalSystemVendor(new String[]{"IBM"}));
		}
        																 
		/// <summary>
		/// A null CPU string returns false before any pattern is looked at. Otherwise both sides
		/// are trimmed and compared with StringUtilities.Compare. Unlike the other methods, this
		/// one writes no log line.
		/// </summary>
		public bool EvalCPU(string[] cpus)
		{
			string testCpu    = parser.CPU;
			bool result = false;
			if(testCpu == null)return false;
			for(int i=0;i<cpus.Length;i++)
			{
				if(StringUtilities.Compare(testCpu.Trim(),cpus[i].Trim(),true))
				{
					result = true;
					break;
				}
			}
			return result;
		}
	}
}
