/*
 * Rule listing vendor names with comments. Equality compares the names in order and ignores the
 * comments, and ToString gives XML through XmlEngine.GetXml.
 */
using System;
using Telrevex.XmlPackageProcessor.Util;

namespace Telrevex.XmlPackageProcessor
{
	[Serializable]
	public class _SystemVendorElement : IRule
	{

		private string[] comment;

		public string[] Comment { get { return comment; } set { comment = value; } }
		private string[] name;
		public string[] Name 
		{ 
			get { return name; }
			set { name = value; }
		}
		
		public override bool Equals(object obj)
		{
			_SystemVendorElement rule = obj as _SystemVendorElement;
			bool result = false;
			if (rule != null)
				result = Misc.CompareArrays(Name, rule.Name, false);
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

		// ISential's implementation
		public string ElementName 
		{
			get
			{
				return "_SystemVendor";
			}
		}

		// IRules' implemetation
		public RuleType RuleType
		{
			get
			{
				return RuleType.Method; 
			}
		}
	}
}
