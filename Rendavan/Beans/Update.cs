/*
 * Wraps one update package descriptor (a PackageElement) with its local and server locations,
 * status and repository type, and turns that descriptor into the command sets and download lists
 * other code acts on. An Update is built either by parsing a descriptor file through
 * PackageProcessor or by restoring it through ISerializable: GetObjectData writes named values and
 * DeSerialize reads them back by field name using reflection. Language-dependent elements such as
 * the title, command lines, INF lines, readmes and licenses prefer the current NLS language and
 * fall back to the descriptor's default. The URL and summary follow the same pattern using the OS
 * language. File lists join localPath and serverURL with each entry's name after dropping names
 * that would leave the package folder. InstalledVersion probes files, PnP IDs or registry values
 * to read what is already on the machine.
 */
using System;
using System.IO;
using System.Collections;
using System.Reflection;
using System.Text;
using System.Runtime.Serialization;
using Telrevex.FileDownloader;
using Telrevex.Util;
using Telrevex.XmlPackageProcessor;
using Rendavan.Nls;
using Rendavan.Util;
using Rendavan.Environment;
using Rendavan.Gur;

namespace Rendavan.Beans {
    /// <summary>
    /// Data type: table
    /// A data type that contains information about the update packages.
    /// </summary>
    [Serializable]
    public class Update: ISerializable {

        /// <summary>
        /// Schema file names appended to EnvironmentManager.InstallDirectory by the path
        /// constructor, picked from the descriptor version.
        /// </summary>
        private const string SCHEMA229 = "PCDSchema2_29.xsd";
        private const string SCHEMA230 = "PCDSchema2_30.xsd";
        private const string SCHEMA230X = "PCDSchema2_30X.xsd";

        /// <summary>
        /// PackageProcessor object that represents the update package
        /// </summary>
        [NonSerialized]
        private Telrevex.XmlPackageProcessor.PackageProcessor packageProcessor = null;

        /// <summary>
        /// Not written by GetObjectData, so after deserialization it is null until
        /// LoadUpdateDetector or LoadUpdateCoreqs creates one.
        /// </summary>
        [NonSerialized]
        private UpdateDetector detector = null;

        private UpdateStatus status;

        /// <summary>
        /// The parsed descriptor. Id, Title, the command getters and the file-list methods
        /// dereference it without a null check, so they throw until the path constructor, the
        /// Package setter or deserialization supplies it.
        /// </summary>
        private Telrevex.XmlPackageProcessor.PackageElement packageElement = null;

        private long deferredDate = 0l;

        private string fileName = null;

        private long xMLFileSize = 0l;

        private string serverURL = null;

        private string localPath = null;

        /// <summary>
        /// Static, so one value is shared by every Update instance; setting Language through any
        /// instance changes it for all of them.
        /// </summary>
        private static string language = null;

        /// <summary>
        /// Cache for Title. It is serialized, so a restored Update can return an earlier pick when
        /// no description matches the current languages.
        /// </summary>
        private string title = null;

        /// <summary>
        /// Last value found by InstalledVersion. When no probe succeeds the getter returns this
        /// field unchanged, so it can come from an earlier call or from serialization.
        /// </summary>
        private string installedVersion = null;

        private long installDate = 0l;

        /// <summary>
        /// Defaults to true. When it is false, LicenseAvailable reports no license whatever the
        /// descriptor lists.
        /// </summary>
        private bool displayLicense = true;

        /// <summary>
        /// xmlSHA256 check sum
        /// </summary>
        private string xMLSHA256 = null;

        /// <summary>
        /// Only PRELOAD changes behaviour here: it suppresses extract commands and empties the
        /// installer and external file lists in GetFiles.
        /// </summary>
        private RepositoryTypes repositoryType = RepositoryTypes.UNKNOWN;

        /// <summary>
        /// Not serialized; a restored Update keeps the initializer value false because DeSerialize
        /// finds no entry for it.
        /// </summary>
        [NonSerialized]
        private bool isSpecified = false;

        /// <summary>
        /// Empty rather than null by default; copied onto every FileToDownloadBean that GetFiles
        /// builds.
        /// </summary>
        private string repositoryLocation = string.Empty;

        public Update()
        {
            // Starts as a CANDIDATE with no package, so Package must be set before Id, Title or
            // the file lists are read.
            Status = UpdateStatus.CANDIDATE;
        }

        /// <param name="type"></param>
        public Update(RepositoryTypes type)
        {
            Status = UpdateStatus.CANDIDATE;
            RepositoryType = type;
        }

        /// <summary>
        /// Builds an Update object from the Update package
        /// </summary>
        /// <param name="path">Path of the Update package</param>
        public Update(String path)
        {
            // The descriptor must be parsed first, because PCDDescriptorVersion and Package below
            // both come from this load.
            packageProcessor = new PackageProcessor();
            packageProcessor.File = path;
            packageProcessor.LoadFromFile();
            Status = UpdateStatus.CANDIDATE;

            string schemaFileName;

            // ToUpper lets a lowercase 230x match. Versions 200 and 229 share the 2.29 schema. Any
            // unlisted version leaves the name empty, so Schema becomes the bare install
            // directory.
            switch (packageProcessor.Package.PCDDescriptorVersion.ToUpper())
            {
                case "200":
                    schemaFileName = SCHEMA229;
                    break;
                case "229":
                    schemaFileName = SCHEMA229;
                    break;
                case "230":
                    schemaFileName = SCHEMA230;
                    break;
                case "230X":
                    schemaFileName = SCHEMA230X;
                    break;
                default:
                    schemaFileName = "";
                    break;
            }

            packageProcessor.Schema = EnvironmentManager.InstallDirectory + schemaFileName;
            Package = packageProcessor.Package;
            // Splits at the last backslash or slash and keeps the separator. For C:\pkg\a.xml the
            // last separator is at index 6, so LocalPath becomes C:\pkg\ (its first 7 characters).
            LocalPath = path.Substring(0, path.LastIndexOfAny(@"\/".ToCharArray()) + 1);
            // Takes what follows the separator: for the 12-character C:\pkg\a.xml the length is 12
            // - 6 - 1 = 5, giving a.xml. With no separator at all, Substring(0, -1) throws, so the
            // path must contain one.
            FileName = path.Substring(path.LastIndexOfAny(@"\/".ToCharArray()) + 1,
            path.Length - path.Substring(0, path.LastIndexOfAny(@"\/".ToCharArray())).Length - 1);
        }

