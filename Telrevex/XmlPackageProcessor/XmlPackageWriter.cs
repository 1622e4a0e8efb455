/*
 * Serializes an in-memory package descriptor into XML through an XmlTextWriter. Write wraps
 * writePackage in a document start and end, and writePackage emits the Package attributes and
 * child elements in a fixed order. Some of those attributes and children depend on the descriptor
 * version read from PCDDescriptorVersionValue.Instance. Detection and dependency rules form trees:
 * writeRule recurses through logical enclosures, writing their comments before each element, and
 * passes leaves to writeMethod, which picks a per-type writer by ElementName. All state is static
 * and shared by every caller, including the logger, the cached version holder and the flags that
 * scanWow64 and changeMethod use to rewrite paths and registry keys in rule leaves in place.
 */
namespace Telrevex.XmlPackageProcessor
{
	using System;
	using System.Collections;
	using System.Xml;
	using Telrevex.Util;
	using Telrevex.Util.Log;

	/// <summary>
	/// Stateless apart from static fields, so every method is static and the caller owns the
	/// XmlTextWriter and its lifetime.
	/// </summary>
	internal class XmlPackageWriter
	{
		/// <summary>
		/// Starts as a NullLogger so logging calls need no null checks before a real logger is
		/// assigned.
		/// </summary>
		private static ILogger logger = new NullLogger();

		/// <summary>
		/// Shared by every writer method; replacing it affects all later writes in the process.
		/// </summary>
		public static Telrevex.Util.Log.ILogger Logger
		{
			get
			{
				return logger;
			}
			set
			{
				// A null value is rejected with NullReferenceException, which keeps every
				// logger.Log call in this class from dereferencing null.
				if (value == null)
				{
					throw new NullReferenceException("The logger can not be null");
				}
				logger = value;
			}
		}

		/// <summary>
		/// Entry point for a whole document: the writer must be positioned before any content,
		/// because WriteStartDocument emits the XML declaration first and WriteEndDocument closes
		/// any elements still open.
		/// </summary>
		public static void Write(PackageElement package, XmlTextWriter writer)
		{
			logger.Log(Level.Fine, "Saving XML Descriptor");
			
			writer.WriteStartDocument();
			writePackage(package, writer);
			writer.WriteEndDocument();

			logger.Log(Level.Finer, "XML Descriptor saved");
		}

		/// <summary>
		/// Cached version holder, refreshed from the singleton at the start of writePackage and
		/// writeSeverity so that version checks see the current value.
		/// </summary>
		private static PCDDescriptorVersionValue pcd;

		/// <summary>
		/// Writes one Package element and its whole subtree. A null package writes nothing. The
		/// version string decides which optional parts appear: "230X" or "230x" adds priority, URL
		/// and ExtrasImages and drops hide, while only the exact strings "230" and "200" add
		/// Install, ManualInstall and Uninstall. The child order below is the order in the output,
		/// so changing the call order changes the XML.
		/// </summary>
		public static void writePackage(PackageElement package, XmlTextWriter writer)
		{
			pcd = PCDDescriptorVersionValue.Instance;
			if (package != null)
			{
				logger.Log(Level.Finer, "Writing Package Element");

				// Package-level comments go out before the start tag so they sit as sibling
				// comment nodes ahead of Package.
				if (package.Comment != null)
				{
					foreach (string comment in package.Comment)
					{
						writer.WriteComment(comment);
					}
				}

				writer.WriteStartElement("Package");
				writer.WriteAttributeString("name", package.Name);
				// The id is lowercased on output only; the model keeps its original case.
				writer.WriteAttributeString("id", package.Id.ToLower());
				//只有230X版本出现priority属性
				if (pcd.PCDDescriptorVersion == "230X" || pcd.PCDDescriptorVersion == "230x")
					writer.WriteAttributeString("priority", package.Priority);
				writer.WriteAttributeString("version", package.Version);
				//只有非230X版本出现hide属性
				if (pcd.PCDDescriptorVersion != "230X" && pcd.PCDDescriptorVersion != "230x")
					writer.WriteAttributeString("hide", package.Hide.ToString());

				// Each child writer checks its own argument for null, so missing parts are simply
				// skipped.
				writeTitle(package.Title, writer); //TitleElement
				writeDetectVersion(package.DetectVersion, writer); //DetectVersionElement

				writeSummary(package.Summary, writer); //SummaryElement

				//添加URL和ExtrasImages元素
				if (pcd.PCDDescriptorVersion == "230X" || pcd.PCDDescriptorVersion == "230x")
				{
					// Inside a 230X descriptor URL and ExtrasImages fall between Summary and
					// Severity.
					writeURL(package.Url, writer);
					writeExtrasImages(package.ExtrasImages, writer);
				}
				// The SeverityOverride element is passed in only so writeSeverity can decide
				// whether to emit the severity's override comments, which then land between
				// Severity and SeverityOverride.
				writeSeverity(package.Severity, writer, package.SeverityOverride); //SeverityElement

				//添加SeverityOverride元素
				writeSeverityOverride(package.SeverityOverride, writer);

				// Vendor is skipped when its value is only whitespace, e.g. "  " trims to length 0
				// and no Vendor element is written.
				if (package.Vendor != null && package.Vendor.VendorValue.Trim().Length > 0)
					writeVendor(package.Vendor, writer); //VendorElement
				writeExtractCommand(package.ExtractCommand, writer); //ExtractCommandElement
				// ReleaseDate and DiskSpaceNeeded are written only when their text form is
				// non-empty.
				if (package.ReleaseDate != null && package.ReleaseDate.Date.ToString().Length > 0)
					writeReleaseDate(package.ReleaseDate, writer); //ReleaseDateElement
				if (package.DiskSpaceNeeded != null && package.DiskSpaceNeeded.Space.ToString().Length > 0)
					writeDiskSpaceNeeded(package.DiskSpaceNeeded, writer); //DiskSpaceNeededElement
				writeReboot(package.Reboot, writer); //RebootElement
				writeTargetApps(package.TargetApps, writer); //TargetAppsElement
				writePreload(package.Preload, writer);
				//仅230和200版本写Install和Uninstall元素
				if (pcd.PCDDescriptorVersion == "230" || pcd.PCDDescriptorVersion == "200")
				{
					writeInstall(package.Install, writer); //InstallElement
					writeManualInstall(package.ManualInstall, writer);
					writeUnistall(package.Uninstall, writer); //UninstallElement
				}
				writeDetectInstall(package.DetectInstall, writer); //DetectInstallElement
				writeDependencies(package.Dependencies, writer); //DependenciesElement
				writeFiles(package.Files, writer); //FilesElement
				writePublishingInfo(package.PublishingInfo, writer); //PublishingInfoElement

				writer.WriteEndElement();//Package
			}
		}

