/*
 * Turns an XML package descriptor into a PackageElement object tree. Load parses the whole
 * document with XmlDocument and hands the root to loadPackage, which finds each known top-level
 * child and passes it to a dedicated load* method. Which children are read depends on the
 * descriptor version held in the shared pcd field. Rule sections (detection, dependencies,
 * severity overrides) are built by recursion: loadRule sends And/Or/Not to loadLogicalEnclosure
 * and every other rule name to loadMethod, which looks the name up in a table. Every load* method
 * returns null for a null node, so a missing element leaves its property null rather than failing.
 */
using System;
using System.Xml;
using System.Collections;
using Telrevex.Util.Log;
using Telrevex.XmlPackageProcessor.Util;

namespace Telrevex.XmlPackageProcessor
{
    /// <summary>
    /// Stateless apart from its static fields. Logger, pcd and methodHash are shared by every
    /// caller, and pcd is reassigned at the start of each loadPackage run.
    /// </summary>
    internal class XmlPackageReader
    {
        /// <summary>
        /// Descriptor version settings, fetched again on each loadPackage call. loadPackage and
        /// loadOS compare its PCDDescriptorVersion string against exact literals such as "230",
        /// "230X" and "229".
        /// </summary>
        private static PCDDescriptorVersionValue pcd;
        /// <summary>
        /// The full language set, 24 entries. getOsLanguages returns this very array when a Lang
        /// element holds "*", so any change to it also changes what such _OSLang rules report.
        /// </summary>
        private static Language[] languages = {
                                                  Language.AR		
												  , Language.CHS	
												  , Language.CHT
												  , Language.CS	
												  , Language.DA	
												  , Language.DE	
												  , Language.EL	
												  , Language.EN	
												  , Language.ES 	
												  , Language.FI	
												  , Language.FR	
												  , Language.HE	
												  , Language.HU	
												  , Language.IT	
												  , Language.JP	
												  , Language.KO	
												  , Language.NL	
												  , Language.NO	
												  , Language.PL	
												  , Language.PTB	
												  , Language.PTG	
												  , Language.RU	
												  , Language.SV	
												  , Language.TR		
											  } ;

        /// <summary>
        /// Top-level child names of a package. getElementsList returns nodes in this same order,
        /// and loadPackage reads the result by position (0 Title through 20 ImageFiles), so
        /// reordering or inserting names shifts every index used there.
        /// </summary>
        private static string[] packageElements = { 
													  "Title"
													  , "Severity"
													  , "SeverityOverride"
													  , "Vendor"
													  , "ExtractCommand"
													  , "ReleaseDate"
													  , "DiskSpaceNeeded"
													  , "Reboot"
													  , "TargetApps"
													  , "Preload"
													  , "Install"
													  , "Uninstall"
													  , "DetectInstall"
													  , "Dependencies"
													  , "Files"
													  , "PublishingInfo"
													  , "Summary"
													  , "URL"
													  , "DetectVersion"
													  , "ManualInstall"
													  , "ImageFiles"
													  } ;

        /// <summary>
        /// Names treated as logical enclosures; isLogicalEnclosureName checks against this list and
        /// loadLogicalEnclosure builds the matching And, Or or Not element.
        /// </summary>
        private static string[] logicalEncNames ={ "Or"
													 , "And"
													 , "Not"
												  }  ;

        /// <summary>
        /// Names accepted as rule methods by isMethodName. loadMethod has its own table of the same
        /// 24 names, and a name is only loaded if it appears in both.
        /// </summary>
        private static string[] methodsNames = { 
												   "_AddRemovePrograms"
												   , "_Bios"
												   , "_BiosDate"
												   , "_Coreq"
												   , "_Driver"
												   , "_EmbeddedControllerVersion"
												   , "_ExternalDetection"
												   , "_FileDate"
												   , "_FileVersion"
												   , "_FileExists"
												   , "_FreeSpace"
												   , "_HDD"
												   , "_Ioctl"
												   , "_MemDetect"
												   , "_OpticalDriveDetection"
												   , "_OS"
												   , "_OSLang"
												   , "_OSNLang"
												   , "_PnPID"
												   , "_RegistryKey"
												   , "_RegistryKeyValue"
												   , "_SupportedSystems"
												   , "_CPUAddressWidth"
												   , "_SystemVendor"
											   } ;

        /// <summary>
        /// Starts as a NullLogger, so logging calls are discarded until a caller assigns a real
        /// logger. The value is static and shared by all loads.
        /// </summary>
        private static ILogger logger = new NullLogger();

        /// <summary>
        /// Replaces the shared logger for all later loads. Assigning null throws a
        /// NullReferenceException and keeps the previous logger.
        /// </summary>
        public static ILogger Logger
        {
            set
            {
                // The logger can not be null
                if (value == null)
                    throw new NullReferenceException("The logger can not be null");

                logger = value;
            }
            get
            {
                return logger;
            }
        }



        /// <summary>
        /// Public entry point. It reads the whole document from the reader and builds the package
        /// tree. Any exception, whether from XML parsing, a required attribute being absent or a
        /// number failing to parse, is logged at Fine and rethrown as a PackageConversionException
        /// that wraps the original as its inner exception. The PackageElement created first is
        /// replaced by loadPackage's result on success, and it is never returned on failure.
        /// </summary>
        public static PackageElement Load(XmlTextReader reader)
        {
            PackageElement package = new PackageElement();

            try
            {
                XmlPackageReader.Logger.Log(Telrevex.Util.Log.Level.Fine, "Loading Document");

                XmlDocument doc = new XmlDocument();
                // The full document is loaded into memory, because the later steps need sibling
                // navigation (PreviousSibling and NextSibling) to collect comments, and a
                // forward-only reader cannot provide that.
                doc.Load(reader);
                		
                XmlNode root = doc.DocumentElement;
                package = loadPackage(root);
            }
            catch (Exception e)
            {
                XmlPackageReader.Logger.Log(Telrevex.Util.Log.Level.Fine, "An error ocurred while loading the XML Descriptor", e);
                // The original message is appended so callers can see the cause without unwrapping
                // the inner exception.
                throw new PackageConversionException("Package could not be loaded: " + e.Message, e);
            }

            return package;
        }

        /// <summary>
        /// Builds the package from the root element. It reads the name, id, priority, version and
        /// hide attributes, then loads each known child by position. Descriptor version gates
        /// decide which children are read. Under "230X"/"230x", Install, ManualInstall,
        /// DiskSpaceNeeded and DetectVersion are skipped and URL and ImageFiles are read instead.
        /// Summary is read only for 230 and its X variants. Under 229 or 200, Summary, URL and
        /// ImageFiles stay null even when present. A null root yields an empty PackageElement.
        /// </summary>
        private static PackageElement loadPackage(XmlNode node)
        {
            // Must run before any rule is loaded, because loadOS reads pcd to decide whether to
            // expand short OS names.
            pcd = PCDDescriptorVersionValue.Instance;
            XmlPackageReader.Logger.Log(Telrevex.Util.Log.Level.Finer, "Loading Package Elements");
            PackageElement packageElem = new PackageElement();
            if (node != null)
            {
                // One lookup for all 21 top-level names. Each entry is the first direct child with
                // that name, or null, and every load method below accepts null.
                XmlNode[] nodes = getElementsList(node, packageElements);
                packageElem.Comment = getNodeCommentList(node);

                // load attributes.
                packageElem.Name = getAttribute(node, "name").Trim();
                // Name, id and version are all trimmed. If any of them is absent, getAttribute
                // returns null, Trim throws, and Load converts that into a
                // PackageConversionException, so these three attributes are effectively required.
                packageElem.Id = getAttribute(node, "id").Trim();
                // Priority stays as the raw attribute text, untrimmed, and falls back to "5" when
                // absent.
                packageElem.Priority = getAttribute(node, "priority");
                if (packageElem.Priority == null)
                {
                    packageElem.Priority = "5";
                }
                packageElem.Version = getAttribute(node, "version").Trim();
                // Hide is set only when the attribute exists. "TRUE" in any casing gives true, any
                // other value gives false, and absence leaves the PackageElement's own default.
                if (getAttribute(node, "hide") != null)
                {
                    packageElem.Hide = ("true" == getAttribute(node, "hide").ToLower()) ? true : false;
                }

                // load Elements			
                packageElem.Title = loadTitle(nodes[0]);

                // Summary is read for version 230 and both casings of 230X, but not for 229 or
                // 200.
                if (pcd.PCDDescriptorVersion == "230" || pcd.PCDDescriptorVersion == "230X" || pcd.PCDDescriptorVersion == "230x")
                    packageElem.Summary = loadSummary(nodes[16]);
                packageElem.Severity = loadSeverity(nodes[1]);
                packageElem.SeverityOverride = loadSeverityOverride(nodes[2]);
                packageElem.Vendor = loadVendor(nodes[3]);
                packageElem.ReleaseDate = loadReleaseDate(nodes[5]);

                // Install-related children are loaded only for the non-X versions 230, 229 and
                // 200.
                if (pcd.PCDDescriptorVersion == "230" || pcd.PCDDescriptorVersion == "229" || pcd.PCDDescriptorVersion == "200")
                {
                    packageElem.DiskSpaceNeeded = loadDiskSpaceNeeded(nodes[6]);
                    packageElem.Install = loadInstall(nodes[10]);
                    packageElem.ManualInstall = loadManualInstall(nodes[19]);
                }

                packageElem.ExtractCommand = loadExtractCommand(nodes[4]);
                packageElem.Reboot = loadReboot(nodes[7]);
                packageElem.TargetApps = loadTargetApps(nodes[8]);
                packageElem.Preload = loadPreload(nodes[9]);
                packageElem.Uninstall = loadUnistall(nodes[11]);
                packageElem.DetectInstall = loadDetectInstall(nodes[12]);
                packageElem.Dependencies = loadDependencies(nodes[13]);
                packageElem.Files = loadFiles(nodes[14]);
                packageElem.PublishingInfo = loadPublishingInfo(nodes[15]);
                if (pcd.PCDDescriptorVersion == "230" || pcd.PCDDescriptorVersion == "229" || pcd.PCDDescriptorVersion == "200")
                    packageElem.DetectVersion = loadDetectVersion(nodes[18]);
                // Both casings of the X variant are accepted here, because the comparison is
                // exact.
                if (pcd.PCDDescriptorVersion == "230X" || pcd.PCDDescriptorVersion == "230x")
                {
                    packageElem.Url = loadURL(nodes[17]);
                    packageElem.ExtrasImages = loadImagesFiles(nodes[20]);
                }
            }
            return packageElem;
        }

