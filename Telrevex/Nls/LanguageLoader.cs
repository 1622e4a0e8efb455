using System;
using System.Globalization;
using System.IO;
using System.Xml.XPath;

using Telrevex.Util.Log;

namespace Telrevex.Nls
{
	/// <summary>
	/// <p>This class is used for detecting the language to use by the Microsoft
	/// Windows OS and use it to dislpay the correct pack languaeg in theNLS
	/// application.</p>
	/// <p>The loading order consist in:
	/// 1. Read the Language value from the Language.xml file (Defaults should
	///    be read as "EN").
	///    Note that in the TVTIA version, this value would be updated by the
	///    quest client, if Check for Updates was enabled (checkbox was marked)
	///    and Update was never checked. See Check for Updates functions below.
	///    The Language value is cached (kept in memory) by the quest client
	///    during its loading.
	///    On this first iteration, the QuestClient class will not be used,
	///    the TVTIAAPI class will. It does not even matter what the language
	///    value is, it will only be used if it is valid (exists in a folder).
	///    If not the system continues with the following step #2.
	/// 2. Use the lcoal Windows OS language (use the Windows commands and not
	///    replicate it to another language, etc.). Just check its value
	///    against the LPS translated values, and get the NLS value of the same
	///    row (see the MappingInterface.xml file in the IA API folder) and use it.
	///    Use the CultureInfo class.
	///    Check that the calculated value has a valid Pack.
	///    If not the system continues with the following step #3.
	/// 3. If the selected folder at #1 had an invalid language, then get the
	///    global selected language folder.
	/// 4. If the selected folder at #3 does not exists, then use the value in the
	///    english language folder.
	/// </p>
	/// </summary>
	public class LanguageLoader
	{
		/// <summary>
		/// A language is available only when
		/// "&lt;nlsLanguagesDir&gt;\&lt;lang&gt;\strings\TranslatedResources.rpo" exists. An
		/// existing but empty folder does not count.
		/// </summary>
		private const string RpoFilePath = "strings\\TranslatedResources.rpo";
		private const string EN = "EN";
		
		private string ovrLang;
		private string osLang;
		private string defLang;
		private string activeLanguage; // the language that is being used (which has a pack directory to be loaded from)

		/// <summary>
		/// Loading runs in the constructor, before Logger can be set, so warnings raised while
		/// choosing a language always go to this NullLogger.
		/// </summary>
		private ILogger logger = new NullLogger();
        
		private Mapping.MappingParser parser = null;
		private string nlsLanguagesDir = null;
		private string mappingInterfacePath = null;
		private LanguageType langLoadedType = LanguageType.Error;
		private string lps = "";

		public LanguageLoader(string nlsLanguagesDir, string mappingInterfacePath, string defLang)
		{
			Load(nlsLanguagesDir, mappingInterfacePath, defLang, "");
		}

		public LanguageLoader(string nlsLanguagesDir, string mappingInterfacePath, string defLang, string ovrLang)
		{
			Load(nlsLanguagesDir, mappingInterfacePath, defLang, ovrLang);
		}
		
		/// <summary>
		/// All four arguments must be non-null, and null throws. An empty ovrLang means no
		/// override.
		/// </summary>
		private void Load(string nlsLanguagesDir, string mappingInterfacePath, string defLang, string ovrLang)
		{
			// validate the parameters
			if(nlsLanguagesDir == null)
			{
				throw new System.NullReferenceException("The resources directory path can not be null");
			}
			if(mappingInterfacePath == null)
			{
				throw new System.NullReferenceException("The mapping interface path can not be null");
			}
			if(defLang == null)
			{		
				throw new System.NullReferenceException("The default language is null");
			}
			if(ovrLang == null)
			{
				throw new System.NullReferenceException("Language override can not be null");
			}
			// initialize the globals
			this.nlsLanguagesDir = nlsLanguagesDir;
			this.mappingInterfacePath = mappingInterfacePath;			
			if(ovrLang != "")
			{
				// set language override if, is not null or empty string
				this.ovrLang = ovrLang;
			}
			this.defLang = defLang;
            
			// The parser must exist before loadActiveLanguage, because every conversion looks up
			// parser.Languages.
			parser = new Mapping.MappingParser(mappingInterfacePath);
            
			// Throws LanguageNotFoundException when no pack is available, so construction fails.
			loadActiveLanguage();
		}
		
		#region Java_Loading_Order_Properties
		public string LanguageOverride
		{
			get{return ovrLang;}
		}
		
		public string DefaultLanguage
		{
			// The value is converted through the mapping here, while step 3 checks the folder for
			// defLang as given.
			get{return toNLsLanguage(defLang);}
		}

		public string ActiveLanguage
		{
			get{return activeLanguage;}
		}

		public string OSLanguage
		{
			get
			{
				// The OS language is computed once and cached. The three-letter Windows name, such
				// as "ENU", is mapped to its NLS value, and unmapped names pass through
				// uppercased.
				if(osLang == null)
				{					
					//OS language TLA system using Locale and convert it to NLS system					
					osLang = toNLsLanguage(CultureInfo.InstalledUICulture.ThreeLetterWindowsLanguageName);
				}
				
				return osLang;
			}
		}

		public LanguageType LanguageLoadedType
		{
			get{return langLoadedType;}
		}
		public string LanguageForReadmeAndLicense
		{
			get{return lps;}
		}
		#endregion

