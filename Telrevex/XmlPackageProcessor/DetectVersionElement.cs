/*
 * Holds the version-detection settings of a package as three arrays, one per source (files, PnP
 * ids, registry values), plus a Type that selects which source applies. ToString hands the element
 * to XmlEngine.GetXml.
 */
using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Where the installed version of the package is read: files, devices (INF) or registry values.
	/// </summary>
	[Serializable]
	public class DetectVersionElement : IElement
	{
		[Serializable]
		public struct FileVersion
		{
			public string Redirect;
			public string FilePath;
			public string Version;
		}

		[Serializable]
		public struct InfVersion
		{
			public string PnPID;
			public string Version;
		}

		[Serializable]
		public struct RegistryVersion
		{
			public string Redirect;
			public string Key;
			public string ValueName;
			public string Version;
		}

		private DetectVersionType type = DetectVersionType.File;
		/// <summary>
		/// The three arrays start empty rather than null, so a new element can be enumerated
		/// without null checks, though the setters accept null.
		/// </summary>
		private FileVersion[] fileVersions = new FileVersion[0];
		private InfVersion[] infVersions = new InfVersion[0];
		private RegistryVersion[] registryVersions = new RegistryVersion[0];

		public DetectVersionType Type { get { return type; } set { type = value; } }
		public FileVersion[] DetectFileVersion { get { return fileVersions; } set { fileVersions = value; } }
		public InfVersion[] DetectInfVersion { get { return infVersions; } set { infVersions = value; } }
		public RegistryVersion[] DetectRegistryVersion { get { return registryVersions; } set { registryVersions = value; } }

		public override string ToString()
		{
			return XmlEngine.GetXml(this);
		}

		// ISential's implementation
		public string ElementName
		{
			get
			{
				return "DetectVersion";
			}
		}
	}
}