        /// <summary>
        /// Loads the Title. Default comes from the "default" attribute, parsed case-insensitively,
        /// with EN used when the attribute is missing or unknown. Descs holds one DescElement per
        /// Desc child, in document order. Other children, such as comments, are not included.
        /// </summary>
        private static TitleElement loadTitle(XmlNode node)
        {
            TitleElement title = null ;
            if (node != null)
            {
                XmlPackageReader.Logger.Log(Telrevex.Util.Log.Level.Finer, "Loading Title Element");
                title = new TitleElement();

                try
                {
                    // Enum.Parse throws ArgumentNullException for a missing attribute and
                    // ArgumentException for an unknown name. Both derive from ArgumentException,
                    // so this single catch covers both cases.
                    title.Default = (Language)Enum.Parse(Language.EN.GetType(), getAttribute(node, "default"), true);
                }
                catch (ArgumentException)
                {
                    title.Default = Language.EN;
                }

                XmlNodeList childNodes = node.ChildNodes;

                // Sized for the worst case (every child a Desc), then trimmed below. For example,
                // children comment, Desc(EN), Desc(FR) give number = 2 against Count = 3, so a
                // two-element array is produced.
                DescElement[] descs = new DescElement[childNodes.Count];
                int number = 0 ;
                foreach (XmlNode child in childNodes)
                {
                    if (child.Name.Equals("Desc"))
                        descs[number++] = loadDesc(child);
                }
                // When every child was a Desc, the array is already exact and is used as-is with
                // no copy.
                if (number == childNodes.Count)
                    title.Descs = descs;
                else
                {
                    title.Descs = new DescElement[number];
                    Misc.CopyArray(descs, title.Descs);
                }
            }
            return title;
        }

        /// <summary>
        /// Loads DetectVersion. The "type" attribute selects File, Inf or Registry, falling back to
        /// File with a Severe log entry. Only the matching array is allocated, and only children
        /// with the expected name are read for that type.
        /// </summary>
        private static DetectVersionElement loadDetectVersion(XmlNode node)
        {
            DetectVersionElement detectVersion = null;
            if (node != null)
            {
                XmlPackageReader.Logger.Log(Telrevex.Util.Log.Level.Finer, "Loading DetectVersion Element");
                detectVersion = new DetectVersionElement();
                try
                {
                    // A missing or unrecognised type is logged at Severe but does not fail the
                    // load, and the File branch is then used.
                    detectVersion.Type = (DetectVersionType)Enum.Parse(DetectVersionType.File.GetType(), getAttribute(node, "type"), true);
                    XmlPackageReader.Logger.Log(Telrevex.Util.Log.Level.Info, "Loading DetectVersion type: " + detectVersion.Type);
                }
                catch (ArgumentException e)
                {
                    XmlPackageReader.Logger.Log(Telrevex.Util.Log.Level.Severe, "Loading DetectVersion type failed: " + e.Message);
                    detectVersion.Type = DetectVersionType.File;
                }

                XmlNodeList childNodes = node.ChildNodes;
                switch (detectVersion.Type)
                {
                    case DetectVersionType.File:
                        // The array has one slot per child node, and slot i matches child i. A
                        // child with another name, such as a comment, leaves its slot at the
                        // default value, so the array can hold unfilled entries between real ones.
                        detectVersion.DetectFileVersion = new DetectVersionElement.FileVersion[childNodes.Count];
                        for (int i = 0; i < childNodes.Count; i++)
                        {
                            if (childNodes[i].Name.Equals("File"))
                            {
                                detectVersion.DetectFileVersion[i].Redirect = getAttribute(childNodes[i], "redirect");
                                detectVersion.DetectFileVersion[i].FilePath = childNodes[i].InnerText;
                                XmlPackageReader.Logger.Log(Telrevex.Util.Log.Level.Info, "Load Version String, type: File, Value: " + childNodes[i].InnerText);
                            }
                        }
                        break;
                    case DetectVersionType.Inf:
                        detectVersion.DetectInfVersion = new DetectVersionElement.InfVersion[childNodes.Count];
                        for (int i = 0; i < childNodes.Count; i++)
                        {
                            if (childNodes[i].Name.Equals("_PnPID"))
                            {
                                detectVersion.DetectInfVersion[i].PnPID = childNodes[i].InnerText;
                                XmlPackageReader.Logger.Log(Telrevex.Util.Log.Level.Info, "Load Version String, type: Inf, Value: " + childNodes[i].InnerText);
                            }
                        }
                        break;
                    case DetectVersionType.Registry:
                        detectVersion.DetectRegistryVersion = new DetectVersionElement.RegistryVersion[childNodes.Count];
                        for (int i = 0; i < childNodes.Count; i++)
                        {
                            if (childNodes[i].Name.Equals("Registry"))
                            {
                                detectVersion.DetectRegistryVersion[i].Redirect = getAttribute(childNodes[i], "redirect");
                                // Key and ValueName are looked up as the first matching
                                // grandchildren, and each is left null when that child is absent.
                                XmlNode[] versionNodes = getElementsList(childNodes[i], new String[] { "Key", "ValueName" });
                                detectVersion.DetectRegistryVersion[i].Key = versionNodes[0] != null ? versionNodes[0].InnerText : null;
                                detectVersion.DetectRegistryVersion[i].ValueName = versionNodes[1] != null ? versionNodes[1].InnerText : null;
                                XmlPackageReader.Logger.Log(Telrevex.Util.Log.Level.Info, "Load Version String, type: RegistryKey, Key =  " + detectVersion.DetectRegistryVersion[i].Key + ", Value = " + detectVersion.DetectRegistryVersion[i].ValueName);
                            }
                        }
                        break;
                }
            }
            return detectVersion;
        }

        /// <summary>
        /// Same pattern as loadTitle, but it builds TextElement entries through loadText. It is
        /// reached only for descriptor version 230 and 230X/230x.
        /// </summary>
        private static SummaryElement loadSummary(XmlNode node)
        {
            SummaryElement summary = null;
            if (node != null)
            {
                XmlPackageReader.Logger.Log(Telrevex.Util.Log.Level.Finer, "Loading Summary Element");
                summary = new SummaryElement();
                try
                {
                    summary.Default = (Language)Enum.Parse(Language.EN.GetType(), getAttribute(node, "default"), true);
                }
                catch (ArgumentException)
                {
                    summary.Default = Language.EN;
                }

                XmlNodeList childNodes = node.ChildNodes;

                TextElement[] descs = new TextElement[childNodes.Count];
                int number = 0;
                foreach (XmlNode child in childNodes)
                {
                    if (child.Name.Equals("Desc"))
                        descs[number++] = loadText(child);
                }
                if (number == childNodes.Count)
                    summary.Descs = descs;
                else
                {
                    summary.Descs = new TextElement[number];
                    Misc.CopyArray(descs, summary.Descs);
                }

            }
            return summary;
        }

        /// <summary>
        /// Loads Severity. The "type" attribute is an integer cast straight to SeverityType, and
        /// the cast does not check that the value is a defined member. Comments that directly
        /// follow the element are attached as SeverityOverridecomment.
        /// </summary>
        private static SeverityElement loadSeverity(XmlNode node)
        {
            SeverityElement severity = null;
            if (node != null)
            {
                XmlPackageReader.Logger.Log(Telrevex.Util.Log.Level.Finer, "Loading Severity Element");
                severity = new SeverityElement();
                try
                {
                    // A missing attribute makes int.Parse throw ArgumentNullException, which is
                    // caught and gives Optional. Non-numeric text throws FormatException instead,
                    // which is not caught here and ends up as a PackageConversionException from
                    // Load.
                    severity.Type = (SeverityType)int.Parse(getAttribute(node, "type"));
                }
                catch (ArgumentException)
                {
                    severity.Type = SeverityType.Optional;
                }
                // Only comments between Severity and a following SeverityOverride are kept. See
                // getSeverityOverrideCommentList.
                severity.SeverityOverridecomment = getSeverityOverrideCommentList(node);
            }
            return severity;
        }

        /// <summary>
        /// Loads SeverityOverride. It has a numeric type like Severity but falls back to
        /// Recommended, and it takes one rule from its children.
        /// </summary>
        private static SeverityOverrideElement loadSeverityOverride(XmlNode node)
        {
            SeverityOverrideElement sevOverride = null;
            if (node != null)
            {
                XmlPackageReader.Logger.Log(Telrevex.Util.Log.Level.Finer, "Loading SeverityOverride Element");
                sevOverride = new SeverityOverrideElement();
                try
                {
                    sevOverride.Type = (SeverityType)int.Parse(getAttribute(node, "type"));
                }
                catch (ArgumentException)
                {
                    sevOverride.Type = SeverityType.Recommended;
                }
                // Only the first rule-named child is used, and any later sibling rules are
                // ignored. Several conditions have to be wrapped in And or Or.
                sevOverride.Rule = loadRule(node.ChildNodes);
            }
            return sevOverride;
        }

        private static VendorElement loadVendor(XmlNode node)
        {
            VendorElement vendor = null;
            if (node != null)
            {
                XmlPackageReader.Logger.Log(Telrevex.Util.Log.Level.Finer, "Loading Vendor Element");
                vendor = new VendorElement();
                vendor.VendorValue = node.InnerText;
            }
            return vendor;
        }

        private static ExtractCommandElement loadExtractCommand(XmlNode node)
        {
            ExtractCommandElement extractCommand = null;
            if (node != null)
            {
                XmlPackageReader.Logger.Log(Telrevex.Util.Log.Level.Finer, "Loading ExtractCommand Element");
                extractCommand = new ExtractCommandElement();
                extractCommand.Command = node.InnerText;
            }
            return extractCommand;
        }

