/*
 * Dispatches a parsed package rule element to the check that tests the local machine for it, and
 * returns true when that condition holds. EvalDetectionMethod matches the element's name against
 * the name constants and hands the element to a private Eval method. That method casts it to its
 * concrete element type and pulls out its fields. It then calls one of three back ends: the
 * EgatherDetectionMethods instance built from the constructor's parser, the
 * RegistryDetectionMethods instance, or static NoEgatherDetectionMethods calls. Dates become
 * year-month-day strings and registry values become typed values before they are passed on, and a
 * static Main loads a package file and prints its rule results.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using Microsoft.Win32;

using Rendavan.Util.Log;
using Rendavan.Egather;

namespace Rendavan.Gur
{
	/// <summary>
	/// Holds no per-call state, so one instance can evaluate any number of rule elements against
	/// the same parser-backed back ends.
	/// </summary>
	public class DetectionMethodEvaluator
	{
		/// <summary>
		/// Shared singleton logger, written to only when the registry by-value path fails.
		/// </summary>
		private static RendavanLogger logger = RendavanLogger.Instance;

		//detection methods
		public const string ADD_REMOVE_PROGRAMS = "_AddRemovePrograms";
		/// <summary>
		/// These constants, together with the one just above, are the exact element names
		/// EvalDetectionMethod switches on; matching is case-sensitive, so a name that differs only
		/// in case falls through to the ArgumentException.
		/// </summary>
		public const string BIOS = "_Bios";
		public const string BIOS_DATE = "_BiosDate";
		public const string COREQ = "_Coreq";
		public const string DRIVER = "_Driver";
		public const string EMBEDDED_CONTROLLER_VERSION = "_EmbeddedControllerVersion";
		public const string EXTERNAL_DETECTION = "_ExternalDetection";
		public const string FILE_VERSION = "_FileVersion";
		public const string FILE_DATE = "_FileDate";
		public const string FILE_EXISTS = "_FileExists";
		public const string FREE_SPACE = "_FreeSpace";
		public const string HDD = "_HDD";
		public const string MEM_DETECT = "_MemDetect";
		public const string OS = "_OS";
		public const string OS_LANG = "_OSLang";
		public const string OS_NLANG = "_OSNLang";
		public const string PNP_ID = "_PnPID";
		public const string REGISTRY_KEY = "_RegistryKey";
		public const string REGISTRY_KEY_VALUE = "_RegistryKeyValue";
		public const string SUPPORTED_SYSTEMS = "_SupportedSystems";
		public const string SYSTEM_VENDOR = "_SystemVendor";
		public const string CPU = "_CPUAddressWidth";
		public const string IOCtl = "_Ioctl";
		public const string OpticalDrive = "_OpticalDriveDetection";
       
		/// <summary>
		/// Kept so the egather back end created in the constructor works against the same parser
		/// the caller supplied.
		/// </summary>
		private EgatherParser parser = null; //used for calling the method from the egather
		/// <summary>
		/// Instance back end for checks backed by the parser's data; built once per evaluator.
		/// </summary>
		private EgatherDetectionMethods egatherDetectionMethods = null;
		/// <summary>
		/// Registry back end; needs no constructor arguments.
		/// </summary>
		private RegistryDetectionMethods registryDetectionMethods = null;

		/// <summary>
		/// The parser must be set here because EgatherDetectionMethods receives it at construction
		/// and cannot be rebound later.
		/// </summary>
		public DetectionMethodEvaluator(EgatherParser parser)
		{
			this.parser = parser;
			this.egatherDetectionMethods = new EgatherDetectionMethods(this.parser);
			this.registryDetectionMethods = new RegistryDetectionMethods();
		}

		/// <summary>
		/// Evaluates the given detection method.  Does not assume responsibility
		/// for the given IRule object, it is the caller's responsibility to cast
		/// the IRule object into its proper type and dispose of it properly.
		/// </summary>
		/// <param name="detectionMethod"></param>
		/// <returns></returns>
		public bool EvalDetectionMethod(Telrevex.XmlPackageProcessor.IRule detectionMethod)
		{
			// A null or unknown name matches no case and reaches the throw below; a null name
			// gives the message " is not a valid element.".
			string name = detectionMethod.ElementName;
			switch (name)
			{
				case ADD_REMOVE_PROGRAMS:
					return EvalAddRemovePrograms(detectionMethod);
				case BIOS:
					return EvalBios(detectionMethod);
				case BIOS_DATE:
					return EvalBiosDate(detectionMethod);
				case COREQ:
					return EvalCoreq(detectionMethod);
				case DRIVER:
					// Driver, external detection, file date, file version and file exists all
					// follow one pattern: call Wow64.DisableRedirection, evaluate, and if the
					// result is false, evaluate the same element once more and return that second
					// result.
					bool isOk_D = false;
					Wow64.DisableRedirection();
					isOk_D = EvalDriver(detectionMethod);
					if (isOk_D == false)
						isOk_D = EvalDriver(detectionMethod);
					return isOk_D;
				case EMBEDDED_CONTROLLER_VERSION:
					return EvalEmbeddedControllerVersion(detectionMethod);
				case EXTERNAL_DETECTION:
					bool isOk_E = false;
					Wow64.DisableRedirection();
					isOk_E = EvalExternalDetection(detectionMethod);
					if (isOk_E == false)
						isOk_E = EvalExternalDetection(detectionMethod);
					return isOk_E;
				case FILE_DATE:
					bool isOk_FD = false;
					Wow64.DisableRedirection();
					isOk_FD =  EvalFileDate(detectionMethod);
					if (isOk_FD == false)
						isOk_FD = EvalFileDate(detectionMethod);
					return isOk_FD;
				case FILE_VERSION:
					bool isOk_FV = false;
					Wow64.DisableRedirection();
					isOk_FV = EvalFileVersion(detectionMethod);
					if (isOk_FV == false)
						isOk_FV = EvalFileVersion(detectionMethod);
					return isOk_FV;
				case FILE_EXISTS:
					bool isOk_FE = false;
					Wow64.DisableRedirection();
					isOk_FE = EvalFileExists(detectionMethod);
					if (isOk_FE == false)
						isOk_FE = EvalFileExists(detectionMethod);
					return isOk_FE;
				case FREE_SPACE:
					return EvalFreeSpace(detectionMethod);
				case HDD:
					return EvalHDD(detectionMethod);
				case MEM_DETECT:
					return EvalMemDetect(detectionMethod);
				case OS:
					return EvalOS(detectionMethod);
				case OS_LANG:
					return EvalOsLang(detectionMethod);
				case OS_NLANG:
					return EvalOsNLang(detectionMethod);
				case PNP_ID:
					return EvalPnpID(detectionMethod);
				case REGISTRY_KEY:
					return EvalRegistryKey(detectionMethod);
				case REGISTRY_KEY_VALUE:
					return EvalRegistryKeyValue(detectionMethod);
				case SUPPORTED_SYSTEMS:
					return EvalSupportedSystems(detectionMethod);
				case SYSTEM_VENDOR:
					return EvalSystemVendor(detectionMethod);
				case CPU:
					return EvalCPU(detectionMethod);
				case IOCtl:
					return EvalIOCtl(detectionMethod);
				case OpticalDrive:
					return EvalOpticalDrive(detectionMethod);

			}
			// Reached only when no case returned, so every recognised name returns from inside the
			// switch.
			throw new ArgumentException(detectionMethod.ElementName + " is not a valid element.");
		}


		

		private bool EvalAddRemovePrograms(Telrevex.XmlPackageProcessor.IRule addRemove)
		{
			// A direct cast: an element of the wrong concrete type throws InvalidCastException
			// here rather than returning false.
			Telrevex.XmlPackageProcessor._AddRemoveProgramsElement ps = (Telrevex.XmlPackageProcessor._AddRemoveProgramsElement) addRemove;
			string[] names = ps.Id;
			return this.egatherDetectionMethods.EvalAddRemovePrograms(names);
		}


		private bool EvalBios(Telrevex.XmlPackageProcessor.IRule bios)
		{
			// Passes the whole Level array, so matching any of several BIOS levels is left to the
			// back end.
			Telrevex.XmlPackageProcessor._BiosElement ps = (Telrevex.XmlPackageProcessor._BiosElement) bios;
			string[] levels = ps.Level;

			return this.egatherDetectionMethods.EvalBiosByLevel(levels);
		}

		/// <summary>
		/// Converts each date to a zero-padded "yyyy-MM-dd" string, e.g. 7 March 2005 becomes
		/// "2005-03-07"; an empty Date array yields an empty string array.
		/// </summary>
		private bool EvalBiosDate(Telrevex.XmlPackageProcessor.IRule bios)
		{
			Telrevex.XmlPackageProcessor._BiosDateElement ps = (Telrevex.XmlPackageProcessor._BiosDateElement)bios;
			DateTime[] d = ps.Date;
			StringCollection strDates = new StringCollection();
			foreach(DateTime date in d)
			{
				// The month and day get a leading "0" only when below 10, so 12 stays "12" and 3
				// becomes "03".
				string strDate = date.Year + "-" + (date.Month < 10 ? "0" : "") + date.Month + "-" + (date.Day < 10 ? "0" : "") + date.Day;
				strDates.Add(strDate);
			}
			// Copies the StringCollection into a plain array in the original date order for the
			// back end.
			string[] dates = new string[strDates.Count];
			strDates.CopyTo(dates, 0);
			return this.egatherDetectionMethods.EvalBiosDate(dates);
		}

		private bool EvalCoreq(Telrevex.XmlPackageProcessor.IRule coreq)
		{
			// Uses "as", so a wrong element type gives null and a NullReferenceException on the
			// next line rather than an InvalidCastException.
			Telrevex.XmlPackageProcessor._CoreqElement coreqElement = coreq as Telrevex.XmlPackageProcessor._CoreqElement;
			// Level takes priority; Version is used only when Level is null, and is passed on even
			// if it is also null.
			if(coreqElement.Level != null)
				return NoEgatherDetectionMethods.evalCoreqByLevel(coreqElement.Name, coreqElement.Level);
			else
				return NoEgatherDetectionMethods.evalCoreqByVersion(coreqElement.Name, coreqElement.Version);
		}



		private bool EvalDriver(Telrevex.XmlPackageProcessor.IRule driver)
		{
			bool ok = false;
			// Also uses "as", so a mismatched element fails with NullReferenceException at the
			// HasDate check.
			Telrevex.XmlPackageProcessor._DriverElement driverElem = driver as Telrevex.XmlPackageProcessor._DriverElement;
			string date = null;

			if(driverElem.HasDate)
			{
				// Unlike EvalBiosDate, this date is not zero-padded: 7 March 2005 becomes
				// "2005-3-7". The date stays null when HasDate is false.
				date = driverElem.Date.Year + "-" + driverElem.Date.Month + "-" + driverElem.Date.Day;
			}

			string srvName = driverElem.ServiceName;
			string devFile = driverElem.File;
			string level = driverElem.Level;
			string version = driverElem.Version;

			// ServiceName selects the service-based lookup; only when it is null is File used.
			// Within each branch, Level is preferred over Version, giving four back-end calls that
			// all take the same date.
			if(srvName != null)
			{
				if(level != null)
					ok = this.egatherDetectionMethods.EvalDriverByServiceNameByLevel(srvName, level, date);
				else
					ok = this.egatherDetectionMethods.EvalDriverByServiceNameByVersion(srvName, version, date);
			}
			else
			{
				if(level != null)
					ok = this.egatherDetectionMethods.EvalDriverByFileByLevel(devFile, level, date);
				else
					ok = this.egatherDetectionMethods.EvalDriverByFileByVersion(devFile, version, date);
			}

			return ok;
		}

		private bool EvalEmbeddedControllerVersion(Telrevex.XmlPackageProcessor.IRule embedded)
		{
			Telrevex.XmlPackageProcessor._EmbeddedControllerVersionElement embeddedElem = (Telrevex.XmlPackageProcessor._EmbeddedControllerVersionElement) embedded;
			string[] levels = embeddedElem.Level;
			string[] versions = embeddedElem.Version;
			// Levels win only when present and non-empty; an empty Level array falls through to
			// the version check even if Version is null.
			if(levels != null && levels.Length > 0)
				return this.egatherDetectionMethods.EvalEmbeddedControllerVersionByLevel(levels);
			else
				return this.egatherDetectionMethods.EvalEmbeddedControllerVersionByVersion(versions);
		}


		private bool EvalExternalDetection(Telrevex.XmlPackageProcessor.IRule external)
		{
			Telrevex.XmlPackageProcessor._ExternalDetectionElement externalDetected =
				(Telrevex.XmlPackageProcessor._ExternalDetectionElement) external;
			// The value and the return-code list are passed through unparsed; interpreting them is
			// left to the static back end.
			string valueExt = externalDetected.Value;
			string returnCodes = externalDetected.RC;
			return NoEgatherDetectionMethods.evalExternalDetection(valueExt, returnCodes);
		}

		private bool EvalFileDate(Telrevex.XmlPackageProcessor.IRule fileDate)
		{
			Telrevex.XmlPackageProcessor._FileDateElement fileDateElem = (Telrevex.XmlPackageProcessor._FileDateElement) fileDate;
			string file = fileDateElem.File;
			string operatorDT = fileDateElem.OperatorDT;
			DateTime[] dates = fileDateElem.Date;
			short[] timeZone = fileDateElem.TimeZone;

			// Each date i is paired with TimeZone[i], so TimeZone must have at least as many
			// entries as Date or the loop throws IndexOutOfRangeException.
			string[] strDates = new string[dates.Length];
			int[] timeZoneOffset = new int[timeZone.Length];
			for (int i = 0; i < dates.Length; i++)
			{
				// Builds an unpadded "yyyy-M-d" string, the same form as EvalDriver.
				strDates[i] = dates[i].Year + "-" + dates[i].Month + "-" + dates[i].Day;
				timeZoneOffset[i] = Convert.ToInt32(timeZone[i]);
			}

			// A missing operator defaults to "EQ"; any other operator string is forwarded
			// unchanged.
			if (operatorDT == null)
				return NoEgatherDetectionMethods.evalFileDate(file, "EQ", strDates, timeZoneOffset);
			else
				return NoEgatherDetectionMethods.evalFileDate(file, operatorDT, strDates, timeZoneOffset);
		}
		
		private bool EvalFileVersion(Telrevex.XmlPackageProcessor.IRule fileVersion)
		{
			Telrevex.XmlPackageProcessor._FileVersionElement fileVersionElem = (Telrevex.XmlPackageProcessor._FileVersionElement) fileVersion;
			// Level takes priority over Version, as in EvalCoreq.
			if(fileVersionElem.Level != null)
				return NoEgatherDetectionMethods.evalFileVersionByLevel(fileVersionElem.File, fileVersionElem.Level);
			else
				return NoEgatherDetectionMethods.evalFileVersionByVersion(fileVersionElem.File, fileVersionElem.Version);
		}

		private bool EvalFileExists(Telrevex.XmlPackageProcessor.IRule fileExist)
		{
			Telrevex.XmlPackageProcessor._FileExistsElement fileExistElem = (Telrevex.XmlPackageProcessor._FileExistsElement) fileExist;
			// Wraps the single File value in a one-element array to fit the back end's array
			// parameter.
			string[] fileName = new string[]{fileExistElem.File};
			return NoEgatherDetectionMethods.evalFileExists(fileName);
		}



		private bool EvalFreeSpace(Telrevex.XmlPackageProcessor.IRule freeSpace)
		{
			Telrevex.XmlPackageProcessor._FreeSpaceElement freeSpaceElem = (Telrevex.XmlPackageProcessor._FreeSpaceElement) freeSpace;
			// Operator and disk-space amount are both forwarded as strings; parsing and comparison
			// happen in the back end.
			string op = freeSpaceElem.OperatorFS;
			string space = freeSpaceElem.DiskSpace;
			return NoEgatherDetectionMethods.evalFreeSpace(op, space);
		}

		private bool EvalHDD(Telrevex.XmlPackageProcessor.IRule HDD)
		{
			Telrevex.XmlPackageProcessor._HDDElement hddElem = (Telrevex.XmlPackageProcessor._HDDElement) HDD;
			// The model is always passed; Level is preferred and Version is used only when Level
			// is null.
			if(hddElem.Level != null)
				return this.egatherDetectionMethods.EvalHDDByLevel(hddElem.Model, hddElem.Level);
			else
				return this.egatherDetectionMethods.EvalHDDByVersion(hddElem.Model, hddElem.Version);
		}


		private bool EvalMemDetect(Telrevex.XmlPackageProcessor.IRule memDetect)
		{
			Telrevex.XmlPackageProcessor._MemDetectElement memDetectElem = (Telrevex.XmlPackageProcessor._MemDetectElement) memDetect;
			// Same string operator and amount pattern as EvalFreeSpace, applied to memory.
			string op = memDetectElem.OperatorMD;
			string space = memDetectElem.Memory;
			return NoEgatherDetectionMethods.evalMemDetect(op, space);
		}



		// This is for OS installed:
		private bool EvalOS(Telrevex.XmlPackageProcessor.IRule OS)
		{
			Telrevex.XmlPackageProcessor._OSElement osElem = (Telrevex.XmlPackageProcessor._OSElement) OS;
			// The OsNames array is forwarded as-is; no conversion is done.
			return this.egatherDetectionMethods.EvalOs(osElem.OsNames);
		}

		private bool EvalOsNLang(Telrevex.XmlPackageProcessor.IRule osNLang)
		{
			Telrevex.XmlPackageProcessor._OSNLangElement osLangElem = (Telrevex.XmlPackageProcessor._OSNLangElement) osNLang;
			// The language values are passed in their element form, unlike EvalOsLang, which
			// converts them to strings first.
			return this.egatherDetectionMethods.EvalOsNLangs(osLangElem.Langs);;
		}


		private bool EvalOsLang(Telrevex.XmlPackageProcessor.IRule osLang)
		{
			Telrevex.XmlPackageProcessor._OSLangElement osLangElem = (Telrevex.XmlPackageProcessor._OSLangElement) osLang;
			Telrevex.XmlPackageProcessor.Language[] langs = osLangElem.Langs;
			// Each Language value is turned into a string with ToString, keeping the order of the
			// element's list.
			string[] strLangs = new string[langs.Length];
			for(int i = 0; i < langs.Length; i++)
			{
				strLangs[i] = langs[i].ToString();
			}
			return this.egatherDetectionMethods.EvalOsLangs(strLangs);;
		}



		private bool EvalPnpID(Telrevex.XmlPackageProcessor.IRule pnpId)
		{
			Telrevex.XmlPackageProcessor._PnPIDElement pnpIdElem = (Telrevex.XmlPackageProcessor._PnPIDElement) pnpId;
			// The single PnP id is wrapped into a one-element array for the back end.
			string[] PnPId = new string[]{pnpIdElem.PnPId};
			return this.egatherDetectionMethods.EvalPnPID(PnPId);
		}

		private bool EvalRegistryKey(Telrevex.XmlPackageProcessor.IRule registryKey)
		{
			Telrevex.XmlPackageProcessor._RegistryKeyElement registryKeyElem = registryKey as Telrevex.XmlPackageProcessor._RegistryKeyElement;
			// Only key presence is checked here; no value name or data is involved.
			return this.registryDetectionMethods.EvalRegistryKey(registryKeyElem.Key);
		}



		private bool EvalRegistryKeyValue(Telrevex.XmlPackageProcessor.IRule registryKeyValues)
		{
			Telrevex.XmlPackageProcessor._RegistryKeyValueElement registryKeyValueElem = registryKeyValues as Telrevex.XmlPackageProcessor._RegistryKeyValueElement;
			// Priority order is KeyValue, then Level, then Version; an element with none of them
			// evaluates to false rather than throwing.
			if(registryKeyValueElem.KeyValue != null)//eval by value
				return this.EvalRegistryKeyValueByValue(registryKeyValueElem);
			else if(registryKeyValueElem.Level != null)//eval by level
				return this.EvalRegistryKeyValueByLevel(registryKeyValueElem);
			else if(registryKeyValueElem.Version != null)//eval by version
				return this.EvalRegistryKeyValueByVersion(registryKeyValueElem);
			else
				return false;
		}

		private bool EvalRegistryKeyValueByValue(Telrevex.XmlPackageProcessor._RegistryKeyValueElement registryKeyValues)
		{
			try
			{
				// Converts the textual KeyValue into the .NET type matching the registry value
				// type before comparing.
				switch(registryKeyValues.Type)
				{
					case Telrevex.XmlPackageProcessor.KeyType.BINARY:
						// Binary data is hex bytes separated by single spaces, e.g. "0A FF 10"
						// becomes {0x0A, 0xFF, 0x10}. A non-hex token or a value above FF throws
						// and is reported through the catch below.
						string[] s = registryKeyValues.KeyValue.Split(new Char[]{' '});
						byte[] keyValues = new byte[s.Length];
						for(int i = 0; i < s.Length; i++)
						{
							keyValues[i] = Convert.ToByte(s[i], 16);
						}
						return this.registryDetectionMethods.EvalRegistryKeyValueByValue(registryKeyValues.Key, registryKeyValues.KeyName, keyValues);
					case Telrevex.XmlPackageProcessor.KeyType.DWORD:
						// DWORD text is parsed as a decimal int, so "255" works but "0xFF" throws
						// FormatException.
						return this.registryDetectionMethods.EvalRegistryKeyValueByValue(registryKeyValues.Key, registryKeyValues.KeyName, int.Parse(registryKeyValues.KeyValue));
					case Telrevex.XmlPackageProcessor.KeyType.SZ:
						return this.registryDetectionMethods.EvalRegistryKeyValueByValue(registryKeyValues.Key, registryKeyValues.KeyName, registryKeyValues.KeyValue);
					case Telrevex.XmlPackageProcessor.KeyType.MULTI_SZ:
						// Multi-string data is compared using the raw KeyValue text, the same call
						// as SZ.
						return this.registryDetectionMethods.EvalRegistryKeyValueByValue(registryKeyValues.Key, registryKeyValues.KeyName, registryKeyValues.KeyValue);
				}
			}
			catch(Exception e)
			{
				// Any parse or registry failure is logged at SEVERE, then rethrown as
				// ArgumentException with the original exception as the inner exception, so callers
				// never see a false result for a failed conversion.
				logger.Logger.Log(Telrevex.Util.Log.Level.SEVERE, "Exception evaluating RegistryKeyValueByValue", e);
				throw new ArgumentException("Somoe of the provided values are not valid or there was a problem accessing the Windows Registry", e);
			}
			// Reached only when Type matches none of the four cases.
			return false;
		}

		private bool EvalRegistryKeyValueByLevel(Telrevex.XmlPackageProcessor._RegistryKeyValueElement registryKeyValues)
		{
			// Level comparison is left entirely to the registry back end, using the key, the value
			// name and the level string.
			return this.registryDetectionMethods.EvalRegistryValueByLevel(registryKeyValues.Key, registryKeyValues.KeyName, registryKeyValues.Level);
		}

		private bool EvalRegistryKeyValueByVersion(Telrevex.XmlPackageProcessor._RegistryKeyValueElement registryKeyValues)
		{
			return this.registryDetectionMethods.EvalRegistryValueByVersion(registryKeyValues.Key, registryKeyValues.KeyName, registryKeyValues.Version);
		}



		private bool EvalSupportedSystems(Telrevex.XmlPackageProcessor.IRule supportedSystems)
		{
			Telrevex.XmlPackageProcessor._SupportedSystemsElement sysElem = supportedSystems as Telrevex.XmlPackageProcessor._SupportedSystemsElement;
			// The System entries are forwarded unchanged to the egather back end.
			return this.egatherDetectionMethods.EvalSupportedSystems(sysElem.System);
		}

		private bool EvalSystemVendor(Telrevex.XmlPackageProcessor.IRule systemVendor)
		{
			Telrevex.XmlPackageProcessor._SystemVendorElement supportedSystemsElem = systemVendor as Telrevex.XmlPackageProcessor._SystemVendorElement;
			// Vendor matching is done by the back end on the element's Name.
			return this.egatherDetectionMethods.EvalSystemVendor(supportedSystemsElem.Name);
		}

		private bool EvalCPU(Telrevex.XmlPackageProcessor.IRule cpu)
		{
			Telrevex.XmlPackageProcessor._CPUElement cpuElem = cpu as Telrevex.XmlPackageProcessor._CPUElement;
			// CPUTypes is forwarded unchanged to the back end.
			return this.egatherDetectionMethods.EvalCPU(cpuElem.CPUTypes);
		}

		private bool EvalIOCtl(Telrevex.XmlPackageProcessor.IRule ioCtl)
		{
			Telrevex.XmlPackageProcessor._IoctlElement ieoCtlElem = ioCtl as Telrevex.XmlPackageProcessor._IoctlElement;
			// Only the Devices list is used for this check.
			return NoEgatherDetectionMethods.evalIoctl(ieoCtlElem.Devices);
		}

		private bool EvalOpticalDrive(Telrevex.XmlPackageProcessor.IRule opticalDrive)
		{
			Telrevex.XmlPackageProcessor._OpticalDriveDetectionElement odElem =
				opticalDrive as Telrevex.XmlPackageProcessor._OpticalDriveDetectionElement;
		    // Drive type and device name are passed separately, so the back end can match on
		    // either.
		    return NoEgatherDetectionMethods.evalOpticalDrive(odElem.DriveType,
													odElem.DeviceName);
		}

		/// <summary>
		/// A console harness that loads one package file and prints the DetectInstall and
		/// Dependencies results from a RuleEvaluator, not from this class.
		/// </summary>
		public static void Main()
		{
			Telrevex.XmlPackageProcessor.PackageProcessor processor = new Telrevex.XmlPackageProcessor.PackageProcessor();
			processor.File = "d:\\79ux01aw_2_.xml";
			// LoadFromFile must run after File is set, and before Package is read.
			processor.LoadFromFile();
			Telrevex.XmlPackageProcessor.PackageElement pack = processor.Package;

			RuleEvaluator ruleEval = new RuleEvaluator(EgatherManager.Egather, true);
			System.Console.WriteLine(ruleEval.EvaluateRule(pack.DetectInstall));
			System.Console.WriteLine(ruleEval.EvaluateRule(pack.Dependencies));
			// SeverityOverride is optional, so it is evaluated and printed only when the package
			// defines it.
			if(pack.SeverityOverride != null)
				System.Console.WriteLine(ruleEval.EvaluateRule(pack.SeverityOverride));
		}


		
	}
}
