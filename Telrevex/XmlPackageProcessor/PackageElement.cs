/*
 * Models the root Package element of a descriptor, with one field per child element or attribute
 * and a plain get/set property for each. The constructor copies the process-wide descriptor
 * version from the PCDDescriptorVersionValue singleton. A package therefore has to be created
 * after that version is set, and later changes to the singleton do not reach it. Equals compares
 * only some of the fields, and ToString hands the package to XmlEngine.GetXml.
 */
using System;
using Telrevex.XmlPackageProcessor.Util;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// The root element of the XML Descriptor: the update package.
	/// </summary>
	[Serializable]
	public class PackageElement : IElement
	{
		private string name;
		private string id;
		private string version;
		/// <summary>
		/// Priority is kept as text, and a package that never sets it carries "5".
		/// </summary>
		private string priority = "5";
		private bool hide = false;
		private string[] comment;
		private TitleElement title;
		private SummaryElement summary;
		private SeverityElement severity;
		private SeverityOverrideElement severityOverride;
		private VendorElement vendor;
		private ExtractCommandElement extractCommand;
		private ReleaseDateElement releaseDate;
		private DiskSpaceNeededElement diskSpaceNeeded;
		private RebootElement reboot;
		private TargetAppsElement targetApps;
		private PreloadElement preload;
		private InstallElement install;
		private ManualInstallElement manualInstall;
		private UninstallElement uninstall;
		private DetectInstallElement detectInstall;
		private DependenciesElement dependencies;
		private FilesElement files;
		private PublishingInfoElement publishingInfo;
		private DetectVersionElement detectVersion;
		private URLElement url;
		private ExtrasImagesElement extrasImages;
		private string pcdDescriptorVersion;
		private bool compatible = false;

		/// <summary>
		/// The package keeps the descriptor version found when it was loaded
		/// </summary>
		public PackageElement()
		{
			// The version is captured here, not read later. If "229" was set before this package
			// was created, PCDDescriptorVersion stays "229" after the singleton moves to "230". A
			// package made before anything sets the singleton gets its starting value, "230".
			pcdDescriptorVersion = PCDDescriptorVersionValue.Instance.PCDDescriptorVersion;
		}

		public string Name { get { return name; } set { name = value; } }
		public string Id { get { return id; } set { id = value; } }
		public string Version { get { return version; } set { version = value; } }
		public string Priority { get { return priority; } set { priority = value; } }
		public bool Hide { get { return hide; } set { hide = value; } }
		public string[] Comment { get { return comment; } set { comment = value; } }
		public TitleElement Title { get { return title; } set { title = value; } }
		public SummaryElement Summary { get { return summary; } set { summary = value; } }
		public SeverityElement Severity { get { return severity; } set { severity = value; } }
		public SeverityOverrideElement SeverityOverride { get { return severityOverride; } set { severityOverride = value; } }
		public VendorElement Vendor { get { return vendor; } set { vendor = value; } }
		public ExtractCommandElement ExtractCommand { get { return extractCommand; } set { extractCommand = value; } }
		public ReleaseDateElement ReleaseDate { get { return releaseDate; } set { releaseDate = value; } }
		public DiskSpaceNeededElement DiskSpaceNeeded { get { return diskSpaceNeeded; } set { diskSpaceNeeded = value; } }
		public RebootElement Reboot { get { return reboot; } set { reboot = value; } }
		public TargetAppsElement TargetApps { get { return targetApps; } set { targetApps = value; } }
		public PreloadElement Preload { get { return preload; } set { preload = value; } }
		public InstallElement Install { get { return install; } set { install = value; } }
		public ManualInstallElement ManualInstall { get { return manualInstall; } set { manualInstall = value; } }
		public UninstallElement Uninstall { get { return uninstall; } set { uninstall = value; } }
		public DetectInstallElement DetectInstall { get { return detectInstall; } set { detectInstall = value; } }
		public DependenciesElement Dependencies { get { return dependencies; } set { dependencies = value; } }
		public FilesElement Files { get { return files; } set { files = value; } }
		public PublishingInfoElement PublishingInfo { get { return publishingInfo; } set { publishingInfo = value; } }
		public DetectVersionElement DetectVersion { get { return detectVersion; } set { detectVersion = value; } }
		public URLElement Url { get { return url; } set { url = value; } }
		public ExtrasImagesElement ExtrasImages { get { return extrasImages; } set { extrasImages = value; } }

		/// <summary>
		/// Version of the descriptor the package was read from: "200", "229", "230", "230X" or "InvalidVersion"
		/// </summary>
		public string PCDDescriptorVersion { get { return pcdDescriptorVersion; } set { pcdDescriptorVersion = value; } }

		/// <summary>
		/// True for the packages of the old descriptor versions (200, 229)
		/// </summary>
		public bool compatiblePackage { get { return compatible; } set { compatible = value; } }

		public override bool Equals(object obj)
		{
			PackageElement t = obj as PackageElement;
			bool ret = false;
			// Only Name, Id, Version, Title, Severity, Install, DetectInstall, Dependencies and
			// Files are compared, so packages that differ only in Summary, Reboot, Priority or
			// PCDDescriptorVersion are equal. Each pair goes through object.Equals: two nulls
			// match, and a null never matches a non-null value.
			if (t != null)
				ret = object.Equals(Name, t.Name) && object.Equals(Id, t.Id) && object.Equals(Version, t.Version)
					&& object.Equals(Title, t.Title) && object.Equals(Severity, t.Severity) && object.Equals(Install, t.Install)
					&& object.Equals(DetectInstall, t.DetectInstall) && object.Equals(Dependencies, t.Dependencies)
					&& object.Equals(Files, t.Files);
			return ret;
		}
		public override string ToString()
		{
			return XmlEngine.GetXml(this);
		}
		public override int GetHashCode()
		{
			// Uses the base object hash rather than the fields that Equals compares.
			return base.GetHashCode ();
		}

		// ISential's implementation
		public string ElementName
		{
			get
			{
				// The XML element name for the root, as IElement requires.
				return "Package";
			}
		}
	}
}