        /// <summary>
        /// The text goes through parseDateString, so unparseable text gives DateTime's default
        /// value instead of an error.
        /// </summary>
        private static ReleaseDateElement loadReleaseDate(XmlNode node)
        {
            ReleaseDateElement releaseDate = null;
            if (node != null)
            {
                XmlPackageReader.Logger.Log(Telrevex.Util.Log.Level.Finer, "Loading ReleaseDate Element");
                releaseDate = new ReleaseDateElement();
                releaseDate.Date = parseDateString(node.InnerText);
            }
            return releaseDate;
        }

        /// <summary>
        /// Reads a plain integer text. Space is set to -1 only when long.Parse raises an
        /// ArgumentException. Non-numeric text raises FormatException, which propagates to Load.
        /// </summary>
        private static DiskSpaceNeededElement loadDiskSpaceNeeded(XmlNode node)
        {
            DiskSpaceNeededElement spaceNeeded = null;
            if (node != null)
            {
                XmlPackageReader.Logger.Log(Telrevex.Util.Log.Level.Finer, "Loading DiskSpaceNeeded Element");
                spaceNeeded = new DiskSpaceNeededElement();
                try
                {
                    spaceNeeded.Space = long.Parse(node.InnerText);
                }
                catch (ArgumentException)
                {
                    spaceNeeded.Space = -1;
                }
            }
            return spaceNeeded;
        }

        private static RebootElement loadReboot(XmlNode node)
        {
            RebootElement reboot = null;
            if (node != null)
            {
                XmlPackageReader.Logger.Log(Telrevex.Util.Log.Level.Finer, "Loading Reboot Element");
                reboot = new RebootElement();
                try
                {
                    int type = int.Parse(getAttribute(node, "type"));
                    // The integer is cast without range checking, so any number becomes a
                    // RebootType value. A missing attribute gives RebootType.Default.
                    reboot.Type = (RebootType)type;
                }
                catch (ArgumentException)
                {
                    reboot.Type = RebootType.Default;
                }
            }
            return reboot;
        }

        private static TargetAppsElement loadTargetApps(XmlNode node)
        {
            TargetAppsElement targetApps = null;
            if (node != null)
            {
                XmlPackageReader.Logger.Log(Telrevex.Util.Log.Level.Finer, "Loading TargetApp Element");
                targetApps = new TargetAppsElement();
                // Names holds the text of every direct Name child in order, and is an empty array
                // when there are none.
                targetApps.Names = getTextFromElements(node.ChildNodes, "Name");
            }
            return targetApps;
        }

        /// <summary>
        /// No parsing is done here. The raw inner markup of Preload, including any child tags, is
        /// kept as a string in Comment.
        /// </summary>
        private static PreloadElement loadPreload(XmlNode node)
        {
            PreloadElement preload = null;
            if (node != null)
            {
                preload = new PreloadElement();
                // InnerXml keeps the markup, unlike InnerText, which would strip the tags.
                preload.Comment = node.InnerXml;
            }
            return preload;
        }

        /// <summary>
        /// Loads ImageFiles, read only for descriptor 230X/230x. Each File child becomes a
        /// FileElement through loadFile, and the list keeps document order.
        /// </summary>
        private static ExtrasImagesElement loadImagesFiles(XmlNode node)
        {
            ExtrasImagesElement extrasImages = null;
            ArrayList list = new ArrayList();

            if (node != null)
            {
                XmlPackageReader.Logger.Log(Telrevex.Util.Log.Level.Finer, "Loading Extras Images element");
                extrasImages = new ExtrasImagesElement();

                try
                {
                    extrasImages.Default = (Language)Enum.Parse(Language.EN.GetType(), getAttribute(node, "default"), true);
                }
                catch (ArgumentException)
                {
                    extrasImages.Default = Language.EN;
                }

                foreach (XmlNode child in node.ChildNodes)
                    if (String.Compare(child.Name, "File") == 0)
                        list.Add(loadFile(child));
            }

            // ImageFiles is assigned only when the element exists, so a missing ImageFiles gives
            // null, not an empty holder.
            if (extrasImages != null)
                extrasImages.ImageFiles = list.ToArray(typeof(FileElement)) as FileElement[];
            return extrasImages;
        }

        /// <summary>
        /// Loads URL: a default language (EN when absent or unknown) plus one UrlTextElement per
        /// Desc child.
        /// </summary>
        private static URLElement loadURL(XmlNode node)
        {
            URLElement url = null;

            if (node != null)
            {
                XmlPackageReader.Logger.Log(Telrevex.Util.Log.Level.Finer, "Loading URL Element");
                url = new URLElement();

                try
                {
                    url.Default = (Language)Enum.Parse(Language.EN.GetType(), getAttribute(node, "default"), true);
                }
                catch (ArgumentException)
                {
                    url.Default = Language.EN;
                }

                url.Descs = loadURLList(node.ChildNodes);
            }

            return url;
        }

        /// <summary>
        /// Same collect-then-trim pattern as loadTitle, but for URL Desc children. A null list
        /// gives null, and a list with no Desc children gives an empty array.
        /// </summary>
        private static UrlTextElement[] loadURLList(XmlNodeList childs)
        {
            UrlTextElement[] urlList = null;

            if (childs != null)
            {
                UrlTextElement[] urls = new UrlTextElement[childs.Count];
                int i = 0;
                foreach (XmlNode child in childs)
                {
                    if (child.Name.Equals("Desc"))
                        urls[i++] = loadURLs(child);
                }
                if (i == childs.Count)
                    urlList = urls;
                else
                {
                    urlList = new UrlTextElement[i];
                    Misc.CopyArray(urls, urlList);
                }
            }
            return urlList;
        }

        /// <summary>
        /// Builds one URL entry. Id is the language from the "id" attribute (EN on failure), and
        /// Desc is the element's full text.
        /// </summary>
        private static UrlTextElement loadURLs(XmlNode node)
        {
            UrlTextElement url = null;

            if (node != null)
            {
                url = new UrlTextElement();

                try
                {
                    url.Id = (Language)Enum.Parse(Language.EN.GetType(), getAttribute(node, "id"), true);
                }
                catch (ArgumentException)
                {
                    url.Id = Language.EN;
                }

                url.Desc = node.InnerText;
            }
            return url;
        }

        /// <summary>
        /// Loads ManualInstall, read only for versions 230, 229 and 200. Type falls back to cmd and
        /// Default to EN, and every Cmdline child becomes a CmdlineElement.
        /// </summary>
        private static ManualInstallElement loadManualInstall(XmlNode node)
        {
            ManualInstallElement manualInstall = null;

            if (node != null)
            {
                XmlPackageReader.Logger.Log(Telrevex.Util.Log.Level.Finer, "Loading ManualInstall Element");
                manualInstall = new ManualInstallElement();
                try
                {
                    manualInstall.Type = (ManualInstallType)Enum.Parse(ManualInstallType.cmd.GetType(), getAttribute(node, "type"), true);
                }
                catch (ArgumentException)
                {
                    manualInstall.Type = ManualInstallType.cmd;
                }

                try
                {
                    manualInstall.Default = (Language)Enum.Parse(Language.EN.GetType(), getAttribute(node, "default"), true);
                }
                catch (ArgumentException)
                {
                    manualInstall.Default = Language.EN;
                }
                manualInstall.Cmdline = loadCmdlineList(node.ChildNodes);
            }

            return manualInstall;
        }

        /// <summary>
        /// Loads Install. Type (default cmd) and Default (default EN) come from attributes. An "rc"
        /// or "rcfailure" attribute sets the matching return-code field and ReturnType. The
        /// children are read as INFCmd entries for inf installs and as Cmdline entries for all
        /// other types.
        /// </summary>
        private static InstallElement loadInstall(XmlNode node)
        {
            InstallElement install = null;

            if (node != null)
            {
                XmlPackageReader.Logger.Log(Telrevex.Util.Log.Level.Finer, "Loading Install element");
                install = new InstallElement();
                try
                {
                    install.Type = (InstallType)Enum.Parse(InstallType.cmd.GetType(), getAttribute(node, "type"), true);
                }
                catch (ArgumentException)
                {
                    install.Type = InstallType.cmd;
                }

                try
                {
                    install.Default = (Language)Enum.Parse(Language.EN.GetType(), getAttribute(node, "default"), true);
                }
                catch (ArgumentException)
                {
                    install.Default = Language.EN;
                }

                // rc wins over rcfailure when both are present. With neither attribute, ReturnType
                // keeps whatever value InstallElement starts with.
                if (getAttribute(node, "rc") != null)
                {
                    try
                    {
                        install.RC = getAttribute(node, "rc");
                        install.ReturnType = ReturnCodeType.rc;
                    }
                    catch (ArgumentException)
                    {
                    }
                }
                else if (getAttribute(node, "rcfailure") != null)
                {
                    try
                    {
                        install.RCfailure = getAttribute(node, "rcfailure");
                        install.ReturnType = ReturnCodeType.rcfailure;
                    }
                    catch (ArgumentException)
                    {
                    }
                }

                // Only an inf install reads INFCmd children. In that case Cmdline stays null, and
                // the reverse holds for the other types.
                if (install.Type == InstallType.inf)
                {
                    XmlNodeList childs = node.ChildNodes;
                    INFCmdElement[] infCmds = new INFCmdElement[childs.Count];
                    int i = 0;
                    foreach (XmlNode child in childs)
                    {
                        if (child.Name.Equals("INFCmd"))
                            infCmds[i++] = loadINFCmd(child);
                    }
                    if (i == childs.Count)
                        install.INFCmd = infCmds;
                    else
                    {
                        install.INFCmd = new INFCmdElement[i];
                        Misc.CopyArray(infCmds, install.INFCmd);
                    }
                }
                else
                {
                    install.Cmdline = loadCmdlineList(node.ChildNodes);
                }
            }

            return install;

        }