		#region java_logger
		public ILogger Logger
		{
			get
			{
				return logger;
			}
			set
			{
				if(value == null)
				{
					throw new System.NullReferenceException("The logger can not be null");
				}
				logger = value;
			}
		}
		#endregion

		/// <summary>
		/// Loading order, it is ofiicial documented in the function definition .
		/// </summary>
		private void loadActiveLanguage()
		{
			bool resolved = false;
			
			// 1. Use language override selected
			try
			{
				// The order is override, OS, default, then English, and the first language with a
				// pack wins. An exception in one step is logged and the next step is tried.
				if(ovrLang != null && ovrLang.Length > 0 && canLoadOvrLanguage())
				{
					activeLanguage = ovrLang;
					lps = toLpsLanguage(ovrLang);
					langLoadedType = LanguageType.Override;
					resolved = true;
				}
			}
			catch(Exception e)
			{
				resolved = false;
				logger.Log(Level.Warning, "LanguageOverride could not be loaded", e);
			}
			// 2. Use OSlanguage
			try
			{
				if(! resolved && OSLanguage.Length > 0 && canLoadOsLanguage())
				{
					activeLanguage = osLang;
					// LPS comes from the raw three-letter OS name, not from the converted osLang.
					lps = toLpsLanguage(CultureInfo.InstalledUICulture.ThreeLetterWindowsLanguageName);
					langLoadedType = LanguageType.OS;
					resolved = true;
				}
			}
			catch (Exception e)
			{
				resolved = false;
				logger.Log(Level.Warning, "OSLanguage could not be loaded", e);
			}
			// 3. Use Defaut language
			try
			{
				if(! resolved && defLang.Length > 0 && canLoadDefaultLanguage())
				{
					activeLanguage = defLang;
					lps = toLpsLanguage(defLang);
					langLoadedType = LanguageType.Default;
					resolved = true;
				}
			}
			catch(Exception e)
			{
				resolved= false;
				logger.Log(Level.Warning, "DefaultLanguage could not be loaded", e);
			}
			// 4. Use English
			try
			{
				if(! resolved && canLoadEnglish())
				{
					activeLanguage = EN;
					lps = toLpsLanguage(EN);
					langLoadedType = LanguageType.English;
					resolved = true;
				}
			}
			catch(Exception e)
			{
				resolved = false;
				logger.Log(Level.Warning, "English could not be loaded", e);
			}
			// Reaching this point unresolved leaves activeLanguage null, which makes the check
			// below throw.
			if( ! resolved)
			{
				activeLanguage = null;	
				langLoadedType = LanguageType.Error;
			}

			if(activeLanguage == null)
			{
				throw new LanguageNotFoundException("No language pack can be found");
			}
            
		}
		
		#region Java_Loading_Order_Functions
		private bool canLoadOvrLanguage()
		{
			return existsNlsLanguageDir(ovrLang);
		}
	
		private bool canLoadOsLanguage()
		{			
			if(OSLanguage != null)
			{
				return existsNlsLanguageDir(OSLanguage);
			}
			return false;
		}
		private bool canLoadDefaultLanguage()
		{
			return existsNlsLanguageDir(defLang);
		}

		private bool canLoadEnglish()
		{
			return existsNlsLanguageDir(EN);
		}
		#endregion
		
		#region Convertion_Stuff		
		private string toNLsLanguage(string notNlsLang)
		{
			string lang = null;

			if(notNlsLang != null)
			{
				// The name is uppercased before lookup. Any lookup failure falls back to the
				// uppercased input, so "enu" yields either its mapped NLS value or "ENU".
				notNlsLang = notNlsLang.ToUpper();

				try
				{					
					lang = parser.Languages[notNlsLang].NLS;					
				}
				catch(Exception)
				{
					lang = notNlsLang;					
				}
				
			}

			return lang;
		}
		#endregion

		private string toLpsLanguage(string notNlsLang)
		{
			// A null argument throws here. The callers' try blocks turn that into "not loaded".
			string lang = notNlsLang.ToUpper();
			try
			{
				return parser.Languages[lang].LPS;
			}
			catch(Exception)
			{
				return lang;
			}
		}

		private bool existsNlsLanguageDir(string nlsLang)
		{
			bool ret = false;

			string langDir = nlsLanguagesDir + "\\"+ nlsLang;
			try
			{
				if(Directory.Exists(langDir))
				{
					ret = File.Exists(langDir + "\\" + RpoFilePath);
				}
			}
			catch(Exception)
			{
				// I/O errors count as the language not being available.
				ret = false;
			}
			return ret;
		}

		/// <summary>
		/// Recurses into subfolders, so a tree holding only empty folders counts as empty.
		/// </summary>
		private bool isDirectoryEmpty(string dirName)
		{
			DirectoryInfo di = new DirectoryInfo(dirName);

			FileInfo [] files = di.GetFiles();
			DirectoryInfo [] directories = di.GetDirectories();

			if(files != null && files.Length > 0)
			{
				return false;
			}
		
			if(directories != null && directories.Length > 0)
			{
				foreach(DirectoryInfo directory in directories)
				{
					if( ! isDirectoryEmpty(dirName +"\\"+directory.Name))
					{
						return false;
					}
				}
				
			}
		
			return true;
		}
	}
}