        /// <summary>
        /// Builds an Update object from the serialized one
        /// </summary>
        /// <param name="info">Object used to deserialize</param>
        /// <param name="context">Holds the location of the object</param>
        public Update(SerializationInfo info, StreamingContext context)
        {
            // This constructor does not chain to another, so field initializers still run first. A
            // value absent from the stream therefore keeps its declared default: displayLicense
            // stays true and repositoryType stays UNKNOWN.
            DeSerialize(info, context, this);
        }

        /// <summary>
        /// Uses reflection to restore the serialized fields of the object
        /// </summary>
        /// <param name="info">How to extract the object from the serializer</param>
        /// <param name="context">Source of the serialized bits</param>
        /// <param name="obj">Object to deserialize</param>
        public void DeSerialize(SerializationInfo info, StreamingContext context, object obj)
        {
            // Loop through all fields of this class using Reflection.
            foreach (FieldInfo fi in obj.GetType().GetFields(
                BindingFlags.Public | BindingFlags.NonPublic |    // Get public and non-public
                BindingFlags.Instance))                          // Get instance fields
            {
                // Each field is looked up under its own name, so keys written in GetObjectData
                // must equal field names exactly. A rename on one side only loses that value
                // silently, because the failed lookup is swallowed below.
                try
                {
                    //  Set the value of the field using the 'key/value' pair obtained
                    //from the info SerializationInfo structure.
                    String name = fi.Name;
                    // GetValue converts the stored value to the field's declared type, so a key
                    // whose stored type cannot be converted also ends in the catch and leaves the
                    // field at its prior value.
                    Object value = info.GetValue(name, fi.FieldType);
                    fi.SetValue(obj, value);
                }
                catch (Exception)
                {
                    // A field that was serialized in a previous version of this class
                    // may have been deleted in a later version - so we catch the exception
                    // thrown on missing values. We 'skip' the (now) deleted fields.
                    // Also, a field of a class at a previous time may now not be
                    // serializable attribute, so skip it as well.
                }
            }
        }

        /// <summary>
        /// Serializes only the needed fields of the update
        /// </summary>
        /// <param name="info">Object used to fill the serializer</param>
        /// <param name="context">The destination of the serialization</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context) {
        
            // Each key here is the field name DeSerialize searches for. packageProcessor, detector
            // and isSpecified are deliberately absent, matching their NonSerialized marks.
            info.AddValue("status", status);
            info.AddValue("packageElement", packageElement);
            info.AddValue("deferredDate", deferredDate);
            info.AddValue("fileName", fileName);
            info.AddValue("serverURL", serverURL);
            info.AddValue("localPath", localPath);
            info.AddValue("language", language);
            info.AddValue("title", title);
            info.AddValue("installedVersion", installedVersion);
            info.AddValue("SCHEMA229", SCHEMA229);
            info.AddValue("SCHEMA230", SCHEMA230);
            info.AddValue("SCHEMA230X", SCHEMA230X);
            info.AddValue("installDate", installDate);
            info.AddValue("xMLFileSize", xMLFileSize);
            info.AddValue("repositoryType", repositoryType);
            info.AddValue("repositoryLocation", repositoryLocation);
            info.AddValue("xMLSHA256", xMLSHA256);
            info.AddValue("displayLicense", displayLicense);
        }

        public bool IsSpecified
        {
            get { return isSpecified; }  //Returns if this update is one of the specified one
            set { isSpecified = value; }	 //Sets if this update is one of the specified one
        }

        /// <summary>
        /// Gets the id
        /// </summary>
        public string Id
        {
            get
            {
                // Throws NullReferenceException when no package has been loaded.
                return packageElement.Id;
            }
        }

        /// <summary>
        /// Gets or sets the update detector
        /// </summary>
        public UpdateDetector Detector
        {
            get
            {
                return detector;
            }
            set
            {
                detector = value;
            }
        }

        /// <summary>
        /// Gets or sets the status of the update
        /// </summary>
        public UpdateStatus Status
        {
            get
            {
                return status;
            }
            set
            {
                status = value;
            }
        }

        /// <summary>
        /// Gets or sets PackageElement
        /// </summary>
        public PackageElement Package
        {
            get
            {
                return packageElement;
            }
            set
            {
                packageElement = value;
            }
        }

        public string RepositoryLocation
        {
            get
            {
                return repositoryLocation;
            }
            set
            {
                repositoryLocation = value;
            }
        }

        public long DeferredDate
        {
            get
            {
                return deferredDate;
            }
            set
            {
                deferredDate = value;
            }
        }