        /// <summary>
        /// Loads Uninstall. The type decides which children are read: inf collects PnPID texts, arp
        /// collects Command texts, and any other type reads Cmdline elements.
        /// </summary>
        private static UninstallElement loadUnistall(XmlNode node)
        {
            UninstallElement uninstall = null;

            if (node != null)
            {
                XmlPackageReader.Logger.Log(Telrevex.Util.Log.Level.Finer, "Loading Uninstall Element");
                uninstall = new UninstallElement();
                try
                {
                    // An unknown or missing type leaves Type at UninstallElement's default, and
                    // that value then decides the branch below.
                    uninstall.Type = (UninstallType)Enum.Parse(UninstallType.cmd.GetType(), getAttribute(node, "type"), true);
                }
                catch (ArgumentException)
                {
                }

                try
                {
                    uninstall.Default = (Language)Enum.Parse(Language.EN.GetType(), getAttribute(node, "default"), true);
                }
                catch (ArgumentException)
                {
                    // Unlike the other loaders, a missing or unknown default language gives
                    // NULLTYPE here, not EN.
                    uninstall.Default = Language.NULLTYPE;
                }

                try
                {
                    uninstall.RC = getAttribute(node, "rc");
                }
                catch (ArgumentException)
                {
                }

                if (uninstall.Type == UninstallType.inf)
                    uninstall.PNPID = getTextFromElements(node.ChildNodes, "PnPID");
                else if (uninstall.Type == UninstallType.arp)
                    uninstall.Command = getTextFromElements(node.ChildNodes, "Command");
                else
                    uninstall.Cmdline = loadCmdlineList(node.ChildNodes);
            }

            return uninstall;
        }

        /// <summary>
        /// Loads DetectInstall: the first rule among its children plus any comments placed directly
        /// before the element.
        /// </summary>
        private static DetectInstallElement loadDetectInstall(XmlNode node)
        {
            DetectInstallElement detectInstall = null;

            if (node != null)
            {
                XmlPackageReader.Logger.Log(Telrevex.Util.Log.Level.Finer, "Loading DetectInstall Element");
                detectInstall = new DetectInstallElement();
                detectInstall.Rule = loadRule(node.ChildNodes);
                detectInstall.Comment = getNodeCommentList(node);
            }

            return detectInstall;
        }

        /// <summary>
        /// Same shape as loadDetectInstall: one top-level rule and the preceding comments.
        /// </summary>
        private static DependenciesElement loadDependencies(XmlNode node)
        {
            DependenciesElement dependencies = null;

            if (node != null)
            {
                XmlPackageReader.Logger.Log(Telrevex.Util.Log.Level.Finer, "Loading Dependencies Element");
                dependencies = new DependenciesElement();
                dependencies.Rule = loadRule(node.ChildNodes);
                dependencies.Comment = getNodeCommentList(node);
            }
            return dependencies;
        }

        /// <summary>
        /// Loads Files. Each of the four categories is taken from its first matching child, and a
        /// missing category leaves that list null.
        /// </summary>
        private static FilesElement loadFiles(XmlNode node)
        {
            FilesElement files = null;

            if (node != null)
            {
                XmlPackageReader.Logger.Log(Telrevex.Util.Log.Level.Finer, "Loading Files element");

                files = new FilesElement();
                XmlNode[] nodes = getElementsList(node, new String[] { "Installer", "Readme", "License", "External" });
                files.Installers = loadFileList(nodes[0], FileListType.Installer);
                files.Readmes = loadFileList(nodes[1], FileListType.Readme);
                files.Licenses = loadFileList(nodes[2], FileListType.License);
                files.Externals = loadFileList(nodes[3], FileListType.External);
            }

            return files;
        }

        /// <summary>
        /// Loads PublishingInfo. MTMs and OSs are text lists, and OSLangs are language values, each
        /// read from the matching wrapper child when present.
        /// </summary>
        private static PublishingInfoElement loadPublishingInfo(XmlNode node)
        {
            PublishingInfoElement publishingInfo = null;
            if (node != null)
            {
                XmlPackageReader.Logger.Log(Telrevex.Util.Log.Level.Finer, "Loading PublishingInfo Element");
                publishingInfo = new PublishingInfoElement();
                XmlNode[] nodes = getElementsList(node, new String[] { "MTMs", "OSs", "OSLangs" });
                if (nodes != null)
                {
                    if (nodes[0] != null)
                        publishingInfo.MTMs = getTextFromElements(nodes[0].ChildNodes, "MTM");
                    if (nodes[1] != null)
                        publishingInfo.OSs = getTextFromElements(nodes[1].ChildNodes, "OS");
                    if (nodes[2] != null)
                        publishingInfo.OSLangs = getLanguageFromElements(nodes[2].ChildNodes, "OSLang");
                }
            }
            return publishingInfo;
        }

        #region Rules
        /// <summary>
        /// Rule loaders. Each one is reached through loadMethod, builds one rule element from its
        /// node, and attaches the comments that sit directly before that node.
        /// </summary>
        private static _AddRemoveProgramsElement loadAddRemovePrograms(XmlNode node)
        {
            _AddRemoveProgramsElement arp = null;
            if (node != null)
            {
                arp = new _AddRemoveProgramsElement();
                arp.Id = getTextFromElements(node.ChildNodes, "Id");
                arp.Comment = getNodeCommentList(node);
            }
            return arp;
        }

        private static _BiosElement loadBios(XmlNode node)
        {
            _BiosElement bios = null;
            if (node != null)
            {
                bios = new _BiosElement();
                bios.Level = getTextFromElements(node.ChildNodes, "Level");
                bios.Comment = getNodeCommentList(node);
            }
            return bios;
        }

        /// <summary>
        /// Each Date child is parsed separately. An unparseable date becomes DateTime's default
        /// value, so the array always has one entry per Date child.
        /// </summary>
        private static _BiosDateElement loadBiosDate(XmlNode node)
        {
            _BiosDateElement biosDate = null;
            if (node != null)
            {
                biosDate = new _BiosDateElement();
                string[] strDate = getTextFromElements(node.ChildNodes, "Date");
                DateTime[] dates = new DateTime[strDate.Length];
                for (int i = 0; i < dates.Length; i++)
                    dates[i] = parseDateString(strDate[i]);
                biosDate.Date = dates;
                biosDate.Comment = getNodeCommentList(node);
            }
            return biosDate;
        }

        /// <summary>
        /// Loads a _Coreq rule. Name comes from the "name" attribute, and Level or Version from the
        /// first matching child.
        /// </summary>
        private static _CoreqElement loadCoreq(XmlNode node)
        {
            _CoreqElement coreq = null;
            if (node != null)
            {
                coreq = new _CoreqElement();
                XmlNode[] nodes = getElementsList(node, new String[] { "Level", "Version" });
                coreq.Name = getAttribute(node, "name");
                // Level takes precedence: when both are present, Version is ignored and stays
                // null.
                if (nodes[0] != null)
                    coreq.Level = nodes[0].InnerText;
                else if (nodes[1] != null)
                    coreq.Version = nodes[1].InnerText;
                coreq.Comment = getNodeCommentList(node);
            }
            return coreq;
        }

        /// <summary>
        /// Loads a _Driver rule: File, ServiceName and an optional Date, plus Level or Version,
        /// with Level preferred.
        /// </summary>
        private static _DriverElement loadDriver(XmlNode node)
        {
            _DriverElement driver = null;
            if (node != null)
            {
                driver = new _DriverElement();
                XmlNode[] nodes = getElementsList(node, new String[] { "File", "ServiceName", "Date", "Level", "Version" });
                driver.File = nodes[0] != null ? nodes[0].InnerText : null;
                driver.ServiceName = nodes[1] != null ? nodes[1].InnerText : null;

                // HasDate records whether a Date child existed, because an unparseable date and an
                // absent one would otherwise both leave Date at its default value.
                if (nodes[2] != null)
                {
                    driver.Date = parseDateString(nodes[2].InnerText);
                    driver.HasDate = true;
                }
                else
                    driver.HasDate = false;

                if (nodes[3] != null)
                    driver.Level = nodes[3].InnerText;
                else if (nodes[4] != null)
                    driver.Version = nodes[4].InnerText;

                driver.Comment = getNodeCommentList(node);
            }
            return driver;
        }

        /// <summary>
        /// Unlike the single-value loaders, this keeps every Level and Version child. Each array is
        /// assigned only when it has at least one entry, so a missing kind leaves that property at
        /// its default.
        /// </summary>
        private static _EmbeddedControllerVersionElement loadEmbeddedControllerVersion(XmlNode node)
        {
            _EmbeddedControllerVersionElement evc = null;
            if (node != null)
            {
                evc = new _EmbeddedControllerVersionElement();
                string[] levels = getTextFromElements(node.ChildNodes, "Level");
                if (levels != null && levels.Length > 0)
                    evc.Level = levels;
                string[] versions = getTextFromElements(node.ChildNodes, "Version");
                if (versions != null && versions.Length > 0)
                    evc.Version = versions;
                evc.Comment = getNodeCommentList(node);
            }
            return evc;
        }

        /// <summary>
        /// Loads an _ExternalDetection rule: an optional "rc" attribute and the element's full text
        /// as Value.
        /// </summary>
        private static _ExternalDetectionElement loadExternalDetection(XmlNode node)
        {
            _ExternalDetectionElement exDetect = null;
            if (node != null)
            {
                exDetect = new _ExternalDetectionElement();
                try
                {
                    exDetect.RC = getAttribute(node, "rc");
                }
                catch (ArgumentException)
                {
                }
                exDetect.Value = node.InnerText;
                exDetect.Comment = getNodeCommentList(node);
            }
            return exDetect;
        }

