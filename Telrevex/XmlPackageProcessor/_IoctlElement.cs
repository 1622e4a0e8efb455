/*
 * Rule holding a list of DeviceElement entries plus free-form comments, and it reports
 * RuleType.Method. Equality compares only the device lists in order, so the comments never affect
 * it.
 */
using System;
using Telrevex.XmlPackageProcessor.Util;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Summary description for _IoctlElement.
	/// </summary>
	[Serializable]
	public class _IoctlElement : IRule
	{
		private DeviceElement[] devices;
		private string[] comment;
		public DeviceElement[] Devices 
		{ 
			get { return devices; }
			set { devices = value; }
		}
		public string[] Comment 
		{ 
			get { return comment; }
			set { comment = value; }
		}

		public override bool Equals(object obj)
		{
			_IoctlElement rule = obj as _IoctlElement;
			bool result = false;
			if (rule != null)
				result = Misc.CompareArrays(Devices, rule.Devices, false);
			return result;
		}

		public override string ToString()
		{
			string result = XmlEngine.GetXml(this);
			return result;
		}
		public override int GetHashCode()
		{
			return base.GetHashCode ();
		}

		// IRule's Implementation
		public RuleType RuleType
		{
			get
			{
				return RuleType.Method;
			}
		}

		// ISential's implementation
		public string ElementName 
		{
			get
			{
				return "_Ioctl";
			}
		}

	}
}
