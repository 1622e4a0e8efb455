using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Telrevex.Nls;
using Rendavan.Util.Log;
using Telrevex.Util;
using Telrevex.Util.Log;
using Rendavan.Environment;
using Rendavan;

namespace Rendavan.Nls
{
    /// <summary>
    /// Singleton class. This class provides a global point of 
    /// access to nls strings (language resources)
    /// used throughout the user interface. This class is member of Rendavan.Nls namespace.
    /// </summary>
    public class NlsResources
    {
        private const string ENGLISH_CODE = "EN";
        private LanguageLoader langLoader;
        private StringRepository noTranslatedStrings;
        private StringRepository translatedStrings;
        private EnvironmentManager env = EnvironmentManager.Instance;
        private RendavanLogger rendavanLogger = RendavanLogger.Instance;
        private static NlsResources instance = null;
        private string activeLanguage = null;
        private string lps = "";

        private static readonly string translatedFolder    = "translated";
        private static readonly string noTranslatedFolder  = "noTranslated";
        private static readonly string tsFile              = @"strings\TranslatedResources.rpo";
        private static readonly string ntsFile             = @"strings\NoTranslatedResources.rpo";
        private static readonly string licenseFile         = @"strings\LicenseNotice.txt";
        private static readonly string welcomeFile         = @"strings\welcome.rtf";
        private static readonly string welcomeNSFile       = @"strings\welcomens.rtf";
        private static readonly string resourcesDir        = EnvironmentManager.InstallDirectory + @"\resources";
        private static readonly string mpFile              = EnvironmentManager.InstallDirectory + @"\session\system\SSClientCommon\MappingInterface.xml";

        /// <summary>
        /// The private constructor is used to prevent clients 
        /// from creating instances of this class externally.
        /// </summary>
        private NlsResources()
        {
            rendavanLogger.Logger.Log( Level.INFO, "Starting the instance of NLS@Runtime" );
            try
            {
                // A non-empty LanguageOverride is passed to the loader together with the default
                // language. Otherwise only the default language is given.
                if (env.LanguageOverride.Length != 0)
                    langLoader = new LanguageLoader(resourcesDir + "\\" + translatedFolder, mpFile, env.DefaultLanguage, env.LanguageOverride);
                else
                    langLoader = new LanguageLoader(resourcesDir + "\\" + translatedFolder, mpFile, env.DefaultLanguage.ToString());
                activeLanguage = langLoader.ActiveLanguage;
                // Mirrored into EnvironmentManager, which Main reads back.
                env.ActiveLanguage = langLoader.ActiveLanguage;
                
                this.lps = langLoader.LanguageForReadmeAndLicense;
                // Must run after activeLanguage is set, because the translated strings path is
                // built from it.
                loadResources();
            }
            catch (Exception e)
            {
                rendavanLogger.Logger.Log(Level.SEVERE, "Error loading NLS at runtime", e);
                // These two loader exception types propagate unchanged. Any other failure is
                // wrapped in LanguageNotFoundException with the original as inner. Either way no
                // instance is stored.
                if (e is LanguageNotFoundException || e is ResourceNotLoadedException) throw e;
                throw new LanguageNotFoundException( "An error occured loading NLS", e);
            }
            rendavanLogger.Logger.Log(Level.INFO,
                "\nThe active language is: "
                + langLoader.ActiveLanguage
                + "\nThe default language is: "
                + langLoader.DefaultLanguage
                + "\nThe OS language is: "
                + langLoader.OSLanguage
                + "\nThe language loaded type is: "
                + langLoader.LanguageLoadedType
                );
        }

        /// <summary>
        /// This method is the only way to grab an instance of NLS 
        /// resources from the system.
        /// 
        /// It implements lazy instantiation of the singleton pattern. 
        /// </summary>
        public static NlsResources Instance
        {
            get 
            {
                // Created on first access. If the constructor throws, instance stays null and the
                // next access tries again.
                if ( instance == null )
					instance = new NlsResources();
                return instance;
            }
        }

        private void loadResources()
        {
            // The non-translated repository must be loaded first, because the translated
            // repository is given it through NoTranslatedStrings.
            this.noTranslatedStrings = new StringRepository(resourcesDir + "\\" + noTranslatedFolder + "\\" + ntsFile);
            this.translatedStrings = new StringRepository(resourcesDir + "\\" + translatedFolder + "\\" + activeLanguage + "\\" + tsFile, NoTranslatedStrings);
        }