        /// <summary>
        /// Loads a _FileDate rule. With any operator other than BT, one date and one time zone are
        /// read. With BT, Date and the TimeZone attribute each hold two comma-separated values,
        /// giving a two-element range.
        /// </summary>
        private static _FileDateElement loadFileDate(XmlNode node)
        {
            _FileDateElement fileDate = null;
            if (node != null)
            {
                fileDate = new _FileDateElement();
                XmlNode[] nodes = getElementsList(node, new String[] { "File", "Date", "Operator" });
                fileDate.File = nodes[0] != null ? nodes[0].InnerText : null;

                fileDate.OperatorDT = nodes[2] != null ? nodes[2].InnerText : null;
                // This covers a missing Operator as well. OperatorDT is then null and is compared
                // against "BT" like any other value.
                if (!Telrevex.Util.StringUtilities.Compare(fileDate.OperatorDT, "BT", true))
                {
                    if (nodes[1] != null)
                    {
                        DateTime[] dates = new DateTime[1];
                        short[] timeZone = new short[1];
                        dates[0] = parseDateString(nodes[1].InnerText);
                        fileDate.Date = dates;
                        try
                        {
                            // A missing TimeZone attribute makes short.Parse throw
                            // ArgumentNullException, which is caught and stores zone 0. For
                            // example, TimeZone="-5" stores [-5].
                            timeZone[0] = short.Parse(getAttribute(nodes[1], "TimeZone"));
                            fileDate.TimeZone = timeZone;
                        }
                        catch (ArgumentException)
                        {
                            timeZone[0] = 0;
                            fileDate.TimeZone = timeZone;
                        }
                    }
                }
                else
                {
                    if (nodes[1] != null)
                    {
                        // For example, "2005-01-01, 2005-12-31" gives two parsed dates. Text with
                        // no comma gives one part, and Date is then left unset.
                        string[] dateString = nodes[1].InnerText.Split(',');
                        if (dateString.Length >= 2)
                        {
                            DateTime[] dates = new DateTime[2];
                            dates[0] = parseDateString(dateString[0].Trim());
                            dates[1] = parseDateString(dateString[1].Trim());
                            fileDate.Date = dates;
                        }
                        // A missing attribute becomes an empty string, which splits into one part,
                        // so TimeZone is left unset. "-5,0" gives [-5, 0].
                        string[] timeZoneString = (getAttribute(nodes[1], "TimeZone") ?? String.Empty).Split(',');
                        if (timeZoneString.Length >= 2)
                        {
                            short[] timeZone = new short[2];
                            try
                            {

                                timeZone[0] = short.Parse(timeZoneString[0].Trim());
                                timeZone[1] = short.Parse(timeZoneString[1].Trim());
                            }
                            catch (ArgumentException)
                            {
                                timeZone[0] = 0;
                                timeZone[1] = 0;
                                fileDate.TimeZone = timeZone;
                            }
                            fileDate.TimeZone = timeZone;
                        }
                    }

                }
                fileDate.Comment = getNodeCommentList(node);
            }
            return fileDate;

        }

        /// <summary>
        /// Loads a _FileVersion rule: the File path plus Level or Version, with Level taking
        /// precedence.
        /// </summary>
        private static _FileVersionElement loadFileVersion(XmlNode node)
        {
            _FileVersionElement fileVersion = null;
            if (node != null)
            {
                fileVersion = new _FileVersionElement();
                XmlNode[] nodes = getElementsList(node, new String[] { "File", "Level", "Version" });
                fileVersion.File = nodes[0] != null ? nodes[0].InnerText : null;
                if (nodes[1] != null)
                    fileVersion.Level = nodes[1].InnerText;
                else if (nodes[2] != null)
                    fileVersion.Version = nodes[2].InnerText;

                fileVersion.Comment = getNodeCommentList(node);
            }
            return fileVersion;
        }

        /// <summary>
        /// Loads a _FileExists rule. The element's text is the path. When its parent is an Or made
        /// up only of _FileExists rules, the comments before that Or are also kept as OrComment.
        /// </summary>
        private static _FileExistsElement loadFileExists(XmlNode node)
        {
            _FileExistsElement fileExist = null;
            if (node != null)
            {
                fileExist = new _FileExistsElement();
                fileExist.File = node.InnerText;
                fileExist.Comment = getNodeCommentList(node);
                if (hasOrNode(node))
                    fileExist.OrComment = getOrNodeCommentList(node);
            }
            return fileExist;
        }

        /// <summary>
        /// Loads a _FreeSpace rule. Space and Operator are kept as raw strings and not converted to
        /// numbers.
        /// </summary>
        private static _FreeSpaceElement loadFreeSpace(XmlNode node)
        {
            _FreeSpaceElement freeSpace = null;
            if (node != null)
            {
                freeSpace = new _FreeSpaceElement();
                XmlNode[] nodes = getElementsList(node, new String[] { "Space", "Operator" });
                freeSpace.DiskSpace = nodes[0] != null ? nodes[0].InnerText : null;
                freeSpace.OperatorFS = nodes[1] != null ? nodes[1].InnerText : null;
                freeSpace.Comment = getNodeCommentList(node);
            }
            return freeSpace;
        }

        /// <summary>
        /// Loads an _HDD rule: Model plus Level or Version, with Level taking precedence.
        /// </summary>
        private static _HDDElement loadHDD(XmlNode node)
        {
            _HDDElement hdd = null;
            if (node != null)
            {
                hdd = new _HDDElement();
                XmlNode[] nodes = getElementsList(node, new String[] { "Model", "Level", "Version" });
                hdd.Model = nodes[0] != null ? nodes[0].InnerText : null;
                if (nodes[1] != null)
                    hdd.Level = nodes[1].InnerText;
                else if (nodes[2] != null)
                    hdd.Version = nodes[2].InnerText;
                hdd.Comment = getNodeCommentList(node);
            }
            return hdd;
        }

        /// <summary>
        /// Loads an _Ioctl rule. Each Device child becomes a DeviceElement, and the array is
        /// trimmed to the number of devices found.
        /// </summary>
        private static _IoctlElement loadIoctl(XmlNode node)
        {
            _IoctlElement ioctl = null;

            if (node != null)
            {
                XmlPackageReader.Logger.Log(Telrevex.Util.Log.Level.Fine, "Loading Ioctl Element...");
                ioctl = new _IoctlElement();
                XmlNodeList childs = node.ChildNodes;
                DeviceElement[] devices = new DeviceElement[childs.Count];
                int i = 0;
                foreach (XmlNode child in childs)
                {
                    if (child.Name.Equals("Device"))
                        devices[i++] = loadDevice(child);
                }
                if (i == childs.Count)
                    ioctl.Devices = devices;
                else
                {
                    ioctl.Devices = new DeviceElement[i];
                    Misc.CopyArray(devices, ioctl.Devices);
                }
                ioctl.Comment = getNodeCommentList(node);
            }
            return ioctl;

        }

        /// <summary>
        /// Builds one device. Type comes from the "type" attribute, matched case-insensitively, and
        /// is left at its default when unknown. Parameter is the element's text.
        /// </summary>
        private static DeviceElement loadDevice(XmlNode node)
        {
            DeviceElement device = null;

            if (node != null)
            {
                device = new DeviceElement();

                try
                {
                    device.Type = (DeviceType)Enum.Parse(typeof(DeviceType), getAttribute(node, "type"), true);
                }
                catch (ArgumentException)
                {
                }

                // Index is -1 when the attribute is absent. Non-numeric text makes Convert.ToInt32
                // throw FormatException, which is not caught here.
                device.Index = (getAttribute(node, "index") != null) ? Convert.ToInt32(getAttribute(node, "index")) : -1;

                device.Parameter = node.InnerText;
            }
            return device;
        }

        /// <summary>
        /// Loads a _MemDetect rule. Size and Operator are kept as raw strings.
        /// </summary>
        private static _MemDetectElement loadMemDetect(XmlNode node)
        {
            _MemDetectElement memory = null;

            if (node != null)
            {
                memory = new _MemDetectElement();
                XmlNode[] nodes = getElementsList(node, new String[] { "Size", "Operator" });
                memory.Memory = nodes[0] != null ? nodes[0].InnerText : null;
                memory.OperatorMD = nodes[1] != null ? nodes[1].InnerText : null;
                memory.Comment = getNodeCommentList(node);

            }

            return memory;
        }

        /// <summary>
        /// Loads an _OpticalDriveDetection rule. Type and DeviceName each collect every matching
        /// child's text.
        /// </summary>
        private static _OpticalDriveDetectionElement loadOpticalDriveDetection(XmlNode node)
        {
            _OpticalDriveDetectionElement optical = null;
            if (node != null)
            {
                optical = new _OpticalDriveDetectionElement();
                optical.DriveType = getTextFromElements(node.ChildNodes, "Type");
                optical.DeviceName = getTextFromElements(node.ChildNodes, "DeviceName");
                optical.Comment = getNodeCommentList(node);
            }
            return optical;
        }