		/// <summary>
		/// Writes the element named by title.ElementName with a default attribute and one Desc
		/// child per entry, each carrying its id attribute and text.
		/// </summary>
		public static void writeTitle(TitleElement title, XmlTextWriter writer)
		{
			if (title != null)
			{
				logger.Log(Level.Finer, "Writing Title Element");

				writer.WriteStartElement(title.ElementName);
				writer.WriteAttributeString("default", title.Default.ToString());

				foreach (DescElement desc in title.Descs)
				{
					writer.WriteStartElement("Desc");
					writer.WriteAttributeString("id", desc.Id.ToString());
					writer.WriteString(desc.Value);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();//Title
			}
		}

		/// <summary>
		/// Nothing is written unless at least one of the three detection arrays is non-empty. Only
		/// the array that matches Type is written, so with Type File and only registry entries
		/// present the result is an empty DetectVersion element carrying just its type attribute.
		/// All three arrays must be non-null for the length test.
		/// </summary>
		public static void writeDetectVersion(DetectVersionElement detectVersion, XmlTextWriter writer)
		{
			if (detectVersion != null)
			{
				if (detectVersion.DetectFileVersion.Length > 0 || detectVersion.DetectInfVersion.Length > 0 || detectVersion.DetectRegistryVersion.Length > 0)
				{
					logger.Log(Level.Finer, "Writing DetectVersion Element");

					writer.WriteStartElement(detectVersion.ElementName);
					// EnumText.Name supplies the attribute text for the type, not the numeric
					// value of the enum.
					writer.WriteAttributeString("type", EnumText.Name(detectVersion.Type));

					switch (detectVersion.Type)
					{
						case DetectVersionType.File:
							for (int i = 0; i < detectVersion.DetectFileVersion.Length; i++)
							{
								writer.WriteStartElement("File");
								if (detectVersion.DetectFileVersion[i].Redirect != null)
									writer.WriteAttributeString("redirect", detectVersion.DetectFileVersion[i].Redirect);
								writer.WriteString(detectVersion.DetectFileVersion[i].FilePath);
								writer.WriteEndElement();//File
							}
							break;
						case DetectVersionType.Inf:
							for (int i = 0; i < detectVersion.DetectInfVersion.Length; i++)
							{
								writer.WriteStartElement("_PnPID");
								// The PnP id is written as CDATA so its characters are not
								// escaped; XmlTextWriter rejects text containing "]]>" here with
								// an ArgumentException.
								writer.WriteCData(detectVersion.DetectInfVersion[i].PnPID);
								writer.WriteEndElement();//_PnPID
							}
							break;
						case DetectVersionType.Registry:
							for (int i = 0; i < detectVersion.DetectRegistryVersion.Length; i++)
							{
								// Each registry entry becomes a Registry element holding a Key and
								// a ValueName child, in that order.
								writer.WriteStartElement("Registry");
								if (detectVersion.DetectRegistryVersion[i].Redirect != null)
									writer.WriteAttributeString("redirect", detectVersion.DetectRegistryVersion[i].Redirect);

								writer.WriteStartElement("Key");
								writer.WriteString(detectVersion.DetectRegistryVersion[i].Key);
								writer.WriteEndElement();//Key

								writer.WriteStartElement("ValueName");
								writer.WriteString(detectVersion.DetectRegistryVersion[i].ValueName);
								writer.WriteEndElement();//ValueName

								writer.WriteEndElement();//Registry
							}
							break;
					}
					writer.WriteEndElement();//DetectVersion
				}
			}
		}

		/// <summary>
		/// Same shape as writeTitle, but the Desc text comes from TextElement.Desc.
		/// </summary>
		public static void writeSummary(SummaryElement summary, XmlTextWriter writer)
		{
			if (summary != null)
			{
				logger.Log(Level.Finer, "Writing Summary Element");

				writer.WriteStartElement(summary.ElementName);
				writer.WriteAttributeString("default", summary.Default.ToString());

				foreach (TextElement desc in summary.Descs)
				{
					writer.WriteStartElement("Desc");
					writer.WriteAttributeString("id", desc.Id.ToString());
					writer.WriteString(desc.Desc);
					writer.WriteEndElement();//Desc
				}
				writer.WriteEndElement();//Summary
			}
		}

		/// <summary>
		/// In a 230X descriptor this overwrites severity.Type with SeverityType.Extra on the model
		/// itself before writing, so the change is still there after the call returns. The type
		/// attribute is the integer value of the enum, e.g. an enum member with value 3 is written
		/// as "3".
		/// </summary>
		public static void writeSeverity(SeverityElement severity, XmlTextWriter writer, SeverityOverrideElement so)
		{
			pcd = PCDDescriptorVersionValue.Instance;
			if (severity != null && (pcd.PCDDescriptorVersion == "230X" || pcd.PCDDescriptorVersion == "230x"))
				severity.Type = SeverityType.Extra;
			if (severity != null)
			{
				logger.Log(Level.Finer, "Writing Severity Element");

				writer.WriteStartElement(severity.ElementName);
				writer.WriteAttributeString("type", ((int)(severity.Type)).ToString());
				writer.WriteEndElement();//Severity
			}
			// The severity's override comments are written after the Severity element, and only
			// when an override element was passed and both lists exist.
			if (so != null && severity != null && severity.SeverityOverridecomment != null)
			{
				foreach (string comment in severity.SeverityOverridecomment)
				{
					writer.WriteComment(comment);
				}
			}
		}

		/// <summary>
		/// The override's type is written as an integer like Severity's, followed by its rule tree
		/// written through writeRule.
		/// </summary>
		public static void writeSeverityOverride(SeverityOverrideElement so, XmlTextWriter writer)
		{
			if (so != null)
			{
				logger.Log(Level.Finer, "Writing SeverityOverride Element");
				writer.WriteStartElement(so.ElementName);
				writer.WriteAttributeString("type", ((int)(so.Type)).ToString());
				writeRule(so.Rule, writer);
				writer.WriteEndElement();//SeverityOverride;
			}
		}

		public static void writeVendor(VendorElement vendor, XmlTextWriter writer)
		{
			if (vendor != null)
			{
				logger.Log(Level.Finer, "Writing Vendor Element");

				writer.WriteStartElement(vendor.ElementName);
				writer.WriteString(vendor.VendorValue);
				writer.WriteEndElement(); //Vendor
			}
		}

		/// <summary>
		/// ExtractCommand is written even when Command is empty, giving an element with no text.
		/// </summary>
		public static void writeExtractCommand(ExtractCommandElement ec, XmlTextWriter writer)
		{
			if (ec != null)
			{
				logger.Log(Level.Finer, "Writing ExtractCommand Element");

				writer.WriteStartElement(ec.ElementName);
				writer.WriteString(ec.Command);
				writer.WriteEndElement(); //ExtractCommand
			}
		}

		/// <summary>
		/// The date is assembled as zero-padded year-month-day through numberToString, e.g. year 7,
		/// month 3, day 9 gives "0007-03-09".
		/// </summary>
		public static void writeReleaseDate(ReleaseDateElement rd, XmlTextWriter writer)
		{
			if (rd != null)
			{
				logger.Log(Level.Finer, "Writing ReleaseDate Element");

				writer.WriteStartElement(rd.ElementName);
				string date = numberToString(rd.Date.Year, 4);
				date += "-" + numberToString(rd.Date.Month, 2);
				date += "-" + numberToString(rd.Date.Day, 2);
				writer.WriteString(date);
				writer.WriteEndElement();//ReleaseDate
			}
		}

		public static void writeDiskSpaceNeeded(DiskSpaceNeededElement dsn, XmlTextWriter writer)
		{
			if (dsn != null)
			{
				logger.Log(Level.Finer, "Writing DiskSpaceNeeded Element");

				writer.WriteStartElement(dsn.ElementName);
				writer.WriteString(dsn.Space.ToString());
				writer.WriteEndElement();//DiskSpaceNeeded
			}
		}

		/// <summary>
		/// Reboot carries only a numeric type attribute taken from the enum value.
		/// </summary>
		public static void writeReboot(RebootElement reboot, XmlTextWriter writer)
		{
			if (reboot != null)
			{
				logger.Log(Level.Finer, "Writing Reboot Element");

				writer.WriteStartElement(reboot.ElementName);
				writer.WriteAttributeString("type", ((int)(reboot.Type)).ToString());
				writer.WriteEndElement();//Reboot
			}
		}

		/// <summary>
		/// Skipped when there are no names, so an empty TargetApps element is never produced; Names
		/// itself must not be null.
		/// </summary>
		public static void writeTargetApps(TargetAppsElement ta, XmlTextWriter writer)
		{
			if (ta != null && ta.Names.Length > 0)
			{
				logger.Log(Level.Finer, "Writing TargetApps Element");

				writer.WriteStartElement(ta.ElementName);
				foreach (string name in ta.Names)
				{
					writer.WriteStartElement("Name");
					writer.WriteString(name);
					writer.WriteEndElement();
				}
				writer.WriteEndElement(); //TargetApps
			}
		}

		public static void writePreload(PreloadElement preload, XmlTextWriter writer)
		{
			if (preload != null)
			{
				logger.Log(Level.Finer, "Writing Preload Element");

				writer.WriteStartElement(preload.ElementName);
				writer.WriteString(preload.Comment);
				writer.WriteEndElement();//Preload
			}
		}

		/// <summary>
		/// Writes a default attribute, then each image through writeFile with
		/// FileListType.ExtrasImage, which forces both CRC and Size children for each image.
		/// </summary>
		public static void writeExtrasImages(ExtrasImagesElement extras, XmlTextWriter writer)
		{
			if (extras != null)
			{
				logger.Log(Level.Finer, "Writing Extras Images element");

				writer.WriteStartElement(extras.ElementName);
				writer.WriteAttributeString("default", extras.Default.ToString());
				if (extras.ImageFiles != null)
				{
					foreach (FileElement extra in extras.ImageFiles)
						writeFile(extra, FileListType.ExtrasImage, writer);
				}
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Each Desc child is written by writeURLTextElement, which skips null entries.
		/// </summary>
		public static void writeURL(URLElement url, XmlTextWriter writer)
		{
			if (url != null)
			{
				logger.Log(Level.Finer, "Writing URL Element");

				writer.WriteStartElement(url.ElementName);
				writer.WriteAttributeString("default", url.Default.ToString());
				if (url.Descs != null)
				{
					foreach (UrlTextElement text in url.Descs)
						writeURLTextElement(text, writer);
				}
				writer.WriteEndElement();//URL
			}
		}

		public static void writeURLTextElement(UrlTextElement url, XmlTextWriter writer)
		{
			if (url != null)
			{
				writer.WriteStartElement("Desc");
				writer.WriteAttributeString("id", url.Id.ToString());
				writer.WriteString(url.Desc);
				writer.WriteEndElement();//Desc
			}
		}

		/// <summary>
		/// Skipped entirely when there is no command line, so a ManualInstall element always has at
		/// least one Cmdline child.
		/// </summary>
		public static void writeManualInstall(ManualInstallElement manualInstall, XmlTextWriter writer)
		{
			if (manualInstall != null && manualInstall.Cmdline != null && manualInstall.Cmdline.Length != 0)
			{
				logger.Log(Level.Finer, "Writing ManualInstall Element");

				writer.WriteStartElement(manualInstall.ElementName);
				writer.WriteAttributeString("type", EnumText.Name(manualInstall.Type));
				writer.WriteAttributeString("default", manualInstall.Default.ToString());
				foreach (CmdlineElement cmdline in manualInstall.Cmdline)
					writeCmdLine(cmdline, writer);
				writer.WriteEndElement();//ManualInstall
			}
		}
		/// <summary>
		/// Exactly one of the rcfailure and rc attributes is written, depending on ReturnType;
		/// other return types write neither.
		/// </summary>
		public static void writeInstall(InstallElement install, XmlTextWriter writer)
		{
			if (install != null)
			{
				logger.Log(Level.Finer, "Writing Install Element");

				writer.WriteStartElement(install.ElementName);
				if (install.ReturnType == ReturnCodeType.rcfailure)
					writer.WriteAttributeString("rcfailure", install.RCfailure);
				else if (install.ReturnType == ReturnCodeType.rc)
					writer.WriteAttributeString("rc", install.RC);
				writer.WriteAttributeString("type", EnumText.Name(install.Type));
				writer.WriteAttributeString("default", install.Default.ToString());

				//这里读取的也有可能是标签"INFCmd"代表安装驱动。
				if (install.Cmdline != null)
				{
					foreach (CmdlineElement cmdline in install.Cmdline)
						writeCmdLine(cmdline, writer);
				}
				else if (install.INFCmd != null)
				{
					foreach (INFCmdElement infcmd in install.INFCmd)
						writeINFCmd(infcmd, writer);
				}

				writer.WriteEndElement();//Install
			}
		}

		/// <summary>
		/// Uses the first non-null source among Cmdline, PNPID and Command, in that order. When the
		/// chosen array is empty the Uninstall element is written with no attributes or children,
		/// and the later sources are not consulted.
		/// </summary>
		public static void writeUnistall(UninstallElement uninstall, XmlTextWriter writer)
		{
			if (uninstall != null)
			{
				logger.Log(Level.Finer, "Writing Uninstall Element");

				writer.WriteStartElement(uninstall.ElementName);
				if (uninstall.Cmdline != null)
				{
					if (uninstall.Cmdline.Length != 0)
					{
						writer.WriteAttributeString("rc", uninstall.RC);
						// The type attribute here comes from the enum's ToString, not
						// EnumText.Name as in writeInstall.
						writer.WriteAttributeString("type", uninstall.Type.ToString());
						// The default attribute is left out when the language is
						// Language.NULLTYPE, and only the Cmdline branch writes it at all.
						if (uninstall.Default != Language.NULLTYPE)
							writer.WriteAttributeString("default", uninstall.Default.ToString());
						foreach (CmdlineElement cmdline in uninstall.Cmdline)
							writeCmdLine(cmdline, writer);
					}
				}
				else if (uninstall.PNPID != null)
				{
					if (uninstall.PNPID.Length != 0)
					{
						writer.WriteAttributeString("rc", uninstall.RC);
						writer.WriteAttributeString("type", uninstall.Type.ToString());
						foreach (string pnpid in uninstall.PNPID)
						{
							writer.WriteStartElement("PnPID");
							// Each PnP id goes into its own PnPID element as CDATA.
							writer.WriteCData(pnpid);
							writer.WriteEndElement();//PnPID
						}
					}
				}
				else if (uninstall.Command != null)
				{
					if (uninstall.Command.Length != 0)
					{
						writer.WriteAttributeString("rc", uninstall.RC);
						writer.WriteAttributeString("type", uninstall.Type.ToString());
						foreach (string command in uninstall.Command)
							writeElementText("Command", command, writer);
					}
				}
				writer.WriteEndElement();//Uninstall
			}
		}

		/// <summary>
		/// Comments go before the element, then the rule tree is nested inside it through
		/// writeRule.
		/// </summary>
		public static void writeDetectInstall(DetectInstallElement di, XmlTextWriter writer)
		{
			if (di != null)
			{
				logger.Log(Level.Finer, "Writing DetectInstall Element");

				//添加该自动生成的描述性注释
				if (di.Comment != null)
				{
					foreach (string comment in di.Comment)
					{
						writer.WriteComment(comment);
					}
				}

				writer.WriteStartElement(di.ElementName);
				writeRule(di.Rule, writer);
				writer.WriteEndElement();//DetectInstall
			}
		}

		public static void writeDependencies(DependenciesElement dependencies, XmlTextWriter writer)
		{
			if (dependencies != null)
			{
				logger.Log(Level.Finer, "Writing Dependencies Element");

				//添加该自动生成的描述性注释
				if (dependencies.Comment != null)
				{
					foreach (string comment in dependencies.Comment)
					{
						writer.WriteComment(comment);
					}
				}

				writer.WriteStartElement(dependencies.ElementName);
				writeRule(dependencies.Rule, writer);
				writer.WriteEndElement();//Dependencies
			}
		}

		/// <summary>
		/// The Files element is always written for a non-null FilesElement, even when every list is
		/// empty. writeFileList skips any list that is null or empty, so the order of output lists
		/// is Installers, Readmes, Licenses, Externals.
		/// </summary>
		public static void writeFiles(FilesElement files, XmlTextWriter writer)
		{
			if (files != null)
			{
				logger.Log(Level.Finer, "Writing Files Element");

				writer.WriteStartElement(files.ElementName);
				if (files.Installers != null && files.Installers.Count > 0
					|| files.Readmes != null && files.Readmes.Count > 0
					|| files.Licenses != null && files.Licenses.Count > 0
					|| files.Externals != null && files.Externals.Count > 0)
				{
					writeFileList(files.Installers, writer);
					writeFileList(files.Readmes, writer);
					writeFileList(files.Licenses, writer);
					writeFileList(files.Externals, writer);
				}
				writer.WriteEndElement();//Files
			}
		}

		/// <summary>
		/// The three wrapper elements are written even when their arrays are null, giving empty
		/// MTMs, OSs or OSLangs elements.
		/// </summary>
		public static void writePublishingInfo(PublishingInfoElement pi, XmlTextWriter writer)
		{
			if (pi != null)
			{
				logger.Log(Level.Finer, "Writing PublishingInfo Element");

				writer.WriteStartElement(pi.ElementName);

				writer.WriteStartElement("MTMs");
				if (pi != null)
					writeElementsTexts("MTM", pi.MTMs, writer);
				writer.WriteEndElement();//MTMs

				writer.WriteStartElement("OSs");
				if (pi != null)
					writeElementsTexts("OS", pi.OSs, writer);
				writer.WriteEndElement();//OSs

				writer.WriteStartElement("OSLangs");
				if (pi != null)
					writeLanguages(pi.OSLangs, "OSLang", writer);
				writer.WriteEndElement();//OSLangs

				writer.WriteEndElement();//PublishingInfo
			}
		}

		/// <summary>
		/// This and the following rule-leaf writers share one shape: leaf comments first, then an
		/// element named by ElementName with its child values.
		/// </summary>
		public static void writeAddRemovePrograms(_AddRemoveProgramsElement addRemovePrograms, XmlTextWriter writer)
		{
			if (addRemovePrograms != null)
			{
				if (addRemovePrograms.Comment != null)
				{
					foreach (string _comment in addRemovePrograms.Comment)
						writer.WriteComment(_comment);
				}
				writer.WriteStartElement(addRemovePrograms.ElementName);
				writeElementsTexts("Id", addRemovePrograms.Id, writer);
				writer.WriteEndElement();//_AddRemovePrograms
			}
		}
		public static void writeBios(_BiosElement bios, XmlTextWriter writer)
		{
			if (bios != null)
			{
				if (bios.Comment != null)
				{
					foreach (string _comment in bios.Comment)
						writer.WriteComment(_comment);
				}
				writer.WriteStartElement(bios.ElementName);
				if (bios.Level != null)
					writeElementsTexts("Level", bios.Level, writer);
				writer.WriteEndElement();//_Bios
			}
		}
		/// <summary>
		/// Each date is formatted as yyyy-MM-dd in its own Date child.
		/// </summary>
		public static void writeBiosDate(_BiosDateElement biosDate, XmlTextWriter writer)
		{
			if (biosDate != null)
			{
				if (biosDate.Comment != null)
				{
					foreach (string _comment in biosDate.Comment)
						writer.WriteComment(_comment);
				}
				writer.WriteStartElement(biosDate.ElementName);

				if (biosDate.Date != null)
				{
					foreach (DateTime date in biosDate.Date)
					{
						writer.WriteStartElement("Date");
						writer.WriteString(date.ToString("yyyy-MM-dd"));
						writer.WriteEndElement();//Date
					}
				}
				writer.WriteEndElement();//_BiosDate
			}
		}
		public static void writeCoreq(_CoreqElement coreq, XmlTextWriter writer)
		{
			if (coreq != null)
			{
				if (coreq.Comment != null)
				{
					foreach (string _comment in coreq.Comment)
						writer.WriteComment(_comment);
				}
				writer.WriteStartElement(coreq.ElementName);
				writer.WriteAttributeString("name", coreq.Name);
				// Level wins over Version; when both are null only the name attribute is written.
				if (coreq.Level != null)
					writeElementText("Level", coreq.Level, writer);
				else if (coreq.Version != null)
					writeElementText("Version", coreq.Version, writer);
				writer.WriteEndElement();//_Coreq
			}
		}
		public static void writeDriver(_DriverElement driver, XmlTextWriter writer)
		{
			if (driver != null)
			{
				if (driver.Comment != null)
				{
					foreach (string _comment in driver.Comment)
						writer.WriteComment(_comment);
				}
				writer.WriteStartElement(driver.ElementName);
				// ServiceName wins over File, and Level wins over Version, so each driver rule
				// yields at most one of each pair.
				if (driver.ServiceName != null)
					writeElementText("ServiceName", driver.ServiceName, writer);
				else if (driver.File != null)
					writeElementText("File", driver.File, writer);
				// Date is written only when HasDate is set, which lets a default DateTime stay out
				// of the XML.
				if (driver.HasDate)
					writeElementText("Date", driver.Date.ToString("yyyy-MM-dd"), writer);
				if (driver.Level != null)
					writeElementText("Level", driver.Level, writer);
				else if (driver.Version != null)
					writeElementText("Version", driver.Version, writer);

				writer.WriteEndElement();//_Driver
			}
		}
		public static void writeEmbeddedControllerVersion(_EmbeddedControllerVersionElement ecv, XmlTextWriter writer)
		{
			if (ecv != null)
			{
				if (ecv.Comment != null)
				{
					foreach (string _comment in ecv.Comment)
						writer.WriteComment(_comment);
				}
				writer.WriteStartElement(ecv.ElementName);
				// Unlike the driver rule, Level and Version are both written when both are
				// present.
				if (ecv.Level != null)
					writeElementsTexts("Level", ecv.Level, writer);
				if (ecv.Version != null)
					writeElementsTexts("Version", ecv.Version, writer);
				writer.WriteEndElement();//_EmbeddedControllerVersion
			}
		}
		public static void writeExternalDetection(_ExternalDetectionElement externalDetection, XmlTextWriter writer)
		{
			if (externalDetection != null)
			{
				if (externalDetection.Comment != null)
				{
					foreach (string _comment in externalDetection.Comment)
						writer.WriteComment(_comment);
				}
				writer.WriteStartElement(externalDetection.ElementName);
				writer.WriteAttributeString("rc", externalDetection.RC);
				writer.WriteString(externalDetection.Value);
				writer.WriteEndElement();//_ExternalDetection
			}
		}
		/// <summary>
		/// Writes File, a Date element whose text and TimeZone attribute depend on the operator,
		/// then Operator. Any time zone outside -12 to 13 is written as "0".
		/// </summary>
		public static void writeFileDate(_FileDateElement fileDate, XmlTextWriter writer)
		{
			if (fileDate != null)
			{
				if (fileDate.Comment != null)
				{
					foreach (string _comment in fileDate.Comment)
					{
						writer.WriteComment(_comment);
					}
				}

				DateTime[] dates = fileDate.Date;
				short[] TimeZone = fileDate.TimeZone;
				writer.WriteStartElement(fileDate.ElementName);
				writeElementText("File", fileDate.File, writer);
				writer.WriteStartElement("Date");
				string strTimeZone;

				// For any operator other than "BT" only the first date and zone are used, so
				// TimeZone and dates need at least one entry.
				if (StringUtilities.Compare(fileDate.OperatorDT, "BT", true) == false)
				{
					if (TimeZone[0] >= -12 && TimeZone[0] <= 13)
						writer.WriteAttributeString("TimeZone", TimeZone[0].ToString());
					else
						writer.WriteAttributeString("TimeZone", "0");
					writer.WriteString(getDateString(dates[0]));
				}
				else
				{
					// The "BT" branch reads two zones and two dates, so both arrays need at least
					// two entries. For example zones 8 and 20 give the attribute "8, 0", and the
					// two dates are joined with ", " in unpadded form.
					strTimeZone = "";
					if (TimeZone[0] >= -12 && TimeZone[0] <= 13)
						strTimeZone += TimeZone[0].ToString();
					else
						strTimeZone += "0";
					strTimeZone += ", ";
					if (TimeZone[1] >= -12 && TimeZone[1] <= 13)
						strTimeZone += TimeZone[1].ToString();
					else
						strTimeZone += "0";
					writer.WriteAttributeString("TimeZone", strTimeZone);
					writer.WriteString(getDateString(dates[0]) + ", " + getDateString(dates[1]));
				}
				writer.WriteEndElement();//Date
				// Operator is written after Date, and is skipped when OperatorDT is null.
				if (fileDate.OperatorDT != null)
					writeElementText("Operator", fileDate.OperatorDT, writer);

				writer.WriteEndElement();//_FileDate
			}
		}
		public static void writeFileVersion(_FileVersionElement fileVersion, XmlTextWriter writer)
		{
			if (fileVersion != null)
			{
				if (fileVersion.Comment != null)
				{
					foreach (string _comment in fileVersion.Comment)
						writer.WriteComment(_comment);
				}
				writer.WriteStartElement(fileVersion.ElementName);
				writeElementText("File", fileVersion.File, writer);
				// Level wins over Version, as in the other version-bearing rules.
				if (fileVersion.Level != null)
					writeElementText("Level", fileVersion.Level, writer);
				else if (fileVersion.Version != null)
					writeElementText("Version", fileVersion.Version, writer);
				writer.WriteEndElement();//_FileVersion
			}
		}
		public static void writeFileExists(_FileExistsElement fileExists, XmlTextWriter writer)
		{
			if (fileExists != null)
			{
				if (fileExists.Comment != null)
				{
					foreach (string _comment in fileExists.Comment)
						writer.WriteComment(_comment);
				}
				writer.WriteStartElement(fileExists.ElementName);
				writer.WriteString(fileExists.File);
				writer.WriteEndElement();//_FileExists
			}
		}
		public static void writeFreeSpace(_FreeSpaceElement freeSpace, XmlTextWriter writer)
		{
			if (freeSpace != null)
			{
				if (freeSpace.Comment != null)
				{
					foreach (string _comment in freeSpace.Comment)
						writer.WriteComment(_comment);
				}
				writer.WriteStartElement(freeSpace.ElementName);
				// Space is optional, but Operator is always written.
				if (freeSpace.DiskSpace != null)
					writeElementText("Space", freeSpace.DiskSpace, writer);
				writeElementText("Operator", freeSpace.OperatorFS, writer);
				writer.WriteEndElement();//_FreeSpace
			}
		}
		public static void writeHDD(_HDDElement hDD, XmlTextWriter writer)
		{
			if (hDD != null)
			{
				if (hDD.Comment != null)
				{
					foreach (string _comment in hDD.Comment)
						writer.WriteComment(_comment);
				}
				writer.WriteStartElement(hDD.ElementName);
				writeElementText("Model", hDD.Model, writer);
				if (hDD.Level != null)
					writeElementText("Level", hDD.Level, writer);
				else if (hDD.Version != null)
					writeElementText("Version", hDD.Version, writer);
				writer.WriteEndElement();//_HDD
			}
		}
		public static void writeIoctl(_IoctlElement ioctl, XmlTextWriter writer)
		{
			if (ioctl != null)
			{
				logger.Log(Level.Finer, "Writing Ioctl Element");

				if (ioctl.Comment != null)
				{
					foreach (string _comment in ioctl.Comment)
						writer.WriteComment(_comment);
				}
				writer.WriteStartElement(ioctl.ElementName);
				// Each Device gets a type attribute, an index attribute only when HasIndex is set,
				// and its parameter as text.
				foreach (DeviceElement d in ioctl.Devices)
				{
					writer.WriteStartElement("Device");
					writer.WriteAttributeString("type", d.Type.ToString());
					if (d.HasIndex)
						writer.WriteAttributeString("index", d.Index.ToString());
					writer.WriteString(d.Parameter);
					writer.WriteEndElement();//Device
				}
				writer.WriteEndElement();//_Ioctl
			}
		}
		public static void writeMemDetect(_MemDetectElement memDetect, XmlTextWriter writer)
		{
			if (memDetect != null)
			{
				if (memDetect.Comment != null)
				{
					foreach (string _comment in memDetect.Comment)
						writer.WriteComment(_comment);
				}
				writer.WriteStartElement(memDetect.ElementName);
				if (memDetect.Memory != null)
					writeElementText("Size", memDetect.Memory, writer);
				writeElementText("Operator", memDetect.OperatorMD, writer);
				writer.WriteEndElement();//_MemDetect
			}
		}
		public static void writeOpticalDriveDetection(_OpticalDriveDetectionElement odd, XmlTextWriter writer)
		{
			if (odd != null)
			{
				if (odd.Comment != null)
				{
					foreach (string _comment in odd.Comment)
						writer.WriteComment(_comment);
				}
				writer.WriteStartElement(odd.ElementName);
				if (odd.DriveType != null)
					writeElementsTexts("Type", odd.DriveType, writer);
				if (odd.DeviceName != null)
					writeElementsTexts("DeviceName", odd.DeviceName, writer);
				writer.WriteEndElement();//_OpticalDriveDetection
			}
		}
		public static void writeCPUAddressWidth(_CPUElement cpuArchitecture, XmlTextWriter writer)
		{
			if (cpuArchitecture != null)
			{
				if (cpuArchitecture.Comment != null)
				{
					foreach (string _comment in cpuArchitecture.Comment)
						writer.WriteComment(_comment);
				}
				writer.WriteStartElement(cpuArchitecture.ElementName);
				writeElementsTexts("AddressWidth", cpuArchitecture.CPUTypes, writer);
				writer.WriteEndElement();//_CPUAddressWidth
			}
		}
		public static void writeOS(_OSElement oS, XmlTextWriter writer)
		{
			if (oS != null)
			{
				if (oS.Comment != null)
				{
					foreach (string _comment in oS.Comment)
						writer.WriteComment(_comment);
				}
				writer.WriteStartElement(oS.ElementName);
				writeElementsTexts("OS", oS.OsNames, writer);
				writer.WriteEndElement();//_OS
			}
		}
		public static void writeOSLang(_OSLangElement oSLang, XmlTextWriter writer)
		{
			if (oSLang != null)
			{
				if (oSLang.Comment != null)
				{
					foreach (string _comment in oSLang.Comment)
						writer.WriteComment(_comment);
				}
				writer.WriteStartElement(oSLang.ElementName);
				// Languages are written from the Language enum's ToString, whereas writeOSNLang
				// writes plain strings.
				foreach (Language l in oSLang.Langs)
				{
					writeElementText("Lang", l.ToString(), writer);
				}
				writer.WriteEndElement();//_OSLang
			}
		}
		public static void writeOSNLang(_OSNLangElement oSNLang, XmlTextWriter writer)
		{
			if (oSNLang != null)
			{
				if (oSNLang.Comment != null)
				{
					foreach (string _comment in oSNLang.Comment)
						writer.WriteComment(_comment);
				}
				writer.WriteStartElement(oSNLang.ElementName);
				foreach (string l in oSNLang.Langs)
				{
					writeElementText("Lang", l.ToString(), writer);
				}
				writer.WriteEndElement();//_OSNLang
			}
		}
		public static void writePnPID(_PnPIDElement pnPID, XmlTextWriter writer)
		{
			if (pnPID != null)
			{
				if (pnPID.Comment != null)
				{
					foreach (string _comment in pnPID.Comment)
						writer.WriteComment(_comment);
				}
				writer.WriteStartElement(pnPID.ElementName);
				// Written as CDATA, so the same "]]>" restriction as in writeDetectVersion
				// applies.
				writer.WriteCData(pnPID.PnPId);
				writer.WriteEndElement();//_PnPID
			}
		}
		public static void writeRegistryKey(_RegistryKeyElement registryKey, XmlTextWriter writer)
		{
			if (registryKey != null)
			{

				if (registryKey.Comment != null)
				{
					foreach (string _comment in registryKey.Comment)
						writer.WriteComment(_comment);
				}
				writer.WriteStartElement(registryKey.ElementName);
				writeElementsTexts("Key", registryKey.Key, writer);
				writer.WriteEndElement();//_RegistryKey
			}
		}
		public static void writeRegistryKeyValue(_RegistryKeyValueElement registryKeyValue, XmlTextWriter writer)
		{
			if (registryKeyValue != null)
			{
				if (registryKeyValue.Comment != null)
				{
					foreach (string _comment in registryKeyValue.Comment)
						writer.WriteComment(_comment);
				}
				writer.WriteStartElement(registryKeyValue.ElementName);
				writer.WriteAttributeString("type", EnumText.Name(registryKeyValue.Type));
				writeElementText("Key", registryKeyValue.Key, writer);
				writeElementText("KeyName", registryKeyValue.KeyName, writer);
				// Only one of KeyValue, Level and Version is written, chosen in that order of
				// precedence.
				if (registryKeyValue.KeyValue != null)
					writeElementText("KeyValue", registryKeyValue.KeyValue, writer);
				else if (registryKeyValue.Level != null)
					writeElementText("Level", registryKeyValue.Level, writer);
				else if (registryKeyValue.Version != null)
					writeElementText("Version", registryKeyValue.Version, writer);

				writer.WriteEndElement();//_RegistryKeyValue
			}
		}
		public static void writeSupportedSystems(_SupportedSystemsElement supportedSystems, XmlTextWriter writer)
		{
			if (supportedSystems != null)
			{
				if (supportedSystems.Comment != null)
				{
					foreach (string _comment in supportedSystems.Comment)
						writer.WriteComment(_comment);
				}
				writer.WriteStartElement(supportedSystems.ElementName);
				writeElementsTexts("System", supportedSystems.System, writer);
				writer.WriteEndElement();//_SupportedSystems
			}
		}
		public static void writeSystemVendor(_SystemVendorElement systemVendor, XmlTextWriter writer)
		{
			if (systemVendor != null)
			{
				if (systemVendor.Comment != null)
				{
					foreach (string _comment in systemVendor.Comment)
						writer.WriteComment(_comment);
				}
				writer.WriteStartElement(systemVendor.ElementName);
				writeElementsTexts("Name", systemVendor.Name, writer);
				writer.WriteEndElement();//_SystemVendor
			}
		}

		/// <summary>
		/// The element name comes from EnumText.Name of the list type, and only License and Readme
		/// lists carry a default attribute.
		/// </summary>
		private static void writeFileList(FileList list, XmlTextWriter writer)
		{
			if (list != null && list.Count > 0)
			{
				writer.WriteStartElement(EnumText.Name(list.Type));
				if (list.Type == FileListType.License || list.Type == FileListType.Readme)
					writer.WriteAttributeString("default", list.Default.ToString());

				foreach (FileElement file in list)
					writeFile(file, list.Type, writer);
				writer.WriteEndElement();//type
			}
		}

		/// <summary>
		/// Writes one file entry: an id attribute for License, Readme and ExtrasImage lists, the
		/// lowercased name, then CRC and/or Size according to IsExist.
		/// </summary>
		public static void writeFile(FileElement file, FileListType listType, XmlTextWriter writer)
		{
			if (file != null)
			{
				writer.WriteStartElement(file.ElementName);

				if (listType == FileListType.License
					|| listType == FileListType.Readme
					|| listType == FileListType.ExtrasImage)
					writer.WriteAttributeString("id", file.Id.ToString());

				writer.WriteStartElement("Name");
				writer.WriteString(file.Name.ToLower());
				writer.WriteEndElement();//Name

				// For Installer, External and ExtrasImage lists, IsExist is set to Exist on the
				// model itself, so those entries always get both CRC and Size, whatever value
				// IsExist had before.
				if (listType == FileListType.Installer
					|| listType == FileListType.External
					|| listType == FileListType.ExtrasImage)
					file.IsExist = RMLicenseCRCSizeType.Exist;

				switch (file.IsExist)
				{
					case RMLicenseCRCSizeType.None:
						break;
					case RMLicenseCRCSizeType.CRCExist:
						writer.WriteStartElement("CRC");
						writer.WriteString(file.CRC);
						writer.WriteEndElement();//CRC
						break;
					case RMLicenseCRCSizeType.SizeExist:
						writer.WriteStartElement("Size");
						// A Size of -1 produces an empty Size element instead of the text "-1".
						if (file.Size != -1)
						{
							writer.WriteString(file.Size.ToString());
							writer.WriteEndElement();//Size
						}
						else
							writer.WriteEndElement();
						break;
					case RMLicenseCRCSizeType.Exist:
						writer.WriteStartElement("CRC");
						writer.WriteString(file.CRC);
						writer.WriteEndElement();//CRC

						writer.WriteStartElement("Size");
						if (file.Size != -1)
						{
							writer.WriteString(file.Size.ToString());
							writer.WriteEndElement();//Size
						}
						else
							writer.WriteEndElement();
						break;
				}

				writer.WriteEndElement();//file
			}
		}

		/// <summary>
		/// Shared state for scanWow64 and changeMethod. The flags are static and carry over between
		/// sibling rules and between separate scans, so their values depend on the order in which
		/// rules are visited.
		/// </summary>
		static bool canChange = false,
					hasOr = false,
					hasCpu = false,
					hasOther = false,
					hasFileExists = false;


		/// <summary>
		/// Resets the flags at the start of each And group and turns rewriting back on.
		/// </summary>
		static void setValue()
		{
			canChange = true;
			hasOr = false;
			hasCpu = false;
			hasOther = false;
			hasFileExists = false;
		}

		/// <summary>
		/// Walks a rule tree depth-first. At an And, the flags are reset and the direct children
		/// are scanned: an Or child sets hasOr, several detection leaves set hasOther, and a
		/// _CPUAddressWidth with exactly one entry "64" sets hasCpu. Rewriting is then switched off
		/// when hasCpu and hasOther are set without hasOr. At an Or inside such a group, where
		/// hasCpu and hasOr are set, a direct _FileExists child switches rewriting off. Leaf rules
		/// get the current canChange value through changeMethod.
		/// </summary>
		static void scanWow64(IRule rule)
		{
			if (rule != null)
			{
				if (rule.RuleType == RuleType.Logical && ((ILogicalEnclosure)rule).Rules != null)
				{
					if (rule is OrElement && hasCpu && hasOr)
					{
						for (int i = 0; i < ((ILogicalEnclosure)rule).Rules.Count; i++)
						{
							IRule irule = ((ILogicalEnclosure)rule).Rules[i];
							string ruleName = ((IRule)irule).ElementName;

							// hasFileExists is not cleared here, only in setValue, so a match
							// found under one Or stays set for later Or elements until the next
							// And.
							if (ruleName == "_FileExists")
								hasFileExists = true;
						}
						if (hasCpu && hasOr && hasFileExists)
							canChange = false;
						else
							canChange = true;
					}

					if (rule is AndElement)
					{
						setValue();

						for (int i = 0; i < ((ILogicalEnclosure)rule).Rules.Count; i++)
						{
							IRule irule = ((ILogicalEnclosure)rule).Rules[i];

							string ruleName = ((IRule)irule).ElementName;

							switch (ruleName)
							{
								case "Or":
									hasOr = true;
									break;
								case "_ExternalDetection":
									hasOther = true;
									break;
								case "_Driver":
									hasOther = true;
									break;
								case "_FileDate":
									hasOther = true;
									break;
								case "_FileVersion":
									hasOther = true;
									break;
								case "_RegistryKey":
									hasOther = true;
									break;
								case "_RegistryKeyValue":
									hasOther = true;
									break;
								case "_CPUAddressWidth":
									// A later _CPUAddressWidth child overrides an earlier one,
									// because hasCpu is assigned rather than only set to true.
									if (((_CPUElement)irule).CPUTypes.Length == 1 && ((_CPUElement)irule).CPUTypes[0] == "64")
										hasCpu = true;
									else
										hasCpu = false;
									break;
							}
						}
						if (hasCpu && hasOther && !hasOr)
							canChange = false;
						else
							canChange = true;
					}
					// Recursion happens after the flags for this level are computed, so the
					// children see this level's canChange value until a nested And or Or changes
					// it.
					foreach (IRule rul in ((ILogicalEnclosure)rule).Rules)
						scanWow64(rul);
				}
				else
					changeMethod(rule, canChange);
			}
		}

		/// <summary>
		/// Rewrites the path or key of a leaf rule in place when canChange is set. File-based rules
		/// pass their path through Wow6432.driverRedirection and then programRedirection. Registry
		/// rules pass each key through registryRedirection. Other rule names are left unchanged.
		/// </summary>
		static void changeMethod(IRule rule, bool canChange)
		{
			if (canChange)
			{
				switch (rule.ElementName)
				{
					case "_Driver":
						string _driver = ((_DriverElement)rule).File;
						_driver = Wow6432.driverRedirection(_driver);
						((_DriverElement)rule).File = Wow6432.programRedirection(_driver);
						break;
					case "_ExternalDetection":
						string _externalDetection = ((_ExternalDetectionElement)rule).Value;
						_externalDetection = Wow6432.driverRedirection(_externalDetection);
						((_ExternalDetectionElement)rule).Value = Wow6432.programRedirection(_externalDetection);
						break;
					case "_FileDate":
						string _fileDate = ((_FileDateElement)rule).File;
						_fileDate = Wow6432.driverRedirection(_fileDate);
						((_FileDateElement)rule).File = Wow6432.programRedirection(_fileDate);
						break;
					case "_FileVersion":
						string _fileVersion = ((_FileVersionElement)rule).File;
						_fileVersion = Wow6432.driverRedirection(_fileVersion);
						((_FileVersionElement)rule).File = Wow6432.programRedirection(_fileVersion);
						break;
					case "_FileExists":
						string _fileExists = ((_FileExistsElement)rule).File;
						_fileExists = Wow6432.driverRedirection(_fileExists);
						((_FileExistsElement)rule).File = Wow6432.programRedirection(_fileExists);
						break;
					case "_RegistryKey":
						string[] _registryKey = ((_RegistryKeyElement)rule).Key;
						// The keys are rebuilt into a new array and assigned back, so the
						// element's Key property ends up holding a different array with the same
						// number of entries.
						System.Collections.ArrayList _registryKeyAL = new System.Collections.ArrayList();
						for (int j = 0; j < _registryKey.Length; j++)
							_registryKeyAL.Add(Wow6432.registryRedirection(_registryKey[j]));

						((_RegistryKeyElement)rule).Key = (string[])_registryKeyAL.ToArray(typeof(string));
						break;
					case "_RegistryKeyValue":
						string _registryKeyValue = ((_RegistryKeyValueElement)rule).Key;
						((_RegistryKeyValueElement)rule).Key = Wow6432.registryRedirection(_registryKeyValue);
						break;
				}
			}
		}

		/// <summary>
		/// Writes one element per string; a null array or null element name writes nothing.
		/// </summary>
		private static void writeElementsTexts(string elementName, string[] texts, XmlTextWriter writer)
		{
			if (texts != null && elementName != null)
			{
				foreach (string text in texts)
					writeElementText(elementName, text, writer);
			}
		}
		/// <summary>
		/// Writes a simple element with text content and no null checks; callers guard optional
		/// values themselves.
		/// </summary>
		private static void writeElementText(string elementName, string text, XmlTextWriter writer)
		{
			writer.WriteStartElement(elementName);
			writer.WriteString(text);
			writer.WriteEndElement();
		}
		private static void writeLanguages(Language[] langs, string elementName, XmlTextWriter writer)
		{
			if (langs != null && elementName != null)
			{
				foreach (Language lang in langs)
				{
					writer.WriteStartElement(elementName);
					writer.WriteString(lang.ToString());
					writer.WriteEndElement();
				}
			}
		}

		/// <summary>
		/// Left-pads with zeros to the requested width. Longer values are kept, e.g. (7, 2) gives
		/// "07", (123, 4) gives "0123", and (12345, 4) stays "12345".
		/// </summary>
		private static string numberToString(int n, int length)
		{
			string str = n.ToString();
			while (str.Length < length) { str = "0" + str; }
			return str;
		}

		/// <summary>
		/// Unlike numberToString, there is no padding here, so month 3 and day 9 appear as "3" and
		/// "9".
		/// </summary>
		private static string getDateString(DateTime date)
		{
			return date.Year + "-" + date.Month + "-" + date.Day;
		}

		/// <summary>
		/// Chooses a leaf writer by ElementName and casts directly, so a name that does not match
		/// the object's type throws InvalidCastException. Names with no case write nothing.
		/// </summary>
		public static void writeMethod(IRule rule, XmlTextWriter writer)
		{
			switch (rule.ElementName)
			{
				case "_AddRemovePrograms":
					writeAddRemovePrograms((_AddRemoveProgramsElement)rule, writer);
					break;
				case "_Bios":
					writeBios((_BiosElement)rule, writer);
					break;
				case "_BiosDate":
					writeBiosDate((_BiosDateElement)rule, writer);
					break;
				case "_Coreq":
					writeCoreq((_CoreqElement)rule, writer);
					break;
				case "_Driver":
					writeDriver((_DriverElement)rule, writer);
					break;
				case "_EmbeddedControllerVersion":
					writeEmbeddedControllerVersion((_EmbeddedControllerVersionElement)rule, writer);
					break;
				case "_ExternalDetection":
					writeExternalDetection((_ExternalDetectionElement)rule, writer);
					break;
				case "_FileDate":
					writeFileDate((_FileDateElement)rule, writer);
					break;
				case "_FileVersion":
					writeFileVersion((_FileVersionElement)rule, writer);
					break;
				case "_FileExists":
					writeFileExists((_FileExistsElement)rule, writer);
					break;
				case "_FreeSpace":
					writeFreeSpace((_FreeSpaceElement)rule, writer);
					break;
				case "_HDD":
					writeHDD((_HDDElement)rule, writer);
					break;
				case "_Ioctl":
					writeIoctl((_IoctlElement)rule, writer);
					break;
				case "_MemDetect":
					writeMemDetect((_MemDetectElement)rule, writer);
					break;
				case "_OpticalDriveDetection":
					writeOpticalDriveDetection((_OpticalDriveDetectionElement)rule, writer);
					break;
				case "_OS":
					writeOS((_OSElement)rule, writer);
					break;
				case "_OSLang":
					writeOSLang((_OSLangElement)rule, writer);
					break;
				case "_OSNLang":
					writeOSNLang((_OSNLangElement)rule, writer);
					break;
				case "_PnPID":
					writePnPID((_PnPIDElement)rule, writer);
					break;
				case "_RegistryKey":
					writeRegistryKey((_RegistryKeyElement)rule, writer);
					break;
				case "_RegistryKeyValue":
					writeRegistryKeyValue((_RegistryKeyValueElement)rule, writer);
					break;
				case "_SupportedSystems":
					writeSupportedSystems((_SupportedSystemsElement)rule, writer);
					break;
				case "_CPUAddressWidth":
					writeCPUAddressWidth((_CPUElement)rule, writer);
					break;
				case "_SystemVendor":
					writeSystemVendor((_SystemVendorElement)rule, writer);
					break;
			}
		}
		/// <summary>
		/// A logical rule with a non-null child list becomes an element named by its ElementName,
		/// with its comments written just before it and its children written recursively inside it.
		/// Any other rule, including a logical one whose Rules is null, goes to writeMethod.
		/// </summary>
		public static void writeRule(IRule rule, XmlTextWriter writer)
		{
			if (rule != null)
			{
				if (rule.RuleType == RuleType.Logical
					&& ((ILogicalEnclosure)rule).Rules != null)
				{
					writeLogicalComment(rule, writer); //前注释，如果有注释信息，就写出来，不做判断
					writer.WriteStartElement(rule.ElementName);
					foreach (IRule r in ((ILogicalEnclosure)rule).Rules)
					{
						writeRule(r, writer);
					}
					writer.WriteEndElement();
				}
				else
					writeMethod(rule, writer);
			}
		}

		//写逻辑判断的注释
		public static void writeLogicalComment(IRule rule, XmlTextWriter writer)
		{
			// Only And, Or and Not have comment writers; other logical names write no leading
			// comments.
			switch (rule.ElementName)
			{
				case "And":
					writeAnd((AndElement)rule, writer);
					break;
				case "Or":
					writeOr((OrElement)rule, writer);
					break;
				case "Not":
					writeNot((NotElement)rule, writer);
					break;
			}
		}

		public static void writeAnd(AndElement and, XmlTextWriter writer)
		{
			if (and != null)
			{
				if (and.Comment != null)
				{
					foreach (string comment in and.Comment)
					{
						writer.WriteComment(comment);
					}
				}
			}
		}

		/// <summary>
		/// Before the Or element, this writes the OrComment of the first _FileExists or _PnPID
		/// child that has one, then stops looking. The break leaves the outer loop, so later
		/// grouped children's comments are not written. The Or's own comments follow.
		/// </summary>
		public static void writeOr(OrElement or, XmlTextWriter writer)
		{
			if (or != null)
			{
				foreach (IRule irule in or.Rules)
					if (hasGroup(irule))
						if (irule.ElementName == "_FileExists")
						{
							_FileExistsElement fileExists = irule as _FileExistsElement;
							if (fileExists.OrComment != null)
							{
								foreach (string comment in fileExists.OrComment)
									writer.WriteComment(comment);
								break;
							}
						}
						else
						{
							// Any grouped child whose name is not "_FileExists" is read as a
							// _PnPIDElement.
							_PnPIDElement pnpid = irule as _PnPIDElement;
							if (pnpid.OrComment != null)
							{
								foreach (string comment in pnpid.OrComment)
									writer.WriteComment(comment);
								break;
							}
						}
				if (or.Comment != null)
				{
					foreach (string comment in or.Comment)
						writer.WriteComment(comment);
				}
			}
		}

		/// <summary>
		/// Only PnP-id and file-exists leaves carry group comments that writeOr reads.
		/// </summary>
		public static bool hasGroup(IRule rule)
		{
			if (rule is _PnPIDElement) return true;
			else if (rule is _FileExistsElement) return true;
			else return false;
		}

		public static void writeNot(NotElement not, XmlTextWriter writer)
		{
			if (not != null)
			{
				if (not.Comment != null)
				{
					foreach (string comment in not.Comment)
					{
						writer.WriteComment(comment);
					}
				}
			}
		}

		/// <summary>
		/// Writes any element by type: rules go through writeRule, and everything else is chosen by
		/// ElementName. The `as` casts mean a name that does not match the type hands null to the
		/// target writer, which then writes nothing.
		/// </summary>
		public static void writeElement(IElement element, XmlTextWriter writer)
		{
			if (element != null && element is IRule)
				writeRule(element as IRule, writer);
			else if (element != null)
				switch (((IElement)element).ElementName)
				{
					case "Package":
						writePackage(element as PackageElement, writer);
						break;
					case "Title":
						writeTitle(element as TitleElement, writer);
						break;
					case "Summary":
						writeSummary(element as SummaryElement, writer);
						break;
					case "Severity":
						// The second `as` cast is null unless the element is also a
						// SeverityOverrideElement, so on this path the severity's override
						// comments are normally not written.
						writeSeverity(element as SeverityElement, writer, element as SeverityOverrideElement);
						break;
					case "SeverityOverride":
						writeSeverityOverride(element as SeverityOverrideElement, writer);
						break;
					case "Vendor":
						writeVendor(element as VendorElement, writer);
						break;
					case "ExtractCommand":
						writeExtractCommand(element as ExtractCommandElement, writer);
						break;
					case "ReleaseDate":
						writeReleaseDate(element as ReleaseDateElement, writer);
						break;
					case "DiskSpaceNeeded":
						writeDiskSpaceNeeded(element as DiskSpaceNeededElement, writer);
						break;
					case "Reboot":
						writeReboot(element as RebootElement, writer);
						break;
					case "TargetApps":
						writeTargetApps(element as TargetAppsElement, writer);
						break;
					case "Preload":
						writePreload(element as PreloadElement, writer);
						break;
					case "Install":
						writeInstall(element as InstallElement, writer);
						break;
					case "Uninstall":
						writeUnistall(element as UninstallElement, writer);
						break;
					case "DetectInstall":
						writeDetectInstall(element as DetectInstallElement, writer);
						break;
					case "Dependencies":
						writeDependencies(element as DependenciesElement, writer);
						break;
					case "Files":
						writeFiles(element as FilesElement, writer);
						break;
					case "PublishingInfo":
						writePublishingInfo(element as PublishingInfoElement, writer);
						break;
					case "Cmdline":
						writeCmdLine(element as CmdlineElement, writer);
						break;
					case "INFCmd":
						writeINFCmd(element as INFCmdElement, writer);
						break;
				}
		}

		/// <summary>
		/// The context="user" attribute appears only when UserContext is set; the command text
		/// comes from the Commad property.
		/// </summary>
		public static void writeCmdLine(CmdlineElement cmd, XmlTextWriter writer)
		{
			if (cmd != null)
			{
				writer.WriteStartElement("Cmdline");
				writer.WriteAttributeString("id", cmd.Id.ToString());
				if (cmd.UserContext)
					writer.WriteAttributeString("context", "user");

				writer.WriteString(cmd.Commad);
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Writes the INF file and manufacturer as single children, followed by one DeviceDesc
		/// child per description.
		/// </summary>
		public static void writeINFCmd(INFCmdElement inf, XmlTextWriter writer)
		{
			if (inf != null)
			{
				writer.WriteStartElement("INFCmd");

				writer.WriteAttributeString("id", inf.Id.ToString());

				writeElementText("INFfile", inf.INFfile, writer);
				writeElementText("Mfg", inf.MFG, writer);
				writeElementsTexts("DeviceDesc", inf.DeviceDesc, writer);

				writer.WriteEndElement();
			}
		}

	}
}
