/*
 * Rule holding a list of registry key strings with comments. Equality compares only the key lists,
 * and ToString returns XML through XmlEngine.GetXml.
 */
using System;
using Telrevex.XmlPackageProcessor.Util;

namespace Telrevex.XmlPackageProcessor
{
	[Serializable]
	public class _RegistryKeyElement : IRule
	{
		private string[] key;
		private string[] comment;
		public string[] Key 
		{ 
			get { return key; }
			set { key = value; }
		}

		public string[] Comment 
		{ 
			get { return comment; }
			set { comment = value; }
		}
		
		public override bool Equals(object obj)
		{
			_RegistryKeyElement rule = obj as _RegistryKeyElement;
			bool result = false;
			if (rule != null)
				result = Misc.CompareArrays(Key, rule.Key, false);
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
				return "_RegistryKey";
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