        /// <summary>
        /// Loads an _OS rule. All OS names are upper-cased. For descriptor 229 or 200, short names
        /// are then expanded into full edition names.
        /// </summary>
        private static _OSElement loadOS(XmlNode node)
        {
            _OSElement os = null;
            if (node != null)
            {
                os = new _OSElement();
                os.OsNames = getTextFromElements(node.ChildNodes, "OS");
                int i;
                // getTextFromElements always returns an array here because ChildNodes is never
                // null, so Length is safe to use.
                for (i = 0; i < os.OsNames.Length; i++)
                    if (os.OsNames[i] != os.OsNames[i].ToUpper())
                        os.OsNames[i] = os.OsNames[i].ToUpper();
                ArrayList osList = new ArrayList();
                // Only the listed short forms are expanded, and any other name is dropped. For
                // example, ["2k", "XP.SP2"] becomes "2K", "XP.SP2" after upper-casing, and then
                // W2K-ADVSRV, W2K-SRV, W2K-PRO, WXP-HOME.SP2 and WXP-PRO.SP2. "2K*" and "XP*" are
                // treated the same as "2K.*" and "XP.*".
                if ((pcd.PCDDescriptorVersion == "229" || pcd.PCDDescriptorVersion == "200"))
                {
                    for (i = 0; i < os.OsNames.Length; i++)
                    {
                        if (os.OsNames[i].CompareTo("2K") == 0)
                        {
                            osList.Add("W2K-ADVSRV");
                            osList.Add("W2K-SRV");
                            osList.Add("W2K-PRO");
                        }
                        else if (os.OsNames[i].CompareTo("2K.SP1") == 0)
                        {
                            osList.Add("W2K-ADVSRV.SP1");
                            osList.Add("W2K-SRV.SP1");
                            osList.Add("W2K-PRO.SP1");
                        }
                        else if (os.OsNames[i].CompareTo("2K.SP2") == 0)
                        {
                            osList.Add("W2K-ADVSRV.SP2");
                            osList.Add("W2K-SRV.SP2");
                            osList.Add("W2K-PRO.SP2");
                        }
                        else if (os.OsNames[i].CompareTo("2K.SP3") == 0)
                        {
                            osList.Add("W2K-ADVSRV.SP3");
                            osList.Add("W2K-SRV.SP3");
                            osList.Add("W2K-PRO.SP3");
                        }
                        else if (os.OsNames[i].CompareTo("2K.SP4") == 0)
                        {
                            osList.Add("W2K-ADVSRV.SP4");
                            osList.Add("W2K-SRV.SP4");
                            osList.Add("W2K-PRO.SP4");
                        }
                        else if (os.OsNames[i].CompareTo("2K.*") == 0 || os.OsNames[i].CompareTo("2K*") == 0)
                        {
                            osList.Add("W2K-ADVSRV.*");
                            osList.Add("W2K-SRV.*");
                            osList.Add("W2K-PRO.*");
                        }
                        else if (os.OsNames[i].CompareTo("XP") == 0)
                        {
                            osList.Add("WXP-HOME");
                            osList.Add("WXP-PRO");
                        }
                        else if (os.OsNames[i].CompareTo("XP.SP1") == 0)
                        {
                            osList.Add("WXP-HOME.SP1");
                            osList.Add("WXP-PRO.SP1");
                        }
                        else if (os.OsNames[i].CompareTo("XP.SP2") == 0)
                        {
                            osList.Add("WXP-HOME.SP2");
                            osList.Add("WXP-PRO.SP2");
                        }
                        else if (os.OsNames[i].CompareTo("XP.*") == 0 || os.OsNames[i].CompareTo("XP*") == 0)
                        {
                            osList.Add("WXP-HOME.*");
                            osList.Add("WXP-PRO.*");
                        }
                    }
                    // The expanded list fully replaces the names that were read, so a rule whose
                    // names all fall outside the table ends up with an empty OsNames.
                    os.OsNames = null;
                    os.OsNames = new String[osList.Count];
                    for (int j = 0; j < osList.Count; j++)
                        os.OsNames[j] = osList[j].ToString();
                }
                os.Comment = getNodeCommentList(node);
            }
            return os;
        }

        /// <summary>
        /// Loads a _CPUAddressWidth rule. Only the exact texts "32" and "64" are kept. For example,
        /// ["32", "x64", " 64", "64"] becomes ["32", "64"], because values are not trimmed.
        /// </summary>
        private static _CPUElement loadCPUAddressWidth(XmlNode node)
        {
            _CPUElement osList = null;
            ArrayList _osName = new ArrayList();
            if (node != null)
            {
                osList = new _CPUElement();
                osList.CPUTypes = getTextFromElements(node.ChildNodes, "AddressWidth");
                if (osList.CPUTypes.Length > 0)
                {
                    for (int i = 0; i < osList.CPUTypes.Length; i++)
                    {
                        if (osList.CPUTypes[i] != "32" && osList.CPUTypes[i] != "64")
                        {
                            continue;
                        }
                        _osName.Add(osList.CPUTypes[i]);
                    }
                    osList.CPUTypes = null;
                    osList.CPUTypes = new String[_osName.Count];
                    for (int _i = 0; _i < _osName.Count; _i++)
                        osList.CPUTypes[_i] = _osName[_i].ToString();
                }
                osList.Comment = getNodeCommentList(node);

            }

            return osList;

        }


        /// <summary>
        /// Loads an _OSLang rule. Lang children are parsed as languages, and "*" selects all of
        /// them (see getOsLanguages).
        /// </summary>
        private static _OSLangElement loadOSLang(XmlNode node)
        {
            _OSLangElement os = null;
            if (node != null)
            {
                os = new _OSLangElement();
                os.Langs = getOsLanguages(node.ChildNodes);
                os.Comment = getNodeCommentList(node);
            }
            return os;
        }

        /// <summary>
        /// Loads an _OSNLang rule. Unlike _OSLang, the Lang values stay raw strings and are not
        /// parsed.
        /// </summary>
        private static _OSNLangElement loadOSNLang(XmlNode node)
        {
            _OSNLangElement os = null;
            if (node != null)
            {
                os = new _OSNLangElement();
                os.Langs = getTextFromElements(node.ChildNodes, "Lang");
                os.Comment = getNodeCommentList(node);
            }
            return os;
        }

        /// <summary>
        /// Loads a _PnPID rule. The text is the device id. When the parent Or holds only _PnPID
        /// rules, the comments before that Or are kept as OrComment.
        /// </summary>
        private static _PnPIDElement loadPnPID(XmlNode node)
        {
            _PnPIDElement pnpID = null;
            if (node != null)
            {
                pnpID = new _PnPIDElement();
                pnpID.PnPId = node.InnerText;
                pnpID.Comment = getNodeCommentList(node);
                if (hasOrNode(node))
                    pnpID.OrComment = getOrNodeCommentList(node);
            }
            return pnpID;
        }


        /// <summary>
        /// Loads a _RegistryKey rule, collecting every Key child's text.
        /// </summary>
        private static _RegistryKeyElement loadRegistryKey(XmlNode node)
        {
            _RegistryKeyElement regKey = null;

            if (node != null)
            {
                regKey = new _RegistryKeyElement();
                regKey.Key = getTextFromElements(node.ChildNodes, "Key");
                regKey.Comment = getNodeCommentList(node);
            }

            return regKey;
        }

        /// <summary>
        /// Loads a _RegistryKeyValue rule. The value type comes from the "type" attribute and stays
        /// at its default when unknown. Key and KeyName are read, then exactly one of KeyValue,
        /// Level or Version.
        /// </summary>
        private static _RegistryKeyValueElement loadRegistryKeyValue(XmlNode node)
        {
            _RegistryKeyValueElement regKeyVal = null;

            if (node != null)
            {
                regKeyVal = new _RegistryKeyValueElement();
                try
                {
                    regKeyVal.Type = (KeyType)Enum.Parse(KeyType.REG_BINARY.GetType(), getAttribute(node, "type"), true);
                }
                catch (ArgumentException)
                {
                }

                XmlNode[] nodes = getElementsList(node, new String[] { "Key", "KeyName", "KeyValue", "Level", "Version" });
                regKeyVal.Key = nodes[0] != null ? nodes[0].InnerText : null;
                regKeyVal.KeyName = nodes[1] != null ? nodes[1].InnerText : null;

                // KeyValue is preferred over Level, and Level over Version. Only the first one
                // present is stored, and the rest stay null.
                if (nodes[2] != null)
                    regKeyVal.KeyValue = nodes[2].InnerText;
                else if (nodes[3] != null)
                    regKeyVal.Level = nodes[3].InnerText;
                else if (nodes[4] != null)
                    regKeyVal.Version = nodes[4].InnerText;

                regKeyVal.Comment = getNodeCommentList(node);
            }

            return regKeyVal;
        }

        /// <summary>
        /// Loads a _SupportedSystems rule, collecting every System child's text.
        /// </summary>
        private static _SupportedSystemsElement loadSupportedSystems(XmlNode node)
        {
            _SupportedSystemsElement supSys = null;

            if (node != null)
            {
                supSys = new _SupportedSystemsElement();
                supSys.System = getTextFromElements(node.ChildNodes, "System");
                supSys.Comment = getNodeCommentList(node);
            }

            return supSys;
        }

        /// <summary>
        /// Loads a _SystemVendor rule, collecting every Name child's text.
        /// </summary>
        private static _SystemVendorElement loadSystemVendor(XmlNode node)
        {
            _SystemVendorElement syst = null;
            if (node != null)
            {
                syst = new _SystemVendorElement();
                syst.Name = getTextFromElements(node.ChildNodes, "Name");
                syst.Comment = getNodeCommentList(node);
            }
            return syst;
        }

        #endregion

        /// <summary>
        /// Builds the children of And and Or. Every rule-named node becomes a rule in document
        /// order, and comments, text and unknown elements are skipped. A null list gives null, and
        /// a list with no rules gives an empty RuleList.
        /// </summary>
        private static RuleList loadRuleList(XmlNodeList nodeList)
        {
            if (nodeList != null)
            {
                ArrayList list = new ArrayList();
                foreach (XmlNode node in nodeList)
                    if (isRuleName(node.Name))
                        list.Add(loadRule(node));

                IRule[] rules = list.ToArray(typeof(IRule)) as IRule[];
                return new RuleList(rules);
            }
            else
                return null;
        }

        /// <summary>
        /// Returns only the first rule-named node's rule. Used where the format allows a single
        /// rule: SeverityOverride, DetectInstall, Dependencies and Not.
        /// </summary>
        private static IRule loadRule(XmlNodeList nodeList)
        {
            if (nodeList != null)
            {
                foreach (XmlNode node in nodeList)
                    if (isRuleName(node.Name))
                        return loadRule(node);
            }
            return null;
        }

        /// <summary>
        /// Decides between a logical enclosure and a method rule. Callers pass only names that
        /// passed isRuleName, so the method branch always gets a known method name.
        /// </summary>
        private static IRule loadRule(XmlNode node)
        {
            if (node != null)
                if (isLogicalEnclosureName(node.Name))
                    return loadLogicalEnclosure(node);
                else
                    return loadMethod(node);
            return null;
        }

        /// <summary>
        /// Called only for "And", "Or" or "Not", so the final branch handles Not. And and Or may
        /// hold many rules and recurse through loadRuleList, which allows arbitrary nesting.
        /// </summary>
        private static IRule loadLogicalEnclosure(XmlNode node)
        {
            if (node.Name.Equals("And"))
            {
                AndElement andElem = new AndElement();
                andElem.Rules = loadRuleList(node.ChildNodes);
                andElem.Comment = getNodeCommentList(node);

                return andElem;
            }
            else if (node.Name.Equals("Or"))
            {
                OrElement orElem = new OrElement();
                orElem.Rules = loadRuleList(node.ChildNodes);
                orElem.Comment = getNodeCommentList(node);

                return orElem;
            }
            else // The Not case
            {
                // Not takes a single inner rule: only the first rule child is added, and a Not
                // with no rule children is returned empty.
                NotElement notElem = new NotElement();
                IRule rule = loadRule(node.ChildNodes);
                notElem.Comment = getNodeCommentList(node);
                if (rule != null)
                    notElem.Rules.Add(rule);

                return notElem;
            }

        }

