/*
 * Resolves each application setting from the registry by trying a list of places in turn and
 * falling back to a default written in the property. Every public property goes through Read,
 * ReadArray, ReadInt or ReadYesNo, which ask Places for root and key pairs built from
 * RegistryLevelTable. Writes go through Write or WriteArray, which store under HKEY_LOCAL_MACHINE
 * and record the key they touched in writtenKeys; closeEM later flushes the recorded keys and
 * empties the record. The single instance and the level table are created lazily under one shared
 * lock, and passwords pass through Windows data protection on the way in and out.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
using Rendavan.Util;
using Rendavan.Util.Log;

namespace Rendavan.Environment
{
	/// <summary>
	/// The settings of the application. Each one is read from the registry through Settings:
	/// the policy levels first, then the preference levels (Rendavan.Gur.RegistryLevel order),
	/// and takes its default when no level holds it. A setting that is set is written to the
	/// computer preferences, unless a policy gives it (MatchingTable).
	/// Every property can be set by its name through reflection (test.properties, UDF).
	/// </summary>
	public class EnvironmentManager
	{
		#region Registry keys

		/// <summary>
		/// Root of every write and the only root product values are read from; closeEM opens
		/// written keys under Registry.LocalMachine, so the two must agree.
		/// </summary>
		private const string ROOT = "HKEY_LOCAL_MACHINE";

		// product key, written by the installer
		private const string PRODUCT_KEY = "Software\\Evritra\\System Update";
		/// <summary>
		/// Value name under PRODUCT_KEY that InstallDirectory reads.
		/// </summary>
		private const string INSTALL_DIRECTORY = "InstallationDir";

		// level roots (RegistryLevelTable)
		private const string POLICIES_KEY = "Software\\Policies\\Evritra\\System Update";
		/// <summary>
		/// Preferences sit below the product key, so writes with the PRODUCT sub key and with any
		/// other sub key both land in one tree under HKEY_LOCAL_MACHINE.
		/// </summary>
		private const string PREFERENCES_KEY = PRODUCT_KEY + "\\Preferences";

		// sub keys of the level roots
		private const string UC_GENERAL = "UCSettings\\General";
		/// <summary>
		/// Relative sub keys: Places appends them to each level root and WriteKey appends them to
		/// PREFERENCES_KEY.
		/// </summary>
		private const string UC_HELLO = "UCSettings\\HTTPSHelloSettings";
		private const string UC_PACKAGE = "UCSettings\\HTTPSPackageSettings";
		private const string UC_RUNTIME = "UCSettings\\RunTime";
		private const string US_GENERAL = "UserSettings\\General";
		private const string US_CONNECTION = "UserSettings\\Connection";
		/// <summary>
		/// Used only through SchedulerKey, which appends the logged on user's name to it.
		/// </summary>
		private const string US_SCHEDULER = "UserSettings\\Scheduler";

		// values kept in the product key itself
		private const string PRODUCT = null;

		#endregion

		#region Defaults

		/// <summary>
		/// ReadYesNo compares against YES ignoring case, and the bool setters store YES or NO.
		/// </summary>
		private const string YES = "YES";
		private const string NO = "NO";
		/// <summary>
		/// Base of several server defaults, which append a path to it; it already ends in a slash,
		/// so the appended parts start without one.
		/// </summary>
		private const string SERVER = "https://download.evritra.example/systemupdate/";
		/// <summary>
		/// Default of every Domains list; ReadArray returns this same array instance when no level
		/// holds a value.
		/// </summary>
		private static readonly string[] DOMAINS = new string[] { ".evritra.example" };

		#endregion

		#region Static

		/// <summary>
		/// Used only to log failed writes and failed flushes.
		/// </summary>
		private static RendavanLogger logger = RendavanLogger.Instance;
		/// <summary>
		/// Created on the first read of Instance.
		/// </summary>
		private static EnvironmentManager instance = null;
		/// <summary>
		/// Guards instance and registryLevelTable; InstallDirectory does not take it.
		/// </summary>
		private static readonly object sync = new object();
		/// <summary>
		/// Cached after the first read of InstallDirectory, so a later change in the registry is
		/// not seen for the rest of the process.
		/// </summary>
		private static string installDirectory = null;
		/// <summary>
		/// Built once by RegistryLevelTable and then shared by every Places call.
		/// </summary>
		private static Hashtable registryLevelTable = null;

		/// <summary>
		/// The package was chosen by the user (continue after reboot shows the GUI).
		/// </summary>
		public static bool PackageFromUser = false;

		/// <summary>
		/// Settings reads look at the 64 bit view of the registry first.
		/// </summary>
		public static bool RegSwitch = false;

		/// <summary>
		/// Name of the process that reaches the network shares.
		/// </summary>
		public static string UncServerProcess = "UNCServer";

		public static EnvironmentManager Instance
		{
			get
			{
				// The lock is taken on every access, not only the first, so two threads that both
				// reach a null instance still end up with one object.
				lock (sync)
				{
					if (instance == null)
						instance = new EnvironmentManager();
					return instance;
				}
			}
		}

		/// <summary>
		/// Installation directory written by the installer, ending with a path separator;
		/// the directory of the program when the installer has not written it.
		/// </summary>
		public static string InstallDirectory
		{
			get
			{
				if (installDirectory == null)
				{
					// Read straight from HKEY_LOCAL_MACHINE, not through Places, so no policy or
					// preference level can change the install directory.
					string dir = Telrevex.Util.RegistryUtilities.ReadSZ(Telrevex.Util.RegistryUtilities.REGUTIL_KEYS.HKLM, PRODUCT_KEY, INSTALL_DIRECTORY);
					// A missing, empty or blank value falls back to the base directory of the
					// running program.
					if (dir == null || dir.Trim().Length == 0)
						dir = AppDomain.CurrentDomain.BaseDirectory;
					// Example: C:\Prog becomes C:\Prog followed by the platform separator, while a
					// path already ending in either slash is kept, so callers can append a file
					// name directly.
					if (!dir.EndsWith("\\") && !dir.EndsWith("/"))
						dir += System.IO.Path.DirectorySeparatorChar;
					// Cached only after the trailing separator is ensured.
					installDirectory = dir;
				}
				return installDirectory;
			}
		}

		/// <summary>
		/// Level (1 to 6, Rendavan.Gur.RegistryLevel) -> root and key where that level starts.
		/// </summary>
		public static Hashtable RegistryLevelTable
		{
			get
			{
				lock (sync)
				{
					// Filled once; the keys are the int values of the RegistryLevel members, which
					// Places looks up by number from 1 to Count.
					if (registryLevelTable == null)
					{
						Hashtable table = new Hashtable();
						// Each entry is a hive name, a backslash and then the level's key; Places
						// splits at the first backslash, so the hive part must contain none.
						table[(int)Rendavan.Gur.RegistryLevel.ComputerPolicies] = "HKEY_LOCAL_MACHINE\\" + POLICIES_KEY;
						table[(int)Rendavan.Gur.RegistryLevel.UserPolicies] = "HKEY_CURRENT_USER\\" + POLICIES_KEY;
						// For HKEY_USERS the .DEFAULT part stays with the key after the split.
						table[(int)Rendavan.Gur.RegistryLevel.DefaultUserPolicies] = "HKEY_USERS\\.DEFAULT\\" + POLICIES_KEY;
						table[(int)Rendavan.Gur.RegistryLevel.ComputerPreferences] = "HKEY_LOCAL_MACHINE\\" + PREFERENCES_KEY;
						table[(int)Rendavan.Gur.RegistryLevel.UserPreferences] = "HKEY_CURRENT_USER\\" + PREFERENCES_KEY;
						table[(int)Rendavan.Gur.RegistryLevel.DefaultUserPreferences] = "HKEY_USERS\\.DEFAULT\\" + PREFERENCES_KEY;
						registryLevelTable = table;
					}
					return registryLevelTable;
				}
			}
		}

		#endregion

		#region Fields

		// keys written in this session, flushed by closeEM
		private Hashtable writtenKeys = Hashtable.Synchronized(new Hashtable());

		// local repositories given on the command line (RepositorySwitch): not saved
		private string[] switchedRepositories = null;

		#endregion

		private EnvironmentManager()
		{
		}

		#region Registry access

		/// <summary>
		/// The sub key of the scheduler values of the logged on user.
		/// </summary>
		private static string SchedulerKey
		{
			// The user name is looked up again on every access, so each scheduler read or write
			// asks for it.
			get { return US_SCHEDULER + RegistryUtil.GetLogonUserName(); }
		}

		/// <summary>
		/// Root and key of each place a setting is looked for, in reading order.
		/// </summary>
		private static ArrayList Places(string subKey)
		{
			ArrayList places = new ArrayList();
			// PRODUCT is null, so this holds only for a null sub key; product values are read from
			// the product key alone and no level is consulted.
			if (subKey == PRODUCT)
			{
				places.Add(new string[] { ROOT, PRODUCT_KEY });
				return places;
			}
			Hashtable levelTable = RegistryLevelTable;
			// Levels are visited by number from 1 up to the table's count, which sets the order in
			// which Read and ReadArray try them.
			for (int i = 1; i <= levelTable.Count; i++)
			{
				string level = (string)levelTable[i];
				int separator = level.IndexOf('\\');
				// Example: for UC_GENERAL and the HKEY_USERS entry this yields HKEY_USERS and
				// .DEFAULT, then the policies key, then \UCSettings\General.
				places.Add(new string[] { level.Substring(0, separator), level.Substring(separator + 1) + "\\" + subKey });
			}
			return places;
		}

		private string Read(string subKey, string name, string defaultValue)
		{
			// The first place that holds a non-null value wins, so an earlier level hides every
			// later one and the default is used only when no place has the value.
			foreach (string[] place in Places(subKey))
			{
				// An exception at one place counts as an absent value, and the next place is
				// tried.
				try
				{
					string value = Settings.getRegistryValueSZ(place[0], place[1], name);
					if (value != null)
						return value;
				}
				catch (Exception)
				{
					// not at this level
				}
			}
			return defaultValue;
		}

		private string[] ReadArray(string subKey, string name, string[] defaultValue)
		{
			// Same search as Read, but for multi-string values.
			foreach (string[] place in Places(subKey))
			{
				try
				{
					string[] value = Settings.getRegistryValueSZM(place[0], place[1], name);
					if (value != null)
						return value;
				}
				catch (Exception)
				{
					// not at this level
				}
			}
			// The default array itself is returned, not a copy.
			return defaultValue;
		}

		/// <summary>
		/// The key a setting is written to: the computer preferences, or the product key.
		/// </summary>
		private static string WriteKey(string subKey)
		{
			// Only the computer preferences or the product key are written, so a value held by a
			// level that Places lists earlier keeps hiding what is written here.
			return subKey == PRODUCT ? PRODUCT_KEY : PREFERENCES_KEY + "\\" + subKey;
		}

		private void Write(string subKey, string name, string value)
		{
			try
			{
				// Null is stored as an empty string, so a later read returns empty text rather
				// than the property's default.
				Settings.setRegistryValueSZ(ROOT, WriteKey(subKey), name, value == null ? "" : value);
				// Recorded only after the write succeeds, so closeEM flushes only keys that were
				// written.
				writtenKeys[WriteKey(subKey)] = true;
			}
			catch (Exception e)
			{
				// Failures are logged and swallowed: the setter returns normally and the old value
				// stays readable.
				logger.Warning("The setting " + name + " could not be written", e);
			}
		}

		private void WriteArray(string subKey, string name, string[] value)
		{
			try
			{
				// Null is stored as an empty array, so later reads return that array instead of
				// the default.
				Settings.setRegistryValueSZM(ROOT, WriteKey(subKey), name, value == null ? new string[0] : value);
				writtenKeys[WriteKey(subKey)] = true;
			}
			catch (Exception e)
			{
				logger.Warning("The setting " + name + " could not be written", e);
			}
		}

		private int ReadInt(string subKey, string name, int defaultValue)
		{
			try
			{
				// The default goes through the same trim and parse as a stored value. Example: a
				// stored " 12 " gives 12, while "abc" or a number outside the int range throws and
				// the catch returns the default.
				return int.Parse(Read(subKey, name, defaultValue.ToString()).Trim());
			}
			catch (Exception)
			{
				return defaultValue;
			}
		}

		private bool ReadYesNo(string subKey, string name, string defaultValue)
		{
			// Trimmed and case-insensitive: "yes " and "Yes" give true, and anything else,
			// including an empty stored value, gives false.
			return string.Compare(Read(subKey, name, defaultValue).Trim(), YES, true) == 0;
		}

		/// <summary>
		/// A password as the registry keeps it: encrypted for the user who saves it (Windows data protection).
		/// </summary>
		private static string Protect(string password)
		{
			// Null and empty text are returned unchanged, and Write then stores either one as an
			// empty string.
			if (password == null || password.Length == 0)
				return password;
			// The UTF-8 bytes are encrypted for the current user with no extra entropy and kept as
			// Base64 text in a string value.
			return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser));
		}

		/// <summary>
		/// A password that the registry keeps; "" when this user did not save it.
		/// </summary>
		private static string Unprotect(string stored)
		{
			// An empty stored value means no password was saved.
			if (stored.Length == 0)
				return stored;
			try
			{
				return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(stored), null, DataProtectionScope.CurrentUser));
			}
			catch (Exception)
			{
				// Text that is not Base64, or data protected by another user, both come back as an
				// empty password.
				return "";
			}
		}

		/// <summary>
		/// Saves the settings written in this session to the registry store.
		/// </summary>
		public void closeEM()
		{
			// Iterates over a copy of the keys, so writes from other threads during the flush do
			// not break the enumeration.
			foreach (string key in new ArrayList(writtenKeys.Keys))
			{
				try
				{
					// Keys are relative to HKEY_LOCAL_MACHINE and match the keys Write used.
					RegistryKey reg = Registry.LocalMachine.OpenSubKey(key, true);
					// A key removed since it was written is skipped.
					if (reg != null)
					{
						// Flush commits the key's changes to the registry store before the handle
						// is closed.
						reg.Flush();
						reg.Close();
					}
				}
				catch (Exception e)
				{
					// A key that fails is logged, and the remaining keys are still flushed.
					logger.Warning("The settings of " + key + " could not be saved", e);
				}
			}
			// Cleared even when some flushes failed, so the next call covers only keys written
			// after this one.
			writtenKeys.Clear();
		}

		#endregion

		#region Product

		/// <summary>
		/// PRODUCT values are read only from the product key under HKEY_LOCAL_MACHINE and written
		/// back there.
		/// </summary>
		public string LastLaunchedArgs { get { return Read(PRODUCT, "LastLaunchedArgs", ""); } set { Write(PRODUCT, "LastLaunchedArgs", value); } }
		public string LanguageOverride { get { return Read(PRODUCT, "LanguageOverride", ""); } set { Write(PRODUCT, "LanguageOverride", value); } }
		public string DefaultLanguage { get { return Read(PRODUCT, "DefaultLanguage", "EN"); } set { Write(PRODUCT, "DefaultLanguage", value); } }

		#endregion

		#region Update client: general

		/// <summary>
		/// These flags return the stored text as it is, and callers compare it themselves, unlike
		/// the bool properties that use ReadYesNo.
		/// </summary>
		public string Disable { get { return Read(UC_GENERAL, "Disable", NO); } set { Write(UC_GENERAL, "Disable", value); } }
		public string Skin { get { return Read(UC_GENERAL, "Skin", "EVRITRA"); } set { Write(UC_GENERAL, "Skin", value); } }
		public string Vendor { get { return Read(UC_GENERAL, "Vendor", "EVRITRA"); } set { Write(UC_GENERAL, "Vendor", value); } }
		public string ContentMode { get { return Read(UC_GENERAL, "ContentMode", "Active"); } set { Write(UC_GENERAL, "ContentMode", value); } }
		public string ClientLevel { get { return Read(UC_GENERAL, "ClientLevel", "3.0"); } set { Write(UC_GENERAL, "ClientLevel", value); } }
		public string HelloClientLevel { get { return Read(UC_GENERAL, "HelloClientLevel", "3.0"); } set { Write(UC_GENERAL, "HelloClientLevel", value); } }
		public string ContactQuest { get { return Read(UC_GENERAL, "ContactQuest", YES); } set { Write(UC_GENERAL, "ContactQuest", value); } }
		/// <summary>
		/// The default appends a path to SERVER, and so does LiveFeed below.
		/// </summary>
		public string SelectionServer { get { return Read(UC_GENERAL, "SelectionServer", SERVER + "catalog"); } set { Write(UC_GENERAL, "SelectionServer", value); } }
		/// <summary>
		/// Multi-string value; ReadArray and WriteArray decide what missing and null values become.
		/// </summary>
		public string[] Domains { get { return ReadArray(UC_GENERAL, "Domains", DOMAINS); } set { WriteArray(UC_GENERAL, "Domains", value); } }
		public string HTTPCustomHeader { get { return Read(UC_GENERAL, "HTTPCustomHeader", ""); } set { Write(UC_GENERAL, "HTTPCustomHeader", value); } }
		public string LiveFeed { get { return Read(UC_GENERAL, "LiveFeed", SERVER + "livefeed/livefeed.xml"); } set { Write(UC_GENERAL, "LiveFeed", value); } }
		public string HelpFileName { get { return Read(UC_GENERAL, "HelpFileName", "help.htm"); } set { Write(UC_GENERAL, "HelpFileName", value); } }
		public string LoggerFileName { get { return Read(UC_GENERAL, "LoggerFileName", "rendavan"); } set { Write(UC_GENERAL, "LoggerFileName", value); } }
		public string LoggerLevel { get { return Read(UC_GENERAL, "LoggerLevel", "INFO"); } set { Write(UC_GENERAL, "LoggerLevel", value); } }
		/// <summary>
		/// Numeric settings kept as strings are not parsed here, so a bad stored value reaches the
		/// caller unchanged.
		/// </summary>
		public string Valid_TimeSpan { get { return Read(UC_GENERAL, "Valid_TimeSpan", "30"); } set { Write(UC_GENERAL, "Valid_TimeSpan", value); } }
		public string LocalRepositoryBlockSize { get { return Read(UC_GENERAL, "LocalRepositoryBlockSize", "8192"); } set { Write(UC_GENERAL, "LocalRepositoryBlockSize", value); } }
		/// <summary>
		/// Read through ReadYesNo and written back as YES or NO.
		/// </summary>
		public bool RegistrationBillboard { get { return ReadYesNo(UC_GENERAL, "RegistrationBillboard", NO); } set { Write(UC_GENERAL, "RegistrationBillboard", value ? YES : NO); } }

		#endregion

		#region Update client: servers

		/// <summary>
		/// The hello and package servers use separate sub keys with the same value names, so the
		/// same name in each is a separate setting.
		/// </summary>
		public string HTTPSHelloServerName { get { return Read(UC_HELLO, "ServerName", SERVER); } set { Write(UC_HELLO, "ServerName", value); } }
		public string HTTPSHelloBlockSize { get { return Read(UC_HELLO, "BlockSize", "4096"); } set { Write(UC_HELLO, "BlockSize", value); } }
		public string HTTPSHelloRetryLimit { get { return Read(UC_HELLO, "RetryLimit", "2"); } set { Write(UC_HELLO, "RetryLimit", value); } }
		public string HTTPSHelloRetryWaitTime { get { return Read(UC_HELLO, "RetryWaitTime", "5"); } set { Write(UC_HELLO, "RetryWaitTime", value); } }
		/// <summary>
		/// Same value name as Domains, but under the hello sub key.
		/// </summary>
		public string[] HTTPSHelloDomains { get { return ReadArray(UC_HELLO, "Domains", DOMAINS); } set { WriteArray(UC_HELLO, "Domains", value); } }

		public string HTTPSPackageServerName { get { return Read(UC_PACKAGE, "ServerName", SERVER + "packages"); } set { Write(UC_PACKAGE, "ServerName", value); } }
		public string HTTPSPackageBlockSize { get { return Read(UC_PACKAGE, "BlockSize", "4096"); } set { Write(UC_PACKAGE, "BlockSize", value); } }
		public string HTTPSPackageRetryLimit { get { return Read(UC_PACKAGE, "RetryLimit", "2"); } set { Write(UC_PACKAGE, "RetryLimit", value); } }
		public string HTTPSPackageRetryWaitTime { get { return Read(UC_PACKAGE, "RetryWaitTime", "5"); } set { Write(UC_PACKAGE, "RetryWaitTime", value); } }
		/// <summary>
		/// Same value name as Domains, but under the package sub key.
		/// </summary>
		public string[] HTTPSPackageDomains { get { return ReadArray(UC_PACKAGE, "Domains", DOMAINS); } set { WriteArray(UC_PACKAGE, "Domains", value); } }

		#endregion

		#region Update client: run time

		public string InvokeStyle { get { return Read(UC_RUNTIME, "InvokeStyle", "MANUAL"); } set { Write(UC_RUNTIME, "InvokeStyle", value); } }
		public string MTM { get { return Read(UC_RUNTIME, "MTM", ""); } set { Write(UC_RUNTIME, "MTM", value); } }
		public string QOS { get { return Read(UC_RUNTIME, "QOS", ""); } set { Write(UC_RUNTIME, "QOS", value); } }
		public string QOSLang { get { return Read(UC_RUNTIME, "QOSLang", ""); } set { Write(UC_RUNTIME, "QOSLang", value); } }
		public string NLSOS { get { return Read(UC_RUNTIME, "NLSOS", ""); } set { Write(UC_RUNTIME, "NLSOS", value); } }
		public string NLSOSLang { get { return Read(UC_RUNTIME, "NLSOSLang", "EN"); } set { Write(UC_RUNTIME, "NLSOSLang", value); } }
		public string NLSOSNLang { get { return Read(UC_RUNTIME, "NLSOSNLang", ""); } set { Write(UC_RUNTIME, "NLSOSNLang", value); } }
		public string ActiveLanguage { get { return Read(UC_RUNTIME, "ActiveLanguage", "EN"); } set { Write(UC_RUNTIME, "ActiveLanguage", value); } }
		public string LastCheckForUpdatesDateTime { get { return Read(UC_RUNTIME, "LastCheckForUpdatesDateTime", ""); } set { Write(UC_RUNTIME, "LastCheckForUpdatesDateTime", value); } }
		/// <summary>
		/// Stored as text; a missing or unparsable value reads as 0 through ReadInt.
		/// </summary>
		public int NumberOfCriticalPending { get { return ReadInt(UC_RUNTIME, "NumberOfCriticalPending", 0); } set { Write(UC_RUNTIME, "NumberOfCriticalPending", value.ToString()); } }
		public int LastNumberOfUpdatesInstalled { get { return ReadInt(UC_RUNTIME, "LastNumberOfUpdatesInstalled", 0); } set { Write(UC_RUNTIME, "LastNumberOfUpdatesInstalled", value.ToString()); } }

		#endregion

		#region User settings

		public string AskBeforeClosing { get { return Read(US_GENERAL, "AskBeforeClosing", YES); } set { Write(US_GENERAL, "AskBeforeClosing", value); } }
		public string DisplayInformationScreen { get { return Read(US_GENERAL, "DisplayInformationScreen", YES); } set { Write(US_GENERAL, "DisplayInformationScreen", value); } }
		public string DisplayLicenseNotice { get { return Read(US_GENERAL, "DisplayLicenseNotice", YES); } set { Write(US_GENERAL, "DisplayLicenseNotice", value); } }
		public string DisplayLicenseNoticeSU { get { return Read(US_GENERAL, "DisplayLicenseNoticeSU", YES); } set { Write(US_GENERAL, "DisplayLicenseNoticeSU", value); } }
		public string IgnoreLocalLicense { get { return Read(US_GENERAL, "IgnoreLocalLicense", NO); } set { Write(US_GENERAL, "IgnoreLocalLicense", value); } }
		public bool IgnoreRMLicCRCSize { get { return ReadYesNo(US_GENERAL, "IgnoreRMLicCRCSize", NO); } set { Write(US_GENERAL, "IgnoreRMLicCRCSize", value ? YES : NO); } }
		/// <summary>
		/// The property name and the value name differ: the value is stored as ExtrasTab.
		/// </summary>
		public string Extras { get { return Read(US_GENERAL, "ExtrasTab", NO); } set { Write(US_GENERAL, "ExtrasTab", value); } }
		public string NotifyInterval { get { return Read(US_GENERAL, "NotifyInterval", "300"); } set { Write(US_GENERAL, "NotifyInterval", value); } }
		public string DebugEnable { get { return Read(US_GENERAL, "DebugEnable", NO); } set { Write(US_GENERAL, "DebugEnable", value); } }
		public string NetworkShareFolder { get { return Read(US_GENERAL, "NetworkShareFolder", ""); } set { Write(US_GENERAL, "NetworkShareFolder", value); } }

		/// <summary>
		/// The repositories searched; SUPPORTCENTER is the update server.
		/// </summary>
		public string[] AryStrLocalRepositories
		{
			get
			{
				// The session list is returned only while RepositorySwitch is on and a list has
				// been set; otherwise the stored list is returned, or SUPPORTCENTER alone when
				// none is stored.
				if (RepositorySwitch && switchedRepositories != null)
					return switchedRepositories;
				return ReadArray(US_GENERAL, "RepositoryLocations", new string[] { "SUPPORTCENTER" });
			}
			set
			{
				// With the switch on, nothing reaches the registry and the list lives only in this
				// instance; turning the switch off makes the getter return the stored list again.
				if (RepositorySwitch)
					switchedRepositories = value;
				else
					WriteArray(US_GENERAL, "RepositoryLocations", value);
			}
		}

		/// <summary>
		/// The repositories come from the command line for this session only.
		/// </summary>
		public bool RepositorySwitch { get; set; }

		/// <summary>
		/// Kept as plain text, unlike Password.
		/// </summary>
		public string User { get { return Read(US_CONNECTION, "User", ""); } set { Write(US_CONNECTION, "User", value); } }
		/// <summary>
		/// Goes through Protect and Unprotect, so the registry holds Base64 ciphertext that only
		/// the saving user can read back; for any other user the getter returns an empty string.
		/// </summary>
		public string Password { get { return Unprotect(Read(US_CONNECTION, "Password", "")); } set { Write(US_CONNECTION, "Password", Protect(value)); } }
		public string CSMaxAttempts { get { return Read(US_CONNECTION, "CSMaxAttempts", "3"); } set { Write(US_CONNECTION, "CSMaxAttempts", value); } }

		#endregion

		#region Scheduler (values of the logged on user)

		/// <summary>
		/// Every scheduler value goes through SchedulerKey, so each logged on user reads and writes
		/// a separate key.
		/// </summary>
		public string SchedulerAbility { get { return Read(SchedulerKey, "SchedulerAbility", YES); } set { Write(SchedulerKey, "SchedulerAbility", value); } }
		public string SchedulerLock { get { return Read(SchedulerKey, "SchedulerLock", "SHOW"); } set { Write(SchedulerKey, "SchedulerLock", value); } }
		public string SchedulerSearchMode { get { return Read(SchedulerKey, "SearchMode", "RECOMMENDED"); } set { Write(SchedulerKey, "SearchMode", value); } }
		public string SchedulerNotifyOptions { get { return Read(SchedulerKey, "NotifyOptions", "NOTIFY"); } set { Write(SchedulerKey, "NotifyOptions", value); } }
		/// <summary>
		/// Stored under the value name Frequency.
		/// </summary>
		public string SchedulerFrecuency { get { return Read(SchedulerKey, "Frequency", "MONTHLY"); } set { Write(SchedulerKey, "Frequency", value); } }
		public string SchedulerRunOn { get { return Read(SchedulerKey, "RunOn", "1"); } set { Write(SchedulerKey, "RunOn", value); } }
		public string SchedulerRunAt { get { return Read(SchedulerKey, "RunAt", "12:00:00"); } set { Write(SchedulerKey, "RunAt", value); } }

		#endregion
	}
}
