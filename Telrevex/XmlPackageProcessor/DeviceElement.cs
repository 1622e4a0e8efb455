/*
 * Describes a device rule by device type, numeric index and parameter string. Equality compares
 * all three fields, and ToString produces the rule's XML through XmlEngine.GetXml.
 */
using System;
using Telrevex.XmlPackageProcessor.Util;

namespace Telrevex.XmlPackageProcessor
{
	[Serializable]
	public class DeviceElement : IRule
	{
#region Values

		private DeviceType type;
		private int index;
		private string parameter;

		public DeviceType Type { get { return type; } set { type = value; } }
		/// <summary>
		/// An index of -1 means there is no index. An int field starts at 0, so a new instance
		/// reports HasIndex as true until -1 is assigned.
		/// </summary>
		public bool HasIndex  { get { if (index == -1) return false; else return true; } }
		public int Index { get { return index; } set { index = value; } }
		public string Parameter { get { return parameter; } set { parameter = value; } }

#endregion
		public override bool Equals(object obj)
		{
			DeviceElement rule = obj as DeviceElement;
			// A null or non-DeviceElement argument returns false. Otherwise the parameter strings
			// are compared by value with ==.
			if (rule == null && this != null)
				return false;
			else
				return type == rule.type && index == rule.index && parameter == rule.parameter;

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
				return "Device";
			}
		}
	}
}