        /// <summary>
        /// Maps each method element name to a case number in loadMethod. It is built lazily on the
        /// first call and then reused by all later loads.
        /// </summary>
        private static Hashtable methodHash;

        /// <summary>
        /// Looks the element name up in methodHash and calls the matching loader. A name missing
        /// from the table returns null.
        /// </summary>
        private static IRule loadMethod(XmlNode node)
        {
            if (methodHash == null)
            {
                // The 24 names and their case numbers must stay in step with the switch below.
                // Adding a rule means adding it here, in the switch and in methodsNames.
                Hashtable t = new Hashtable(48, .50f);
                t.Add("_AddRemovePrograms", 0);
                t.Add("_Bios", 1);
                t.Add("_BiosDate", 2);
                t.Add("_Coreq", 3);
                t.Add("_Driver", 4);
                t.Add("_EmbeddedControllerVersion", 5);
                t.Add("_ExternalDetection", 6);
                t.Add("_FileDate", 7);
                t.Add("_FileVersion", 8);
                t.Add("_FileExists", 9);
                t.Add("_FreeSpace", 10);
                t.Add("_HDD", 11);
                t.Add("_Ioctl", 12);
                t.Add("_MemDetect", 13);
                t.Add("_OpticalDriveDetection", 14);
                t.Add("_OS", 15);
                t.Add("_OSLang", 16);
                t.Add("_OSNLang", 17);
                t.Add("_PnPID", 18);
                t.Add("_RegistryKey", 19);
                t.Add("_RegistryKeyValue", 20);
                t.Add("_SupportedSystems", 21);
                t.Add("_CPUAddressWidth", 22);
                t.Add("_SystemVendor", 23);
                methodHash = t;
            }

            var elementName = node.Name;
            // A missing key gives null from the Hashtable, so the switch is skipped and null is
            // returned.
            object methodIndex = elementName != null ? methodHash[elementName] : null;
            if (methodIndex != null)
            switch((int)methodIndex)
            {
                case 0:  return loadAddRemovePrograms(node);
                case 1:  return loadBios(node);
                case 2:  return loadBiosDate(node);
                case 3:  return loadCoreq(node);
                case 4:  return loadDriver(node);
                case 5:  return loadEmbeddedControllerVersion(node);
                case 6:  return loadExternalDetection(node);                    
                case 7:  return loadFileDate(node);
                case 8:  return loadFileVersion(node);
                case 9:  return loadFileExists(node);
                case 10: return loadFreeSpace(node);
                case 11: return loadHDD(node);                    
                case 12: return loadIoctl(node);
                case 13: return loadMemDetect(node);
                case 14: return loadOpticalDriveDetection(node);
                case 15: return loadOS(node);
                case 16: return loadOSLang(node);
                case 17: return loadOSNLang(node);
                case 18: return loadPnPID(node);
                case 19: return loadRegistryKey(node);
                case 20: return loadRegistryKeyValue(node);
                case 21: return loadSupportedSystems(node);
                case 22: return loadCPUAddressWidth(node);
                case 23: return loadSystemVendor(node);
            }
            return null;
        }

        /// <summary>
        /// Builds one title description. Id is the language from the "id" attribute and stays at
        /// its default when unknown, unlike loadText, loadCmdline and loadURLs, which do not fall
        /// back to EN here either except loadCmdline and loadURLs. Value is the element's full
        /// text.
        /// </summary>
        private static DescElement loadDesc(XmlNode node)
        {
            DescElement desc = null;
            if (node != null)
            {
                desc = new DescElement();
                try
                {
                    desc.Id = (Language)Enum.Parse(Language.EN.GetType(), getAttribute(node, "id"), true);
                }
                catch (ArgumentException)
                {
                }
                desc.Value = node.InnerText;
            }
            return desc;
        }

        /// <summary>
        /// Summary counterpart of loadDesc: the language comes from "id", with no fallback, and the
        /// text goes into Desc.
        /// </summary>
        private static TextElement loadText(XmlNode node)
        {
            TextElement desc = null;
            if (node != null)
            {
                desc = new TextElement();
                try
                {
                    desc.Id = (Language)Enum.Parse(Language.EN.GetType(), getAttribute(node, "id"), true);
                }
                catch (ArgumentException)
                {
                }
                desc.Desc = node.InnerText;
            }
            return desc;
        }

        /// <summary>
        /// Collects every Cmdline child in document order, trimming the array to the number found.
        /// A null list gives null.
        /// </summary>
        private static CmdlineElement[] loadCmdlineList(XmlNodeList childs)
        {
            CmdlineElement[] cmdlines = null;
            if (childs != null)
            {
                CmdlineElement[] cmds = new CmdlineElement[childs.Count];
                int i = 0;
                foreach (XmlNode child in childs)
                {

                    if (child.Name.Equals("Cmdline"))
                        cmds[i++] = loadCmdline(child);
                }
                if (i == childs.Count)
                    cmdlines = cmds;
                else
                {
                    cmdlines = new CmdlineElement[i];
                    Misc.CopyArray(cmds, cmdlines);
                }
            }
            return cmdlines;
        }

        /// <summary>
        /// Builds one command line. Id falls back to EN. UserContext is true only when the
        /// "context" attribute equals "user" in any casing.
        /// </summary>
        private static CmdlineElement loadCmdline(XmlNode node)
        {
            CmdlineElement cmdline = null;
            if (node != null)
            {
                cmdline = new CmdlineElement();
                try
                {
                    cmdline.Id = (Language)Enum.Parse(Language.EN.GetType(), getAttribute(node, "id"), true);
                }
                catch (ArgumentException)
                {
                    cmdline.Id = Language.EN;
                }
                string context = getAttribute(node, "context");
                // Upper-casing first makes "User", "USER" and "user" all match, and a missing
                // attribute gives false.
                if (context != null && context.ToUpper().CompareTo("USER") == 0)
                    cmdline.UserContext = true;
                else
                    cmdline.UserContext = false;
                cmdline.Commad = node.InnerText;
            }
            return cmdline;
        }

        /// <summary>
        /// Builds one INF install command. INFfile and Mfg come from the first matching children,
        /// and every DeviceDesc child's text is collected in order.
        /// </summary>
        private static INFCmdElement loadINFCmd(XmlNode node)
        {
            INFCmdElement infCmd = null;
            if (node != null)
            {
                infCmd = new INFCmdElement();
                XmlNode[] nodes = getElementsList(node, new String[] { "INFfile", "Mfg" });
                try
                {
                    infCmd.Id = (Language)Enum.Parse(Language.EN.GetType(), getAttribute(node, "id"), true);
                }
                catch (ArgumentException)
                {
                    infCmd.Id = Language.EN;
                }
                if (nodes != null)
                {
                    infCmd.INFfile = nodes[0] != null ? nodes[0].InnerText : null;
                    infCmd.MFG = nodes[1] != null ? nodes[1].InnerText : null;
                }
                ArrayList descs = new ArrayList();
                foreach (XmlNode child in node.ChildNodes)
                {
                    if (child.Name.Equals("DeviceDesc"))
                        descs.Add(child.InnerText);
                }
                string[] devDescArr = new String[descs.Count];
                for (int i = 0; i < devDescArr.Length; i++)
                    devDescArr[i] = descs[i] as string;
                infCmd.DeviceDesc = devDescArr;
            }
            return infCmd;
        }

        /// <summary>
        /// Builds a FileList of the given category. Each File child is stored at successive indexes
        /// through FileList's indexer, starting at 0. The default language stays at FileList's own
        /// default when missing or unknown.
        /// </summary>
        private static FileList loadFileList(XmlNode node, FileListType type)
        {
            FileList fileList = null;
            if (node != null)
            {

                fileList = new FileList(type);
                try
                {
                    fileList.Default = (Language)Enum.Parse(Language.EN.GetType(), getAttribute(node, "default"), true);
                }
                catch (ArgumentException)
                {
                }

                int i = 0;
                foreach (XmlNode child in node.ChildNodes)
                    if (String.Compare(child.Name, "File") == 0)
                        fileList[i++] = loadFile(child);
            }
            return fileList;
        }

        /// <summary>
        /// Builds one file entry from its Name, CRC and Size children. IsExist records which of CRC
        /// and Size were present. CRC and Size are only read when a Name child exists.
        /// </summary>
        private static FileElement loadFile(XmlNode node)
        {
            FileElement file = null;
            if (node != null)
            {
                file = new FileElement();
                XmlNode[] nodes = getElementsList(node, new String[] { "Name", "CRC", "Size" });
                try
                {
                    file.Id = (Language)Enum.Parse(Language.EN.GetType(), getAttribute(node, "id"), true);
                }
                catch (ArgumentException)
                {
                }
                file.Name = nodes[0] != null ? nodes[0].InnerText : null;

                // The four cases: CRC and Size gives Exist, Size only gives SizeExist, CRC only
                // gives CRCExist, and neither gives None. An empty Size gives -1. For example,
                // <Size>1024</Size> with no CRC sets Size 1024 and SizeExist.
                if (nodes[0] != null)
                    if (nodes[1] != null && nodes[2] != null)
                    {
                        file.CRC = nodes[1].InnerText;

                        if (nodes[2].InnerText == string.Empty)
                            file.Size = -1;
                        else
                            file.Size = long.Parse(nodes[2].InnerText);

                        file.IsExist = RMLicenseCRCSizeType.Exist;
                    }
                    else if (nodes[1] == null && nodes[2] != null)
                    {
                        if (nodes[2].InnerText == string.Empty)
                            file.Size = -1;
                        else
                            file.Size = long.Parse(nodes[2].InnerText);

                        file.IsExist = RMLicenseCRCSizeType.SizeExist;
                    }
                    else if (nodes[1] != null && nodes[2] == null)
                    {
                        file.CRC = nodes[1].InnerText;
                        file.IsExist = RMLicenseCRCSizeType.CRCExist;
                    }
                    else
                        file.IsExist = RMLicenseCRCSizeType.None;
            }
            return file;
        }