        /// <summary>
        /// Gets or sets the xml descriptor name
        /// </summary>
        public string FileName
        {
            get
            {
                return fileName;
            }
            set
            {
                fileName = value;
            }
        }

        /// <summary>
        /// Gets or sets the update URL in the repository
        /// </summary>
        public string ServerURL
        {
            get
            {
                return serverURL;
            }
            set
            {
                serverURL = value;
            }
        }

        /// <summary>
        /// Get or sets the local path of the downloaded update or from which is bein installed
        /// </summary>
        public string LocalPath
        {
            get
            {
                return localPath;
            }
            set
            {
                localPath = value;
            }
        }

        /// <summary>
        /// Gets or sets the language that should be used to handle the update. (it should correspond to the ID tag in the package descriptor)
        /// </summary>
        public static string Language
        {
            get
            {
                return language;
            }
            set
            {
                language = value;
            }
        }

        /// <summary>
        /// Gets the installed version of the package.    If it can not be computed, returns null.
        /// </summary>
        public string InstalledVersion
        {
            get
            {
                try
                {
                    // Walks the descriptor's probe entries in order and stops at the first entry
                    // whose Version ends up non-empty. Each successful probe is written back into
                    // that descriptor entry, so reading this property modifies the shared
                    // PackageElement.
                    DetectVersionElement versionElem = Package.DetectVersion;
                    bool IS_32BIT = false;
                    // These are passed as the view argument: each probe is tried with IS_32BIT
                    // first, and with IS_64BIT only when the first attempt fails.
                    bool IS_64BIT = true;

                    switch (Package.DetectVersion.Type)
                    {
                        case DetectVersionType.file:
                            if (Wow64.Is64bitOS)
                            {
                                for (int i = 0; i < versionElem.DetectFileVersion.Length; i++)
                                {
                                    StringBuilder ver = new StringBuilder();
                                    // Substitute expands %...% folder tokens in the descriptor
                                    // path before it is probed.
                                    String filepath = Substitute(versionElem.DetectFileVersion[i].FilePath);

                                    if (VersionUtilities.GetVersionByFile64(IS_32BIT, filepath, ver))
                                    {
                                        versionElem.DetectFileVersion[i].Version = ver.ToString();
                                    }
                                    else if (VersionUtilities.GetVersionByFile64(IS_64BIT, filepath, ver))
                                    {
                                        versionElem.DetectFileVersion[i].Version = ver.ToString();
                                    }

                                    // A failed probe does not clear Version, so a value already
                                    // present in the descriptor, or left by an earlier call, also
                                    // counts as a hit here.
                                    if (versionElem.DetectFileVersion[i].Version != null && versionElem.DetectFileVersion[i].Version.Length > 0)
                                    {
                                        installedVersion = Package.DetectVersion.DetectFileVersion[i].Version;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                for (int i = 0; i < versionElem.DetectFileVersion.Length; i++)
                                {
                                    StringBuilder ver = new StringBuilder();
                                    String filepath = Substitute(versionElem.DetectFileVersion[i].FilePath);

                                    // On a 32-bit OS there is only one probe per file, with no
                                    // second view to fall back on.
                                    if (VersionUtilities.GetVersionByFile32(filepath, ver))
                                    {
                                        versionElem.DetectFileVersion[i].Version = ver.ToString();
                                    }

                                    if (versionElem.DetectFileVersion[i].Version != null && versionElem.DetectFileVersion[i].Version.Length > 0)
                                    {
                                        installedVersion = Package.DetectVersion.DetectFileVersion[i].Version;
                                        break;
                                    }
                                }
                            }
                            break;

                        case DetectVersionType.pnpid:
                            // PnP entries get one probe each, with no 32/64-bit variant; the first
                            // non-empty Version wins.
                            for (int i = 0; i < versionElem.DetectInfVersion.Length; i++)
                            {
                                StringBuilder ver = new StringBuilder();
                                String PnPID = versionElem.DetectInfVersion[i].PnPID;

                                if (VersionUtilities.GetVersionByPnPID(PnPID, ver))
                                {
                                    versionElem.DetectInfVersion[i].Version = ver.ToString();
                                }

                                if (versionElem.DetectInfVersion[i].Version != null && versionElem.DetectInfVersion[i].Version.Length > 0)
                                {
                                    installedVersion = versionElem.DetectInfVersion[i].Version;
                                    break;
                                }
                            }
                            break;

                        case DetectVersionType.registry:
                            for (int i = 0; i < versionElem.DetectRegistryVersion.Length; i++)
                            {
                                StringBuilder ver = new StringBuilder();
                                String key = versionElem.DetectRegistryVersion[i].Key;
                                String valueName = versionElem.DetectRegistryVersion[i].ValueName;

                                // Registry entries follow the same two-step order as files: the
                                // IS_32BIT view first, then IS_64BIT.
                                if (VersionUtilities.GetVersionByReg(key, valueName, IS_32BIT, ver))
                                {
                                    versionElem.DetectRegistryVersion[i].Version = ver.ToString();
                                }
                                else if (VersionUtilities.GetVersionByReg(key, valueName, IS_64BIT, ver))
                                {
                                    versionElem.DetectRegistryVersion[i].Version = ver.ToString();
                                }

                                if (versionElem.DetectRegistryVersion[i].Version != null && versionElem.DetectRegistryVersion[i].Version.Length > 0)
                                {
                                    installedVersion = versionElem.DetectRegistryVersion[i].Version;
                                    break;
                                }
                            }
                            break;
                    }

                    // When no entry produced a version, or the type matched no case, this returns
                    // the field's previous value, which may be null.
                    return installedVersion;
                }
                catch (Exception)
                {
                    // Any exception, such as a missing DetectVersion element or a failing probe,
                    // yields null instead of propagating.
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets the disk space needed to install this update
        /// </summary>
        public long DiskSpaceNeeded
        {
            get
            {
                // Throws when Package or its DiskSpaceNeeded element is missing.
                return Package.DiskSpaceNeeded.Space;
            }
        }

        /// <summary>
        /// Gets the total amount of bytes that will be downloaded of this update
        /// </summary>
        public long DownloadSize
        {
            get
            {
                // Sums Size over every installer entry in the descriptor, for example 1000 + 250 =
                // 1250, and returns 0 when there is no installer list.
                long l = 0;
                if (Package.Files.Installers != null)
                {
                    foreach (FileElement f in Package.Files.Installers)
                        l += f.Size;
                }

                return l;
            }
        }

        /// <summary>
        /// Gets the decription that should be used on this update
        /// </summary>
        public string Title
        {
            get
            {
                // Returns as soon as a description matches the NLS readme/license language.
                // Otherwise the last description matching the default is kept. Example: descs EN
                // and ES with default EN give ES for language ES and EN for language DE. With no
                // match either way, the cached title field is returned.
                for (int i = 0; i < Package.Title.Descs.Length; i++)
                {
                    if( StringUtilities.Compare( NlsResources.Instance.LanguageForReadmeAndLicense, Package.Title.Descs[i].Id.ToString(), true))
                    {
                        return title = Package.Title.Descs[i].Value;
                    }
                    else if( StringUtilities.Compare( Package.Title.Default.ToString(), Package.Title.Descs[i].Id.ToString(), true))
                    {
                        title = Package.Title.Descs[i].Value;
                    }
                }
                return title;
            }
        }

        /// <summary>
        /// Receives all the manual install commands.
        /// </summary>
        /// <returns> ManualInstallCommand </returns>
        public ManualInstallCommands GetManualInstallCommands
        {
            get
            {
                ManualInstallCommands manInsCommands = null;
                // Returns null when the descriptor has no ManualInstall element, so callers must
                // check before use.
                if (Package.ManualInstall != null)
                {
                    manInsCommands = new ManualInstallCommands();

                    // The extract command is only filled outside PRELOAD repositories, and its
                    // path is expanded by PathExpander.
                    if (Package.ExtractCommand != null && this.RepositoryType != RepositoryTypes.PRELOAD)
                    {
                        manInsCommands.ExtractCommand = PathExpander.getExpandedPath( Package.ExtractCommand.Command );
                    }
                    manInsCommands.Type = Package.ManualInstall.Type;
                    // The descriptor needs a Cmdline for the NLS language or for the default;
                    // without one ManualCmdlineElement returns null and reading Commad on the next
                    // line throws.
                    CmdlineElement cmdLineElem = ManualCmdlineElement;
                    manInsCommands.ManualInstallCommand = PathExpander.getExpandedPath( cmdLineElem.Commad );
                    manInsCommands.UserContext = cmdLineElem.UserContext;
                }
                return manInsCommands;
            }
        }

        /// <summary>
        /// Returns the manual cmdline element that correspnd with the language. If that language is not provided it returns the default
        /// </summary>
        private CmdlineElement ManualCmdlineElement
        {
            //no need to check if packageElement.ManualInstall is null. It is checked before calling this getter
            get
            {
                CmdlineElement cmdLineElem = null;
                // Uses an exact, case-sensitive string match against the NLS language and returns
                // at once on a hit. Otherwise it keeps the last item whose Id equals the default.
                // Example: items EN, ES with default EN give ES for ES and EN for DE.
                Language l = packageElement.ManualInstall.Default;

                foreach (CmdlineElement item in packageElement.ManualInstall.Cmdline)
                {
                    if (item.Id.ToString() == NlsResources.Instance.LanguageForReadmeAndLicense)
                    {
                        return item;
                    }
                    else if (item.Id == l)
                    {
                        cmdLineElem = item;
                    }
                }

                return cmdLineElem;
            }
        }

        /// <summary>
        /// Receives all the install commands.
        /// </summary>
        /// <returns> InstallCommands </returns>
        public InstallCommands GetInstallCommands
        {
            get
            {
                InstallCommands instCommands = null;
                // Returns null when the descriptor has no Install element.
                if (Package.Install != null)
                {
                    instCommands = new InstallCommands();

                    if (Package.ExtractCommand != null && this.RepositoryType != RepositoryTypes.PRELOAD)
                    {
                        instCommands.ExtractCommand = PathExpander.getExpandedPath( Package.ExtractCommand.Command );
                    }

                    // Passed through unchanged; when it came from the path constructor it ends in
                    // a separator.
                    instCommands.LocalPath = LocalPath;
                    instCommands.Type = Package.Install.Type;
                    instCommands.ReturnType = Package.Install.ReturnType;

					// Only one of RC and RCfailure is filled, chosen by ReturnType. For retgood or
					// any other type both keep the empty-string defaults of InstallCommands.
					if (Package.Install.ReturnType == ReturnCodeType.retwithrc)
					{
						instCommands.RC = Package.Install.RC;
						instCommands.RCfailure = null;
					}
					else
						if (Package.Install.ReturnType == ReturnCodeType.rcfailure)
						{
							instCommands.RCfailure = Package.Install.RCfailure;
							instCommands.RC = null;
						}	

                    // inf installs take the INF file, manufacturer and device descriptors; every
                    // other type takes a command line and its user-context flag.
                    if (Package.Install.Type == InstallType.inf)
                    {
                        // inf packages need INFCmd entries for the NLS language or the default,
                        // because InfLineElement returns null otherwise and the next line
                        // dereferences it.
                        INFCmdElement info = InfLineElement;
                        instCommands.InfFile = PathExpander.getExpandedPath(info.INFfile);
                        instCommands.Manufacturer = info.MFG;
                        instCommands.DeviceDescriptors = info.DeviceDesc;
                    }
                    else
                    {
                        CmdlineElement cmdLineElem = CmdlineElement;
                        instCommands.InstallCommand = PathExpander.getExpandedPath(cmdLineElem.Commad);
                        instCommands.UserContext = cmdLineElem.UserContext;
                    }
                }
                return instCommands;
            }
        }

        /// <summary>
        /// Returns the cmdline element that correspnd with the language. If that language is not provided it returns the default
        /// </summary>
        private CmdlineElement CmdlineElement
        {
            //el resto de los metodos no se fijan si packageElement.Install es null. Este no chequea porque nunca se llama a no ser que
            //haya sido chequeado el valor en la propiedad que invoca a esta
            get
            {
                // Same selection as ManualCmdlineElement but over Install.Cmdline: an NLS-language
                // match wins at once, and among items equal to the default the last one is kept.
                CmdlineElement cmdLineElem = null;
                Language l = packageElement.Install.Default;

                foreach (CmdlineElement item in packageElement.Install.Cmdline)
                {
                    if (item.Id.ToString() == NlsResources.Instance.LanguageForReadmeAndLicense)
                    {
                        return item;
                    }
                    else if (item.Id == l)
                    {
                        cmdLineElem = item;
                    }
                }

                return cmdLineElem;
            }
        }

        /// <summary>
        /// Returns the inf command element that correspnd with the language. If that language is not provided it returns the default
        /// </summary>
        private INFCmdElement InfLineElement
        {
            //no need to check if packageElement.Install is null. It is checked before calling this getter
            get
            {
                // Returns null when the descriptor lists no INF commands. Otherwise it selects an
                // entry the same way as the command-line getters.
                if (packageElement.Install.INFCmd == null) return null;
                INFCmdElement[] infCmds = packageElement.Install.INFCmd;
                Language l = packageElement.Install.Default;
                INFCmdElement infLine = null;
                foreach (INFCmdElement item in infCmds)
                {
                    if (item.Id.ToString() == NlsResources.Instance.LanguageForReadmeAndLicense)
                    {
                        return item;
                    }
                    else if (item.Id == l)
                    {
                        infLine = item;
                    }
                }

                return infLine;
            }
        }

        /// <summary>
        /// Determines whether there are license files associated with this package
        /// </summary>
        /// <returns>True if the package contains one or more license files</returns>
        public bool LicenseAvailable
        {
            get
            {
                // The DisplayLicense switch is checked before the descriptor, so turning it off
                // hides licenses even when license files exist.
                if (DisplayLicense == false) return false;
                // Counts only license entries that GetFiles keeps: files for the preferred
                // language or the default, with names inside the package folder.
                if (GetFiles(Package.Files.Licenses).Count > 0)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Determines whether there are readme files associated with this package
        /// </summary>
        /// <returns>True if the package contains one or more readme files</returns>
        public bool IsReadmeExist
        {
            get
            {
                // Checks each chosen readme's ServerPath with File.Exists, so it is true only when
                // the server path names an existing file-system file; a URL or a missing file
                // counts as absent.
                IList readmeList = GetFiles(Package.Files.Readmes);
                foreach (FileToDownloadBean f in readmeList)
                {
                    if(File.Exists(f.ServerPath))
                        return true;
                } 

                return false;
            }
        }
		
        /// <summary>
        /// Gets or sets the installation date of the update
        /// </summary>         
        public long InstallDate 
        { 
            get 
            { 
                return installDate; 
            } 
            set
            {
                installDate = value;
            }
        }

        /// <summary>
        /// Gets or sets the size of the PCD.xml (descriptor file in the repository) on download
        /// </summary>         
        public long XMLFileSize
        { 
            get 
            { 
                return xMLFileSize; 
            } 
            set
            {
                xMLFileSize = value;
            }
        }

        /// <summary>
        /// Gets or sets the xmlSHA256
        /// </summary>
        public string XMLSHA256
        {
            get
            {
                return xMLSHA256;
            }
            set
            {
                xMLSHA256 = value;
            }
        }

        /// <summary>
        /// Gets the URL where the user can check the package online before installing it (if such URL is provided)
        /// </summary>
        public string URL
        {
            get
            {
                // Descriptor without a URL element gives an empty string, not null.
                if (Package.Url == null)
                    return string.Empty;

                string mayBe = string.Empty;
                string posiblyBest = string.Empty;
                
                for(int i = 0; i < Package.Url.Descs.Length; i++)
                {
                    // The first description accepted by parseOsLang for the OS language wins and
                    // ends the loop. Otherwise the last description whose Id equals the default is
                    // kept. Example: descs EN (default) and FR on a French OS give FR, and on a
                    // German OS give EN.
                    if(LevelVersionParser.parseOsLang(Package.Url.Descs[i].Id.ToString(), EnvironmentManager.Instance.NLSOSLang))
                    {
                        mayBe = Package.Url.Descs[i].Desc;
                        break;
                    }
                    else if(StringUtilities.Compare(Package.Url.Descs[i].Id.ToString(), Package.Url.Default.ToString(), true))
                    {
                        posiblyBest = Package.Url.Descs[i].Desc;
                    }
                }

                // A matching description whose text is empty falls back to the default text. When
                // neither was found the result is empty.
                if (mayBe.Length > 0)
                    return mayBe;
                else
                    return posiblyBest;
            }
        }

        public string Summary
        {
            get
            {
                // Same selection as URL, applied to the Summary descriptions, with an empty string
                // when the element is missing.
                if (Package.Summary == null)
                    return string.Empty;

                string mayBe = string.Empty;
                string posiblyBest = string.Empty;

                for (int i = 0; i < Package.Summary.Descs.Length; i++)
                {
                    if (LevelVersionParser.parseOsLang(Package.Summary.Descs[i].Id.ToString(), EnvironmentManager.Instance.NLSOSLang))
                    {
                        mayBe = Package.Summary.Descs[i].Desc;
                        break;
                    }
                    else if (StringUtilities.Compare(Package.Summary.Descs[i].Id.ToString(), Package.Summary.Default.ToString(), true))
                    {
                        posiblyBest = Package.Summary.Descs[i].Desc;
                    }
                }

                if (mayBe.Length > 0)
                    return mayBe;
                else
                    return posiblyBest;
            }
        }

        public RepositoryTypes RepositoryType
        {
            get
            {
                return repositoryType;
            }
            set
            {
                repositoryType = value;
            }
        }


        public bool DisplayLicense
        {
            get
            {
                return displayLicense;
            }
            set
            {
                displayLicense = value;
            }
        }

        /// <summary>
        /// Builds FileToDownload's list for the given PCDFile
        /// </summary>
        /// <param name="fileType">List of PCDFile to build the FilesToDownload's list</param>
        /// <returns>The FileToDownload's list</returns>
        private IList GetFiles(FileList fileType)
        {
            // A missing list yields an empty list, never null, so callers can enumerate and count
            // without checks.
            if (fileType == null)
                return new ArrayList();

            if (fileType.Type == FileListType.installers || fileType.Type == FileListType.externals)
            {
                IList returnFiles = new ArrayList();

                for (int j = 0; j < ((ElementList)fileType).Count; j++)
                {
                    // PRELOAD repositories get no installer or external files at all. For the
                    // rest, localPath and serverURL are concatenated directly with the name, so
                    // both must already end in a separator.
                    if (RepositoryType != RepositoryTypes.PRELOAD && IsNameWithinFolder(fileType[j].Name))
                    {
                        FileToDownloadBean file = new FileToDownloadBean();
                        file.LocalPath = localPath + fileType[j].Name;
                        file.ServerPath = serverURL + fileType[j].Name;
                        file.CRC = fileType[j].CRC;
                        file.Size = fileType[j].Size;
                        file.RepositoryLocation = RepositoryLocation;
                        returnFiles.Add(file);
                    }
                }

                return returnFiles;
            }
            else if (fileType.Type == FileListType.licenses || fileType.Type == FileListType.readmes)
            {
                IList preferedFiles = new ArrayList();
                IList defaultFiles = new ArrayList();

                for (int j = 0; j < ((ElementList)fileType).Count; j++)
                {
                    // Names that leave the package folder are skipped before any language
                    // matching.
                    if (!IsNameWithinFolder(fileType[j].Name))
                        continue;

                    // Files for the NLS readme/license language go to one list and files for the
                    // descriptor default go to another. Example: entries EN and ES with default EN
                    // give [ES] for language ES and [EN] for language DE.
                    if (StringUtilities.Compare(NlsResources.Instance.LanguageForReadmeAndLicense, fileType[j].Id.ToString(), true))
                    {
                        FileToDownloadBean file = new FileToDownloadBean();
                        file.LocalPath = localPath + fileType[j].Name;
                        file.ServerPath = serverURL + fileType[j].Name;
                        file.CRC = fileType[j].CRC;
                        file.Size = fileType[j].Size;
                        file.RepositoryLocation = RepositoryLocation;
                        preferedFiles.Add(file);
                    }
                    else if (StringUtilities.Compare(fileType[j].Id.ToString(), fileType.Default.ToString(), true))
                    {				
                        FileToDownloadBean file = new FileToDownloadBean();
                        file.LocalPath = localPath + fileType[j].Name;
                        file.ServerPath = serverURL + fileType[j].Name;
                        file.CRC = fileType[j].CRC;
                        file.Size = fileType[j].Size;
                        file.RepositoryLocation = RepositoryLocation;
                        defaultFiles.Add(file);
                    }
                }

                // Any preferred-language file replaces the whole default list, even when the
                // default list is longer.
                if (preferedFiles.Count > 0)
                    return preferedFiles;
                else
                    return defaultFiles;
            }
            else
            {
                // List types other than installers, externals, licenses and readmes produce an
                // empty list.
                return new ArrayList();
            }
        }


        /// <summary>
        /// Determines whether a file name from the package descriptor stays below the package folder
        /// </summary>
        private static bool IsNameWithinFolder(string name)
        {
            // A null name is let through, because there is nothing to resolve against the folder.
            if (name == null)
                return true;

            try
            {
                // Rooted names such as C:\x or \x are rejected. An ArgumentException from
                // IsPathRooted, raised for characters invalid in paths on some frameworks, is
                // treated as a rejection too.
                if (Path.IsPathRooted(name))
                    return false;
            }
            catch (ArgumentException)
            {
                return false;
            }

            // Splits on both separators and rejects any trimmed segment of two or more characters
            // made only of dots and spaces. sub\..\a.exe and ...\a.exe fail, while sub\.\a.exe
            // passes because a single dot is allowed.
            foreach (string part in name.Split('\\', '/'))
            {
                string p = part.Trim();
                if (p.Length > 1 && p.TrimEnd('.', ' ').Length == 0)
                    return false;
            }

            return true;
        }

        public IList GetXmlDescriptorFile()
        {
            // Describes the descriptor itself as a one-item download list, with XMLSHA256 carried
            // in the CRC field and XMLFileSize as the expected size.
            FileToDownloadBean file = new FileToDownloadBean();
            file.LocalPath = LocalPath + @"\" + FileName;
            file.ServerPath = ServerURL + FileName;
            file.Size = XMLFileSize;
            file.CRC = XMLSHA256;
            IList returnFile = new ArrayList();
            returnFile.Add(file);
            return returnFile;

        }

        public void LoadUpdateDetector()
        {
            // The detector is created lazily and bound to this Update. It is reused on later
            // calls, and recreated after deserialization because it is not serialized.
            if (detector == null)
                detector = new UpdateDetector(this);

            detector.LoadCoreqDependency();
        }

        public void LoadUpdateCoreqs()
        {
            if (detector == null)
                detector = new UpdateDetector(this);

            detector.LoadCoreqs();
        }

        /// <summary>
        /// Builds FileToDownload's list of Installer files
        /// </summary>
        /// <returns>The FileToDownload's list</returns>
        public IList GetInstallerFiles()
        {
            return GetFiles(Package.Files.Installers);
        }

        /// <summary>
        /// Builds FileToDownload's list of External files, including the extras images of the package
        /// </summary>
        /// <returns>The FileToDownload's list</returns>
        public IList GetExternalFiles()
        {
            // Extras images are downloaded with the external files, so they share the folder
            // filter and PRELOAD rule in GetFiles.
            FileList flExternals = MergeExtrasImagesAndExternal(Package.ExtrasImages, Package.Files.Externals);
            return GetFiles(flExternals); 
        }

        /// <summary>
        /// Merges the extras images of the package into the list of external files
        /// </summary>
        /// <returns>The merged external files list</returns>
        private FileList MergeExtrasImagesAndExternal(ExtrasImagesElement extras, FileList external )
        {
            // When extras exist but externals do not, an empty externals list is created so the
            // merge below still runs. Null comes back only when both are absent, and GetFiles
            // turns that into an empty list.
            if (extras != null)
            {
                if (external == null)
                {
                    external = new FileList( FileListType.externals );
                }
            }
            /*
             * So, nothing to merge 
             */
            if ((extras == null) && (external == null) )
            {
                return null;
            }
            else if ((extras == null) && (external != null))
            {
                return external;
            }
            else
            {
            	/*
            	 * Merge stage
            	 */
                FileList flMerged = new FileList( FileListType.externals );
                /*
                 * var for bind stage
                 */
                ArrayList al = new ArrayList();
                // The merged list takes its default language from the extras element, not from the
                // external list.
                flMerged.Default = extras.Default;
                int i;
                /*
                 * Bind stage
                 */
                for ( i = 0; i < external.Count; i++ )
                {
                    al.Add(external[i]);
                }
                foreach ( FileElement fl in extras.ImageFiles )
                {
                    al.Add(fl);
                }
                for (i = 0; i < al.Count; i++)
                {
                    flMerged[ i ] = (FileElement)al[i];
                }

                return flMerged;
            }
            
        }

        /// <summary>
        /// Builds FileToDownload's list of Readme files
        /// </summary>
        /// <returns>The FileToDownload's list</returns>
        public IList GetReadmeFiles()
        {
            return GetFiles(Package.Files.Readmes);
        }

        /// <summary>
        /// Builds FileToDownload's list of License files
        /// </summary>
        /// <returns>The FileToDownload's list</returns>
        public IList GetLicenseFiles()
        {
            return GetFiles(Package.Files.Licenses);
        }

        /// <summary>
        /// Clones this object
        /// </summary>
        /// <returns>The cloned object</returns>
        public Update CloneUpdate()
        {
            // MemberwiseClone copies references, so the clone shares the same PackageElement and
            // detector. Versions written by InstalledVersion on one are therefore seen by the
            // other.
            return (Update) MemberwiseClone();
        }

        public override string ToString()
        {
            // Reads Id, LicenseAvailable and Title, so it throws when no package is loaded.
            StringBuilder sb = new StringBuilder();
            sb.Append(FileName + System.Environment.NewLine);
            sb.Append(Id.ToString() + System.Environment.NewLine);
            sb.Append(LicenseAvailable.ToString() + System.Environment.NewLine);
            sb.Append(LocalPath + System.Environment.NewLine);
            sb.Append(ServerURL + System.Environment.NewLine);
            sb.Append(ServerURL + System.Environment.NewLine);
            sb.Append(Status.ToString() + System.Environment.NewLine);
            sb.Append(Title + System.Environment.NewLine);

            return sb.ToString();
        }

        private static string Substitute(string path)
        {
            string[] tokens;

            // The path is trimmed. Without a % sign it comes back as is; otherwise it is rebuilt
            // token by token.
            path = path.Trim();
            if (path.IndexOf('%') > -1)
            {
                StringBuilder sb = new StringBuilder();
                // Only backslash separates tokens. With forward slashes a whole segment like
                // %TEMP%/x is a single token, matches no case and is kept as text.
                tokens = path.Split('\\');

                for (int i = 0; i < tokens.Length; i++)
                {
                    if (tokens[i].IndexOf('%') > -1)
                    {
                        string s = tokens[i].ToUpper();
                        string aux = "";
                        // A token must equal a keyword as a whole after uppercasing: %temp%
                        // matches, while a%TEMP% falls to the default branch.
                        switch (s)
                        {
                            case "%DESKTOP%":
                                // If a folder lookup throws, the stack trace goes to the console
                                // and aux stays empty, so the path gets an empty segment.
                                try
                                {
                                    aux = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                                }
                                catch (Exception eX)
                                {
                                    Console.WriteLine(eX.StackTrace);
                                }
                                break;
                            case "%MYDOCUMENTS%":
                                try
                                {
                                    aux = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
                                }
                                catch (Exception eX)
                                {
                                    Console.WriteLine(eX.StackTrace);
                                }
                                break;
                            case "%PROGRAMS%":
                                try
                                {
                                    aux = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Programs);
                                }
                                catch (Exception eX)
                                {
                                    Console.WriteLine(eX.StackTrace);
                                }
                                break;
                            case "%STARTUP%":
                                try
                                {
                                    aux = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Startup);
                                }
                                catch (Exception eX)
                                {
                                    Console.WriteLine(eX.StackTrace);
                                }
                                break;
                            case "%TEMP%":
                                try
                                {
                                    aux = System.IO.Path.GetTempPath();
                                }
                                catch (Exception eX)
                                {
                                    Console.WriteLine(eX.StackTrace);
                                }
                                break;
                            case "%WINDOWS%":
                                try
                                {
                                    aux = System.Environment.GetEnvironmentVariable("windir");
                                }
                                catch (Exception eX)
                                {
                                    Console.WriteLine(eX.StackTrace);
                                }
                                break;
                            case "%SYSTEM%":
                                try
                                {
                                    aux = System.Environment.GetFolderPath(System.Environment.SpecialFolder.System);
                                }
                                catch (Exception eX)
                                {
                                    Console.WriteLine(eX.StackTrace);
                                }
                                break;
                            case "%ALLUSERS%":
                                System.Environment.SpecialFolder f = System.Environment.SpecialFolder.CommonApplicationData;
                                try
                                {
                                    aux = System.Environment.GetFolderPath(f);
                                }
                                catch (Exception eX)
                                {
                                    Console.WriteLine(eX.StackTrace);
                                }
                                break;
                            case "%IBMTOOLS%":
                                aux = @"C:\IBMTOOLS";
                                break;
                            case "%PACKAGEPATH%":
                                // Resolved from the process working directory at the moment of the
                                // call, so it changes if the current directory changes.
                                aux = System.Environment.CurrentDirectory;
                                break;
                            case "%SWDISTAPP%":
                                aux = EnvironmentManager.InstallDirectory;
                                break;
                            case "%MTM%":
                                aux = EnvironmentManager.Instance.MTM;
                                break;
                            default:
                                aux = tokens[i];
                                break;
                        }
                        // Every token containing % is uppercased, whether it was replaced or not;
                        // tokens without % keep their case. Example: %windows%\System32\drv.sys
                        // becomes the uppercased windir value followed by \System32\drv.sys.
                        tokens[i] = aux.ToUpper();
                    }

                    sb.Append(tokens[i]);
                    sb.Append("\\");
                }

                // Drops the backslash appended after the last token.
                int len = sb.Length - 1;
                sb.Remove(len, 1);

                //if we are running under WOW64 we need to change the path to %SWDISTAPP% to 32 bits. 
                if (sb.ToString().IndexOf("\\SYSWOW64") > -1)
                    sb.Replace("\\SYSWOW64", "\\System32");

                return sb.ToString();
            }
            else
            {
                return path;
            }
        }

        public static void Main()
        {
            Update updInst = new Update(@"C:\coreq.xml");

            Language = "ES";

            Console.WriteLine(updInst.CmdlineElement.Commad.ToString());
            Console.WriteLine(updInst.FileName);
            Console.WriteLine(updInst.Id.ToString());
            Console.WriteLine(updInst.InfLineElement);
            Console.WriteLine(updInst.LicenseAvailable.ToString());
            Console.WriteLine(updInst.LocalPath);
            Console.WriteLine(updInst.Package.ToString());
            Console.WriteLine(updInst.ServerURL);
            Console.WriteLine(updInst.Status.ToString());
            Console.WriteLine(updInst.Title.ToString());

            foreach(FileToDownloadBean file in updInst.GetExternalFiles())
                updInst.printFileToDownloadBean(file);

            foreach(FileToDownloadBean file in updInst.GetInstallerFiles())
                updInst.printFileToDownloadBean(file);

            foreach(FileToDownloadBean file in updInst.GetLicenseFiles())
                updInst.printFileToDownloadBean(file);

            foreach(FileToDownloadBean file in updInst.GetReadmeFiles())
                updInst.printFileToDownloadBean(file);

            foreach(FileToDownloadBean file in updInst.GetXmlDescriptorFile())
                updInst.printFileToDownloadBean(file);
        }

        private void printFileToDownloadBean(FileToDownloadBean file)
        {
            Console.WriteLine(file.CRC);
            Console.WriteLine(file.LocalPath);
            Console.WriteLine(file.ServerPath);
            Console.WriteLine(file.Size);
            Console.WriteLine(file.Status);
        }
    }
}
