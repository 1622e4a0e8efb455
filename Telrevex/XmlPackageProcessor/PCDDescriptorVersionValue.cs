using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Version of the last XML Descriptor read ("200", "229", "230", "230X" or
	/// "InvalidVersion"); the reader and the writer follow it.
	/// </summary>
	public class PCDDescriptorVersionValue
	{
		/// <summary>
		/// One shared instance for the whole process. Each PackageElement copies its current
		/// version when the package is constructed.
		/// </summary>
		private static PCDDescriptorVersionValue instance = new PCDDescriptorVersionValue();
		/// <summary>
		/// New packages are stamped "230" until something sets another version.
		/// </summary>
		private string version = "230";

		private PCDDescriptorVersionValue()
		{
		}

		public static PCDDescriptorVersionValue Instance
		{
			get { return instance; }
		}

		public string PCDDescriptorVersion
		{
			get { return version; }
			set { version = value; }
		}
	}
}