        /// <summary>
        /// Transform the element names list into nodes list.
        /// </summary>
        /// <param name="node">The parent of the nodes.</param>
        /// <param name="elementNames">the element name list.</param>
        /// <returns>The nodes list; an entry is null if the corresponding child can not be found.</returns>
        private static XmlNode[] getElementsList(XmlNode node, String[] elementNames)
        {
            // Each name is matched only against direct children, and the first match wins, so a
            // repeated element after the first is ignored. The cost is names times children.
            XmlNode[] nodes = new XmlNode[elementNames.Length];
            XmlNodeList childs = node.ChildNodes;

            for (int i = 0; i < elementNames.Length; i++)
            {
                for (int j = 0; j < childs.Count; j++)
                {
                    if (elementNames[i].Equals(childs[j].Name))
                    {
                        nodes[i] = childs[j];
                        break;
                    }
                }
            }

            return nodes;
        }

        /// <summary>
        /// Collects comments that follow a Severity element. It walks forward across consecutive
        /// comment siblings and stops at the first node of any other kind. If that node is an
        /// element other than SeverityOverride, the collected comments are discarded, because they
        /// belong to whatever comes next.
        /// </summary>
        private static string[] getSeverityOverrideCommentList(XmlNode node)
        {
            string[] commentList = new String[0];
            ArrayList res = new ArrayList();

            if (node != null)
            {

                while (node.NextSibling != null)
                {
                    node = node.NextSibling;
                    if (node.NodeType == XmlNodeType.Comment)
                        res.Add(node.Value);
                    else
                    {
                        // For example, Severity, <!--a-->, SeverityOverride keeps ["a"], but
                        // Severity, <!--a-->, Vendor keeps nothing. Reaching the end of the
                        // siblings keeps the collected comments.
                        if (node.NodeType == XmlNodeType.Element && node.Name != "SeverityOverride")
                            res = new ArrayList();
                        break;
                    }
                }

                commentList = res.ToArray(typeof(string)) as string[];
            }
            return commentList;
        }

        /// <summary>
        /// Returns the comments placed directly before a node, in document order. The walk goes
        /// backwards and stops at the first sibling that is not a comment. For example,
        /// &lt;!--a--&gt;&lt;!--b--&gt;&lt;_OS&gt; gives ["a", "b"], and
        /// &lt;!--a--&gt;&lt;X/&gt;&lt;_OS&gt; gives []. The result is empty, never null.
        /// </summary>
        private static string[] getNodeCommentList(XmlNode node)
        {
            string[] commentList = new String[0];
            ArrayList res = new ArrayList();

            if (node != null)
            {
                while (node.PreviousSibling != null)
                {
                    node = node.PreviousSibling;
                    if (node.NodeType == XmlNodeType.Comment)
                        res.Add(node.Value);
                    else
                    {
                        break;
                    }
                }
                // The backward walk collects the nearest comment first, so reversing restores
                // reading order.
                res.Reverse();
                commentList = res.ToArray(typeof(string)) as string[];
            }
            return commentList;
        }

        /// <summary>
        /// True only when the parent is an Or whose element children are all _PnPID or all
        /// _FileExists. Any other element, a mix of the two, or a parent that is not Or gives
        /// false. firstElem ends up holding the name of the last element examined by the first
        /// loop.
        /// </summary>
        public static bool hasOrNode(XmlNode node)
        {
            bool ret = true;
            string firstElem = "";
            if (node != null)
                if (node.ParentNode != null)
                {
                    XmlNode parentNode = node.ParentNode;
                    if (parentNode.Name == "Or")
                    {
                        foreach (XmlNode elem in parentNode.ChildNodes)
                            if (elem.NodeType == XmlNodeType.Element)
                            {
                                firstElem = elem.Name;
                                if (elem.Name != "_PnPID" && elem.Name != "_FileExists")
                                {
                                    ret = false;
                                    break;
                                }
                            }

                        // Once the first loop has passed, every element is _PnPID or _FileExists.
                        // For example, for Or(_FileExists, _PnPID), firstElem is "_PnPID", the
                        // check finds _FileExists and the result is false.
                        if (firstElem == "_PnPID")
                        {
                            foreach (XmlNode elem in parentNode.ChildNodes)
                                if (elem.Name != "_PnPID" && elem.NodeType == XmlNodeType.Element)
                                {
                                    ret = false;
                                    break;
                                }
                        }
                        else
                        {
                            foreach (XmlNode elem in parentNode.ChildNodes)
                                if (elem.Name == "_PnPID" && elem.NodeType == XmlNodeType.Element)
                                {
                                    ret = false;
                                    break;
                                }
                        }
                        
                    }
                    else
                        ret = false;
                }
                else
                    ret = false;
            return ret;
        }

        /// <summary>
        /// Returns the comments placed before the node's parent, such as an enclosing Or. An empty
        /// array is returned when there is no node or no parent.
        /// </summary>
        private static string[] getOrNodeCommentList(XmlNode node)
        {
            string[] commentList = new String[0];
            if (node != null)
            {
                XmlNode parentNode = node.ParentNode;
                if (parentNode != null)
                    commentList = getNodeCommentList(parentNode);
            }
            return commentList;
        }

        /// <summary>
        /// Returns the attribute's value, or null when the attribute is absent. Many callers rely
        /// on that null, either to skip a field or to make a parse throw into their catch.
        /// </summary>
        private static string getAttribute(XmlNode node, string attributeName)
        {
            XmlAttributeCollection attrs = node.Attributes;
            if (attrs.GetNamedItem(attributeName) != null)
                return (attrs.GetNamedItem(attributeName).Value);
            else
                return null;
        }

        /// <summary>
        /// Parses a language attribute case-insensitively. EN is returned when the attribute is
        /// absent or names no Language member.
        /// </summary>
        private static Language getLanguageAttribute(XmlNode node, string attributeName)
        {
            string languageName = getAttribute(node, attributeName);
            Language language = Language.EN;

            if (languageName != null)
            {
                try
                {
                    language = (Language)Enum.Parse(language.GetType(), languageName, true);
                }
                catch (ArgumentException)
                {
                }
            }
            return language;
        }

        /// <summary>
        /// True for And, Or, Not and the 24 method names. The match is exact and case-sensitive.
        /// </summary>
        private static bool isRuleName(string elementName)
        {
            return (isLogicalEnclosureName(elementName) || isMethodName(elementName));
        }

        private static bool isLogicalEnclosureName(string elementName)
        {
            foreach (string name in logicalEncNames)
            {
                if (elementName.Equals(name))
                    return true;
            }
            return false;
        }

        private static bool isMethodName(string elementName)
        {
            foreach (string name in methodsNames)
            {
                if (elementName.Equals(name))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Uses DateTime.Parse with the current culture. Any failure, including null text, returns
        /// DateTime's default value (MinValue) instead of throwing.
        /// </summary>
        private static DateTime parseDateString(String dateStr)
        {
            DateTime res = new DateTime();
            try
            {
                res = DateTime.Parse(dateStr);
            }
            catch (Exception)
            {
            }
            return res;
        }

        /// <summary>
        /// Returns the InnerText of every node in the list with the given name, in order. The
        /// result is an empty array when nothing matches and null only when either argument is
        /// null.
        /// </summary>
        private static String[] getTextFromElements(XmlNodeList nodeList, String elementName)
        {
            String[] dateStr = null;

            if (nodeList != null && elementName != null)
            {
                String[] temp = new String[nodeList.Count];
                int i = 0;
                foreach (XmlNode node in nodeList)
                    if (node.Name.CompareTo(elementName) == 0)
                        temp[i++] = node.InnerText;
                if (i == nodeList.Count)
                    dateStr = temp;
                else
                {
                    dateStr = new String[i];
                    Array.Copy(temp, 0, dateStr, 0, i);
                }
            }

            return dateStr;
        }

        /// <summary>
        /// Returns the node's full text, or null for a null node.
        /// </summary>
        private static String getTextFromElement(XmlNode node)
        {
            String str = null;

            if (node != null)
                str = node.InnerText;
            return str;
        }

        /// <summary>
        /// Parses each matching element's text as a language, case-insensitively, and returns the
        /// array trimmed to the filled count. A null list or name gives null.
        /// </summary>
        private static Language[] getLanguageFromElements(XmlNodeList nodeList, String elementName)
        {
            Language[] langs = null;
            if (nodeList != null && elementName != null)
            {
                Language[] tmp = new Language[nodeList.Count];
                int i = 0;
                foreach (XmlNode node in nodeList)
                {
                    if (node.Name.Equals(elementName))
                    {
                        try
                        {
                            tmp[i++] = (Language)Enum.Parse(Language.EN.GetType(), node.InnerText, true);
                        }
                        catch (ArgumentException)
                        {
                        }
                    }
                }
                if (i == nodeList.Count)
                    langs = tmp;
                else
                {
                    langs = new Language[i];
                    for (int j = 0; j < langs.Length; j++)
                        langs[j] = tmp[j];
                }
            }
            return langs;
        }

        /// <summary>
        /// Collects the parsed languages from Lang children, skipping unparseable ones. The first
        /// Lang equal to "*" stops the scan and returns the shared languages array, discarding
        /// anything collected before it.
        /// </summary>
        private static Language[] getOsLanguages(XmlNodeList nodeList)
        {
            string elementName = "Lang";
            Language[] langs = null;
            if (nodeList != null)
            {
                ArrayList list = new ArrayList();
                foreach (XmlNode node in nodeList)
                {
                    if (String.Compare(node.Name, elementName) == 0)
                    {
                        // Returns the static array itself, not a copy, so every "*" rule shares
                        // one instance.
                        if (String.Compare(node.InnerText, "*") == 0)
                            return languages;
                        else
                        {
                            try
                            {
                                Language l = (Language)Enum.Parse(Language.EN.GetType(), node.InnerText, true);
                                list.Add(l);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                langs = list.ToArray(typeof(Language)) as Language[];
            }
            return langs;
        }

    }

}