        /// <summary>
        /// Gets the String object that contains all the resources that require translation.
        /// Those resources are stored into the nls file that corresponds to the active language.
        /// </summary>
        public StringRepository TranslatedStrings
        {
            get { return translatedStrings; }
        }

        /// <summary>
        /// Gets the String object that contains all the resources that do not require translation.
        /// Those resources are stored into the nls file that does not require translation.
        /// </summary>
        public StringRepository NoTranslatedStrings
        {
            get { return noTranslatedStrings; }
        }

        /// <summary>
        /// Gets the String for the Header License page. 
        /// </summary>
        public string License
        {
            // The file is read and parsed again on every access. The value is null if reading
            // fails.
            get { return loadLicense(resourcesDir + "\\" + translatedFolder + "\\" + activeLanguage + "\\" + licenseFile); }
        }
        
        /// <summary>
        /// Gets the path of the welcome page file. 
        /// </summary>
        public string WelcomeText
        {
            get {
                // Returns a path only. Whether the file exists is not checked.
                return resourcesDir + "\\" + translatedFolder + "\\" + activeLanguage + "\\" + welcomeFile;
            }
        }

        public string WelcomeTextNoScheduler
        {
            get
            {
                return resourcesDir + "\\" + translatedFolder + "\\" + activeLanguage + "\\" + welcomeNSFile;
            }
        }

        /// <summary>
        /// Gets the path of the help htm file. 
        /// </summary>
        public string Help
        {
            get {
                string strHelpFile = resourcesDir + "\\" + translatedFolder + "\\" + activeLanguage + "\\help\\" + env.HelpFileName;
                // Falls back to the EN help folder when the active language has no help file. The
                // fallback path itself is not checked.
                if (File.Exists(strHelpFile))
                {
                    return strHelpFile;
                }
                else
                    return resourcesDir + "\\" + translatedFolder + "\\" + "EN" + "\\help\\" + env.HelpFileName;
            }
        }
        public string ActiveLanguage
        {
            get { return activeLanguage; }
        }

        private string loadLicense(string file)
        {
            StringBuilder fileContent = null;
            string licenseContent = null;
            try
            {
                fileContent = new StringBuilder();
                // Encoding.Default is the system ANSI code page, so the file must be saved in that
                // encoding.
                StreamReader sr = new StreamReader(file, System.Text.Encoding.Default);
                string tmpS = "";
                int nCommentPos;
                while ((tmpS = sr.ReadLine()) != null)
                {
                    nCommentPos = tmpS.IndexOf("#");
                    // A blank line becomes a paragraph break. Other lines are appended with no
                    // separator, so wrapped text joins up. The blank test runs before '#'
                    // stripping, so a comment-only line adds nothing.
                    if (tmpS.Equals(""))
                        tmpS = System.Environment.NewLine + System.Environment.NewLine;
                    if (nCommentPos >= 0)
                        tmpS = tmpS.Substring(0, nCommentPos);
                    fileContent.Append(tmpS);
                }
                sr.Close();
                string key = null;
                string sign = null;
                // {\S*} matches brace-enclosed text without whitespace. Only the last match is
                // substituted: every occurrence of it is replaced by NoTranslatedStrings[key].
                MatchCollection mc = Regex.Matches(fileContent.ToString(), @"{\S*}");
                foreach (Match m in mc)
                {
                    sign = m.Value;
                    if (sign.Length - 2 > 0)
                        key = sign.Substring(1, sign.Length - 2);
                }
                if (sign != null && key != null)
                    licenseContent = fileContent.ToString().Replace(sign, NoTranslatedStrings[key]);
                else
                    licenseContent = fileContent.ToString();
            }
            catch (Exception e)
            {
                // Errors are logged, not thrown, and the caller receives null.
                rendavanLogger.Severe("Error loading license file", e);
            }
            return licenseContent;
        }

        /// <summary>
        /// Gets the type of OS language
        /// </summary>
        public string OsLanguage
        {
            get { return langLoader.OSLanguage; }
        }

        public string LanguageForReadmeAndLicense
        {
            get { return lps; }
        }
        #region test
        /// <summary>
        /// Program main entry
        /// </summary>
        public static void Main()
        {
            NlsResources nls = NlsResources.Instance;
            System.Console.WriteLine(nls.env.ActiveLanguage);
            System.Windows.Forms.MessageBox.Show(nls.License);
        }
        #endregion
    }
}
